/*
 * Runs a firmware update or a flash verify on a device over a serial port. The user picks a file,
 * port, baud rate, bank and operation; StartStop checks these, loads the bytes into _file_contents
 * and starts one worker thread. The DM worker drives the device's text prompts until it accepts an
 * XMODEM upload, hands the raw SerialPort to XModem_Sender and waits on an event. The ATCMD_UART2
 * worker waits for a ROM prompt after a power reset, and the verify worker reads flash back with
 * "mem dump" and compares it byte by byte with the file. Workers report through _sent_size,
 * _send_size and the tick fields, which a UI timer reads; Started and Stopped lock and unlock the
 * UI on its own thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using System.IO;
using System.Globalization;
using System.Diagnostics;
using System.Text.RegularExpressions;


namespace WF6000_Firmware_Update_Tool
{
    public partial class WF6000_FirmwareUpdateToolView : Form
    {
        private readonly bool SERIAL_DISPLAY = false;

        /// <summary>
        /// StartStop picks AB5_FPGA when neither of the two port radio buttons is checked.
        /// </summary>
        private enum enPortType { DM_UART0, ATCMD_UART2, AB5_FPGA };
        private enum enOperationType { FW_UPDATE, FW_VERIFY };
        private enum enFileType { ROM_FW, NOROM_FW };
        private enum enLOGType { NORMAL, SUCCESS, FAIL, ERROR, WARNING, TRACE };
        /// <summary>
        /// The member order matches the numbers the verify code uses to restore a mode: active 0,
        /// auto 1, power_save 2.
        /// </summary>
        private enum PowerSaveMode { active, auto, power_save };

        /// <summary>
        /// 16,384 bytes. Files no larger than this are refused. It is cut from the front of loader
        /// images sent to bank 1 or 2, and it offsets the bank 1 and bank 2 verify addresses.
        /// </summary>
        private int SF_LOADER_SIZE = 16 * 1024;

        /// <summary>
        /// Used only by the ATCMD_UART2 branch of ThreadProc_for_Update, where it is closed,
        /// bypassed with its raw port, then reopened for the reset command.
        /// </summary>
        ATCommandSerialPort _at_serialPort;
        /// <summary>
        /// Created fresh on each START on the DM path and by each MAC button. It is closed by
        /// Stopped, or by the MAC handler that opened it.
        /// </summary>
        DMSerialPort _dm_serialPort;
        /// <summary>
        /// Created by ThreadProc_for_Update_Maskrom for each run and closed by Stopped if it is
        /// still open.
        /// </summary>
        SerialPort mask_serialPort;

        private enPortType _PortType;
        private enOperationType _Operation;
        private enFileType _filetype;
        private string _com_port = "";
        private string _baud_rate = "";

        /// <summary>
        /// 0, 1 and 2 name single banks and 3 names the "ALL" radio button. It is set from the
        /// radio buttons on each START and keeps its last value if none is checked.
        /// </summary>
        private int _Selected_serial_flash_bank_index = 2;
        private string _filename = "";
        /// <summary>
        /// The bytes to send, or, for verify, the bytes flash is compared against. StartStop fills
        /// it before any worker starts.
        /// </summary>
        private byte[] _file_contents;
        /// <summary>
        /// Denominator for percent and the "x / y" label. The second pass for bank ALL lowers it by
        /// SF_LOADER_SIZE.
        /// </summary>
        private long _send_size = 0;
        /// <summary>
        /// Written by ProgressCallback on the XMODEM side or by the verify loop, and read by the UI
        /// timer. The verify loop also uses it as its offset into the file.
        /// </summary>
        private long _sent_size = 0;

        private Thread _Thread;
        /// <summary>
        /// A Windows Forms timer, so its Tick runs on the UI thread and can set label text
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _display_timer;
        /// <summary>
        /// Zero means "not running"; the timer tick shows nothing while it is zero.
        /// _transmit_started_ticks is zero until the transfer itself starts, so speed is measured
        /// from that point only.
        /// </summary>
        private long _started_ticks = 0;
        private long _transmit_started_ticks = 0;

        private const uint GW_HWNDFIRST = 0x0;
        private const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Static flag shared by the mask ROM worker and the message box thread. It is true while
        /// the power reset box is open, and the worker's polling loop runs only while it stays
        /// true.
        /// </summary>
        private static bool m_killHim = false;

        /// <summary>
        /// Windows device-change message and DBT_* values. WndProc compares them with the message's
        /// wParam and the broadcast header's device type.
        /// </summary>
        private uint WM_DEVICECHANGE = 0x0219;
        private uint DBT_DEVTUP_COMPORT = 0x0003;
        private uint DBT_DEVICEARRIVAL = 0x8000;
        private uint DBT_DEVICEREMOVECOMPLETE = 0x8004;

        /// <summary>
        /// The unhandled-exception hook is installed before InitializeComponent, so failures while
        /// building the form are reported the same way.
        /// </summary>
        public WF6000_FirmwareUpdateToolView()
        {
            AppDomain.CurrentDomain.UnhandledException +=
                new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            InitializeComponent();

            // Replaces the designer's resource items with a fixed list of three rates; the box is
            // not a drop-down list, so other values can still be typed or restored.
            comboBox_Baudrate.Items.Clear();
            comboBox_Baudrate.Items.Add("115200");
            comboBox_Baudrate.Items.Add("1000000");
            comboBox_Baudrate.Items.Add("8000000");

            radioButton_BANK_ALL.Visible = true;
        }

        /// <summary>
        /// Builds one message from the localized header, the exception message and only the stack
        /// lines that contain ".cs". It shows the message modally and then ends the process.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string description = GetLocalizaionString("abnormalmessage");
            Exception ex = (Exception)e.ExceptionObject;
            // Each stack frame is one "\r\n"-separated line; empty entries are dropped before the
            // ".cs" filter.
            string[] exstack = ex.StackTrace.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            description += "■ " + "Error:" + "\n" + "    " + ex.Message + "\n\n";
            description += "■ " + "Location:" + "\n";

            foreach (string stackinfors in exstack)
                if (stackinfors.Contains(".cs") == true)
                    description += stackinfors + "\n\n";

            MessageBox.Show(description, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            // Exit code 101 ends the process directly, so no further form closing logic runs.
            System.Environment.Exit(101);
        }



        /// <summary>
        /// Every get and set goes straight to Util's config store; nothing is cached in the form.
        /// </summary>
        private string COMPORT
        {
            get
            {
                return Util.Read_Config("COMPORT");
            }
            set
            {
                Util.Write_Config("COMPORT", value);
            }
        }

        private string BAUDRATE
        {
            get
            {
                return Util.Read_Config("BAUDRATE");
            }
            set
            {
                Util.Write_Config("BAUDRATE", value);
            }
        }

        /// <summary>
        /// Stored as the enum name; a missing or unrecognised value makes the converter throw, and
        /// the catch maps that to DM_UART0.
        /// </summary>
        private enPortType PORTTYPE
        {
            get
            {
                EnumConverter ec = new EnumConverter(typeof(enPortType));

                try
                {
                    return (enPortType)ec.ConvertFromString(Util.Read_Config("PORTTYPE"));
                }
                catch
                {
                    return enPortType.DM_UART0;
                }
            }
            set
            {
                Util.Write_Config("PORTTYPE", value.ToString());
            }
        }


        /// <summary>
        /// Resets the four status labels. Called from the UI thread in StartStop; the BeginInvoke
        /// path lets any thread call it without waiting.
        /// </summary>
        private void Clear_Status()
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke queues the same call on the UI thread and returns at once, so a
                // worker is never blocked by it.
                this.BeginInvoke((MethodInvoker)delegate
                {
                    Clear_Status();
                });

                return;
            }

            label_ElapsedTime.Text = "0 sec";
            label_percent.Text = "0 %";
            label_Speed.Text = "0 KB/s";
            label_Transmitted.Text = "0 / 0";
        }

        /// <summary>
        /// Stamps the time here, before any marshaling, so a queued entry shows when it was logged
        /// rather than when the UI drew it.
        /// </summary>
        private void Add_LogMessage(enLOGType logtype, string msg)
        {
            Add_LogMessage(logtype, DateTime.Now, msg);
        }

        /// <summary>
        /// Appends one line to the log box and colors it by type: SUCCESS green, FAIL orange-red,
        /// WARNING yellow, TRACE blue, ERROR red; NORMAL keeps the default colors.
        /// </summary>
        private void Add_LogMessage(enLOGType logtype, DateTime time, string msg)
        {
            // Worker threads post the call to the UI thread with BeginInvoke, so entries appear in
            // the order they were queued.
            if (this.InvokeRequired)
            {
                this.BeginInvoke((MethodInvoker)delegate
                {
                    Add_LogMessage(logtype, time, msg);
                });

                return;
            }

            try
            {
                int start = 0;
                // CR and LF in the message are turned into the visible text "\r" and "\n", so a
                // device reply spread over lines stays one log entry; for example "OK\n\ninc> " is
                // shown as OK\n\ninc> on a single line.
                string text = string.Format("{0} {1}\r\n", time.ToString("[HH:mm:ss.fff] "), msg.Replace("\n", "\\n").Replace("\r", "\\r"));

                start = richTextBox_Log.TextLength;

                richTextBox_Log.AppendText(text);

                // start, taken before AppendText, plus text.Length covers exactly the line just
                // added, so only that span is recolored.
                if (logtype != enLOGType.NORMAL)
                {
                    Color color;
                    Color font_color = Color.Black;
                    richTextBox_Log.Select(start, text.Length);

                    if (logtype == enLOGType.SUCCESS)
                        color = Color.LimeGreen;
                    else if (logtype == enLOGType.FAIL)
                    {
                        color = Color.OrangeRed;
                        font_color = Color.White;
                    }
                    else if (logtype == enLOGType.WARNING)
                        color = Color.Yellow;
                    else if (logtype == enLOGType.TRACE)
                    {
                        color = Color.DodgerBlue;
                        font_color = Color.White;
                    }
                    else
                    {
                        color = Color.Red;
                        font_color = Color.White;
                    }

                    richTextBox_Log.SelectionBackColor = color;
                    richTextBox_Log.SelectionColor = font_color;
                    // Collapses the selection so the colored line is not left highlighted and
                    // later appends are unaffected.
                    richTextBox_Log.SelectionLength = 0;
                }

                richTextBox_Log.ScrollToCaret();
            }
            catch
            {
                MessageBox.Show("ERROR: " + msg, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void Display_SerialMessage(string driection, byte[] bytes, int offset, int length)
        {
            return;
        }

        private void Display_SerialMessage(string driection, byte[] chars)
        {
            Display_SerialMessage(driection, chars, 0, chars.Length);
        }

        /// <summary>
        /// Refills the port list from the ports present now and reselects the port saved in config,
        /// not the one shown before; if the saved port is gone, nothing is selected.
        /// </summary>
        private void Refresh_SerialPort()
        {
            string previous_comport = COMPORT;
            string[] ports = SerialPort.GetPortNames();

            comboBox_COMPort.Items.Clear();
            comboBox_COMPort.Items.AddRange(ports);

            for (int i = 0; i < ports.Length; i++)
                if (ports[i] == previous_comport)
                {
                    comboBox_COMPort.SelectedIndex = i;
                    break;
                }
        }

        /// <summary>
        /// Validates the settings, loads the file and starts the matching worker. UseWaitCursor
        /// doubles as a busy flag: it is set here, cleared on every early return, and cleared by
        /// Started once the worker runs.
        /// </summary>
        private void StartStop()
        {
            // A second click while a start is still in progress is ignored.
            if (this.UseWaitCursor == true)
                return;

            this.UseWaitCursor = true;

            if (button_StartStop.Text == "START")
            {
                Clear_Status();

                // The port type comes from the two radio buttons, with AB5_FPGA as the fallback.
                _PortType = radioButton_dm_uart0.Checked ? enPortType.DM_UART0 :
                    (radioButton_atcmd_uart2.Checked ? enPortType.ATCMD_UART2 : enPortType.AB5_FPGA);

                // Bank ALL is stored as index 3; if no bank button is checked, the previous index
                // stays.
                if (radioButton_BANK0.Checked == true)
                    _Selected_serial_flash_bank_index = 0;
                else if (radioButton_BANK1.Checked == true)
                    _Selected_serial_flash_bank_index = 1;
                else if (radioButton_BANK2.Checked == true)
                    _Selected_serial_flash_bank_index = 2;
                else if (radioButton_BANK_ALL.Checked == true)
                    _Selected_serial_flash_bank_index = 3;

                // Only the exact text "Update" selects an update; any other item selects verify.
                _Operation = comboBox_Operation.Text == "Update" ? enOperationType.FW_UPDATE : enOperationType.FW_VERIFY;

                _com_port = comboBox_COMPort.Text;
                _baud_rate = comboBox_Baudrate.Text;

                if (_com_port == "")
                {
                    MessageBox.Show(GetLocalizaionString("spisnotselect"));
                    this.UseWaitCursor = false;
                    return;
                }

                if (_baud_rate == "")
                {
                    MessageBox.Show(GetLocalizaionString("brisnotselect"));
                    this.UseWaitCursor = false;
                    return;
                }

                // Verify runs only on the DM port; ATCMD_UART2 and AB5_FPGA allow update only.
                if (_Operation != enOperationType.FW_UPDATE &&
                    (_PortType == enPortType.ATCMD_UART2 || _PortType == enPortType.AB5_FPGA))
                {
                    MessageBox.Show(GetLocalizaionString("String2"));
                    this.UseWaitCursor = false;
                    return;
                }

                if (_filename == "")
                {
                    MessageBox.Show(GetLocalizaionString("String3"));
                    this.UseWaitCursor = false;
                    return;
                }

                // Bank 0 and ALL need a loader image and send the whole file. Banks 1 and 2 send a
                // plain image whole, or a loader image without its first SF_LOADER_SIZE bytes.
                if (File.Exists(_filename) == true)
                {
                    // A plain (NOROM_FW) file for bank 0 or ALL is refused with a message chosen
                    // by operation.
                    if (_Selected_serial_flash_bank_index == 0 || _Selected_serial_flash_bank_index == 3)
                    {
                        if (_filetype == enFileType.ROM_FW)
                        {
                            _file_contents = File.ReadAllBytes(_filename);
                            _send_size = _file_contents.Length;
                        }
                        else
                        {
                            if (_Operation == enOperationType.FW_UPDATE)
                                MessageBox.Show(GetLocalizaionString("String4"));
                            else
                                MessageBox.Show(GetLocalizaionString("String5"));

                            this.UseWaitCursor = false;
                            return;
                        }

                    }
                    else
                    {
                        if (_filetype == enFileType.NOROM_FW)
                        {
                            _file_contents = File.ReadAllBytes(_filename);
                            _send_size = _file_contents.Length;
                        }
                        else
                        {
                            // Example: a 1,064,960-byte loader image for bank 2 gives _send_size
                            // 1,064,960 - 16,384 = 1,048,576 bytes, read from offset 16,384.
                            FileStream fp = File.OpenRead(_filename);
                            long pos2 = fp.Seek(0, SeekOrigin.End);
                            _send_size = pos2 - SF_LOADER_SIZE;
                            _file_contents = new byte[_send_size];
                            fp.Seek(SF_LOADER_SIZE, SeekOrigin.Begin);

                            // One Read call must return the full count; a short read shows a
                            // message and abandons the start.
                            if (fp.Read(_file_contents, 0, (int)_send_size) != _send_size)
                            {
                                MessageBox.Show(GetLocalizaionString("String6"));
                                this.UseWaitCursor = false;
                                return;
                            }

                            fp.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show(GetLocalizaionString("String7"));
                    this.UseWaitCursor = false;
                    return;
                }

                // A new timer is built on each START with the default interval and is started by
                // Started on the UI thread.
                _display_timer = new System.Windows.Forms.Timer();
                _display_timer.Tick += _display_timer_Tick;

                // The ATCMD_UART2 path opens no DMSerialPort here; its worker opens a plain
                // SerialPort itself.
                if (_PortType == enPortType.ATCMD_UART2)
                {
                    _Thread = new Thread(new ThreadStart(ThreadProc_for_Update_Maskrom));
                    _Thread.Start();
                }
                else
                {
                    // Before opening the port, a private window message goes to another
                    // application's window found by title; Stopped later sends the paired enable
                    // message.
                    uint WM_DISABLE_RAPIDMUX_COMPORT = 0x0465;
                    IntPtr hWnd_1 = Win32API.FindWindowToHandle("AlphaDM");
                    if (hWnd_1 != IntPtr.Zero)
                    {
                        Win32API.SendMessage(hWnd_1, WM_DISABLE_RAPIDMUX_COMPORT, 0, 0);
                    }

                    _dm_serialPort = new DMSerialPort(_com_port, int.Parse(_baud_rate));
                    _dm_serialPort.OnReceivedBytes += _dm_serialPort_OnReceivedBytes;
                    _dm_serialPort.OnSentBytes += _dm_serialPort_OnSentBytes;

                    // If the port does not open, the error is logged, the wrapper is dropped and
                    // the start ends with no thread and no settings saved.
                    if (_dm_serialPort.Open(true) != true)
                    {
                        Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String10"));
                        _dm_serialPort = null;
                        this.UseWaitCursor = false;
                        return;
                    }
                    else
                        Add_LogMessage(enLOGType.NORMAL, "OPEN: DM(UART0) Serial Port.");

                    if (_Operation == enOperationType.FW_UPDATE)
                        _Thread = new Thread(new ThreadStart(ThreadProc_for_Update));
                    else
                        _Thread = new Thread(new ThreadStart(ThreadProc_for_Verify));

                    _Thread.Start();
                }

                // Port, baud rate and port type are saved only after a worker thread has been
                // started.
                COMPORT = _com_port;
                BAUDRATE = _baud_rate;
                PORTTYPE = _PortType;
            }
            else
            {
                // While running, the button only shows a confirmation text; nothing here stops the
                // worker.
                MessageBox.Show(GetLocalizaionString("String11"), "Confirm");
            }
        }

        private void _dm_serialPort_OnSentBytes(byte[] bytes, int offset, int length)
        {
            Display_SerialMessage("[SEND] ", bytes, 0, length);
        }

        private void _dm_serialPort_OnReceivedBytes(byte[] bytes, int offset, int length)
        {
            Display_SerialMessage("[RECV] ", bytes, offset, length);
        }

        private void _at_serialPort_OnSentBytes(byte[] bytes, int length)
        {
            Display_SerialMessage("[SEND] ", bytes, 0, length);
        }

        private void _at_serialPort_OnReceivedBytes(byte[] bytes, int length)
        {
            Display_SerialMessage("[RECV] ", bytes, 0, length);
        }

        /// <summary>
        /// Runs on the UI thread. It shows elapsed time from _started_ticks, and once the transfer
        /// has begun it shows bytes, speed and percent from _transmit_started_ticks.
        /// </summary>
        private void _display_timer_Tick(object sender, EventArgs e)
        {
            if (_started_ticks != 0)
            {
                // The Minutes and Seconds parts are shown, so 75 s reads "1 min 15 sec".
                TimeSpan ts = new TimeSpan(DateTime.Now.Ticks - _started_ticks);

                label_ElapsedTime.Text = "";
                if (ts.Minutes > 0)
                    label_ElapsedTime.Text = ts.Minutes + " min ";
                label_ElapsedTime.Text += ts.Seconds + " sec";

                if (_transmit_started_ticks != 0)
                {
                    ts = new TimeSpan(DateTime.Now.Ticks - _transmit_started_ticks);

                    if (_sent_size > 0)
                    {
                        // Example: 512,000 of 1,048,576 bytes gives 48.8 %, and 512,000 bytes
                        // after 10 s gives 512,000 / 10 / 1024 = 50.0 KB/s.
                        double percent = ((double)_sent_size / _send_size) * 100.0;

                        label_Transmitted.Text = _sent_size.ToString("N0") + " / " + _send_size.ToString("N0");
                        label_Speed.Text = ((double)_sent_size / ts.TotalSeconds / 1024).ToString("F1") + " KB/s";
                        progressBar_xmodem.Value = (int)percent;
                        label_percent.Text = percent.ToString("F1") + " %";
                    }
                }
            }
        }

        private void _atparser_OnStopped()
        {

        }

        private void _atparser_OnStarted()
        {

        }

        private void _atparser_OnNoATCommandParsed(string message)
        {

        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// Called first by every worker. Invoke waits until the UI is locked, the button reads STOP
        /// and the timer runs, so the START/STOP text matches the worker's state.
        /// </summary>
        private void Started()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    Started();
                });

                return;
            }

            // Clearing the wait cursor here ends the busy window that StartStop opened.
            this.UseWaitCursor = false;
            _display_timer.Start();

            groupBox_Port.Enabled = false;
            groupBox_Firmware.Enabled = false;
            comboBox_Operation.Enabled = false;
            groupBox_MAC.Enabled = false;
            button_StartStop.Text = "STOP";
            button_StartStop.BackColor = Color.OrangeRed;
        }

        /// <summary>
        /// Called last by every worker path, including early failures. It shows the final progress,
        /// closes the port the run used, unlocks the UI and sends the enable message to the window
        /// found by title.
        /// </summary>
        private void Stopped()
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    Stopped();
                });

                return;
            }

            // Processes UI messages that are already queued, such as log entries posted with
            // BeginInvoke, before the final update.
            Application.DoEvents();

            this.UseWaitCursor = false;
            _display_timer.Stop();
            // The last tick runs before the tick fields are zeroed; in the other order it would
            // show nothing.
            _display_timer_Tick(null, null);
            _started_ticks = 0;
            _transmit_started_ticks = 0;

            // Which port to close follows _PortType: the mask ROM SerialPort for ATCMD_UART2, the
            // DM wrapper otherwise.
            if (_PortType == enPortType.ATCMD_UART2)
            {
                if (mask_serialPort.IsOpen)
                {
                    Add_LogMessage(enLOGType.NORMAL, "CLOSE: MASK ROM Serial Port.");
                    mask_serialPort.Close();
                }
            }
            else
            {
                Add_LogMessage(enLOGType.NORMAL, "CLOSE: DM(UART0) Serial Port.");
                _dm_serialPort.Close(false);
            }

            //Enable UI's
            groupBox_Port.Enabled = true;
            groupBox_Firmware.Enabled = true;
            comboBox_Operation.Enabled = true;
            groupBox_MAC.Enabled = true;
            button_StartStop.Text = "START";
            button_StartStop.BackColor = Color.LimeGreen;

            // Pairs with the disable message sent in StartStop before the DM port was opened.
            uint WM_ENABLE_RAPIDMUX_COMPORT = 0x0464;
            IntPtr hWnd_1 = Win32API.FindWindowToHandle("AlphaDM");
            if (hWnd_1 != IntPtr.Zero)
            {
                Win32API.SendMessage(hWnd_1, WM_ENABLE_RAPIDMUX_COMPORT, 0, 0);
            }
        }

        /// <summary>
        /// Called by XModem_Sender with the running byte count. It only stores the count; the UI
        /// timer picks it up on its next tick.
        /// </summary>
        private void ProgressCallback(long sent_bytes)
        {
            _sent_size = sent_bytes;
        }

        /// <summary>
        /// Invoke makes the XMODEM side wait until each trace line has been queued to the log,
        /// prefixed "XMODEM: ".
        /// </summary>
        private void DebugMessageCallback(string debug_message)
        {
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)delegate
                {
                    DebugMessageCallback(debug_message);
                });

                return;
            }

            Add_LogMessage(enLOGType.TRACE, "XMODEM: " + debug_message);
        }

        /// <summary>
        /// Runs on its own thread. MessageBox.Show blocks until the user presses OK or the mask ROM
        /// worker sends WM_CLOSE to the box; the flag then drops to false.
        /// </summary>
        static void TShowMessage()
        {
            m_killHim = true;
            MessageBox.Show("Power reset, please. This Window is closed automaticaly", "Power Reset", MessageBoxButtons.OK, MessageBoxIcon.Information);
            m_killHim = false;
        }

        /// <summary>
        /// Catches a ROM prompt after the user power-cycles the board, switches the device to
        /// XMODEM receive and sends the file in 1024-byte blocks. Any exception is logged as a
        /// failure, and Stopped runs in every case.
        /// </summary>
        private void ThreadProc_for_Update_Maskrom()
        {
            Started();

            _sent_size = 0;
            _started_ticks = DateTime.Now.Ticks;

            // The port name and rate come from the fields StartStop filled, parsed here; a
            // non-numeric rate throws before the try block.
            mask_serialPort = new SerialPort(_com_port, int.Parse(_baud_rate));

            try
            {
                bool enter_mask_boot_mode = false;

                // With a 10 ms timeout and "> " as the line end, each ReadLine returns text up to
                // a "> " prompt or throws at once, which ends the inner read loop.
                mask_serialPort.ReadTimeout = 10;
                mask_serialPort.NewLine = "> ";
                mask_serialPort.Open();
                mask_serialPort.DiscardInBuffer();

                // The box runs on a second thread so this thread can keep polling the port. The
                // flag is set before Start so the loop below sees true at once.
                Thread windowThread = new Thread(() => TShowMessage());
                m_killHim = true;
                windowThread.Start();

                List<byte> line_data_buffer = new List<byte>();

                // Each pass writes a backspace and drains lines until one contains "ROM" or a read
                // times out. Closing the box by hand clears the flag and ends the loop without the
                // ROM prompt.
                while (m_killHim)
                {
                    mask_serialPort.Write("\b");

                    try
                    {
                        while (true)
                        {
                            string line = mask_serialPort.ReadLine();

                            if (line.Contains("ROM"))
                            {
                                enter_mask_boot_mode = true;
                                break;
                            }
                        }
                    }
                    catch { }

                    if (enter_mask_boot_mode == true)
                        break;
                }

                // Without the ROM prompt the run throws, which the catch below reports as a failed
                // update.
                if (enter_mask_boot_mode == false)
                    throw new Exception("Fail Enter Flash Write Mode");

                // After the prompt, the box is closed for the user: every 200 ms WM_CLOSE goes to
                // the window captioned "Power Reset" until the box thread ends.
                while (windowThread.IsAlive)
                {
                    Thread.Sleep(200);

                    if (m_killHim)
                    {
                        IntPtr hWnd = Win32API.FindWindow(null, "Power Reset");
                        if (hWnd != IntPtr.Zero)
                        {
                            Win32API.SendMessage(hWnd, WM_CLOSE, 0, 0);
                        }
                    }
                }

                // A 1 s timeout and one ReadLine consume the pending "> " prompt. The line end
                // then becomes "\r" so the next ReadLine takes the reply to "flash xmodem".
                mask_serialPort.ReadTimeout = 1000;
                mask_serialPort.DiscardInBuffer();
                mask_serialPort.Write("\n\r");
                mask_serialPort.ReadLine();
                mask_serialPort.NewLine = "\r";
                mask_serialPort.Write("flash xmodem\n\r");
                mask_serialPort.ReadLine();

                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();
                // Waits up to 5 s for the byte 0x43. Each ReadChar timeout throws and is ignored,
                // so a stopwatch still running after the loop means the byte never came.
                while (stopWatch.ElapsedMilliseconds < 5000)
                {
                    try
                    {
                        var result = mask_serialPort.ReadChar();
                        if (result == 0x43)
                        {
                            stopWatch.Stop();
                            break;
                        }
                    }
                    catch { }
                }

                if (stopWatch.IsRunning)
                    throw new Exception("Fail Enter Xmodem Mode");

                stopWatch.Stop();

                // wait_handle is passed to Start and this thread blocks on it, so the code after
                // WaitOne runs once the sender signals that it has finished.
                XModem_Sender x_sender = new XModem_Sender();
                EventWaitHandle wait_handle = new EventWaitHandle(false, EventResetMode.AutoReset);

                _transmit_started_ticks = DateTime.Now.Ticks;
                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String12"));
                x_sender.Start(mask_serialPort, _file_contents, XModem_Sender.enXMODEM_TRANS_SIZE_TYPE.e1024, new XModem_Sender.ProgressCallback(ProgressCallback),
                    new XModem_Sender.DebugMessageCallback(DebugMessageCallback), wait_handle);

                wait_handle.WaitOne();

                // The reset command is sent and the port closed whatever the transfer result;
                // x_sender's result then picks the log entry.
                mask_serialPort.Write("reset 1\r");
                mask_serialPort.Close();
                Thread.Sleep(500);

                if (x_sender._XMODEM_RESULT == XModem_Sender.enXMODEM_RESUL.eOK)
                    Add_LogMessage(enLOGType.SUCCESS, GetLocalizaionString("String13"));
                else
                    Add_LogMessage(enLOGType.FAIL, GetLocalizaionString("String14"));
            }
            catch (Exception ex)
            {
                // Any failure above, including a missing ROM prompt or no 0x43 byte, is logged as
                // an error and then as a failed update.
                Add_LogMessage(enLOGType.ERROR, ex.Message);
                Add_LogMessage(enLOGType.FAIL, GetLocalizaionString("String14"));
            }

            Stopped();
        }

        /// <summary>
        /// Update worker. The DM/AB5 path moves the device to an "sf &gt;" or "inc&gt;" prompt,
        /// picks a bank, may lower the baud rate, starts XMODEM and sends the file. Bank ALL from
        /// "sf &gt;" then sends a second pass to bank 2. Afterwards the rate is restored, the
        /// device is reset and the result logged from x_sender.
        /// </summary>
        private void ThreadProc_for_Update()
        {
            // Zero means the baud rate was not changed. Otherwise it holds the rate to restore
            // after the transfer, for example 8,000,000.
            int change_baudrate_for_swuart0 = 0;

            Started();

            _sent_size = 0;
            _started_ticks = DateTime.Now.Ticks;

            int retry = 0;
            bool is_sf_prompt = false;
            SerialPort serialPort = null;
            // The first pass's sender. Its result decides success unless a failed second pass
            // replaces it.
            XModem_Sender x_sender = new XModem_Sender();
            EventWaitHandle wait_handle = new EventWaitHandle(false, EventResetMode.AutoReset);

            string cmd_response;
            Add_LogMessage(enLOGType.WARNING, "====================================");
            Add_LogMessage(enLOGType.WARNING, GetLocalizaionString("String15"));

            // Both DM_UART0 and AB5_FPGA use the DM wrapper; they differ only in bank selection
            // and baud handling below.
            if (_PortType == enPortType.DM_UART0 || _PortType == enPortType.AB5_FPGA)
            {
                string prompt = "";
                int debug_reset_retry = 3;
                bool is_prompt_found = false;

                // DM 포트를 찾는 코드
                while (true)
                {
                    // Each round sends six CRs and reads one line with a 1 s wait, then sorts the
                    // reply by which prompt it contains.
                    _dm_serialPort.Write("\r\r\r\r\r\r");
                    prompt = _dm_serialPort.ReadLine(1000);

                    // "sf >" is accepted on its third sighting: the counter goes 3 to 2 to 1 to 0
                    // and is never reset by other replies. "inc>" is accepted at once.
                    if (prompt.Contains("sf >"))
                    {
                        debug_reset_retry--;

                        if (debug_reset_retry > 0)
                            continue;

                        is_sf_prompt = true;
                        is_prompt_found = true;
                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String16"));
                        break;
                    }
                    else if (prompt.Contains("inc>"))
                    {
                        is_prompt_found = true;
                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String17"));
                        break;
                    }
                    else if (prompt.Contains("Bank Copy"))
                    {
                        // "Bank Copy" in a reply means wait 1 s and try again; it also resets the
                        // unknown-reply counter, so the loop can run as long as the device keeps
                        // reporting it.
                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String18"));
                        Thread.Sleep(1000);
                        retry = 0;
                    }
                    else
                    {
                        // Any other reply counts toward a limit: the 11th unknown reply ends the
                        // search without a prompt.
                        Add_LogMessage(enLOGType.WARNING, "Unknown: " + prompt);

                        if (++retry > 10)
                            break;
                    }
                }

                // With neither prompt, the run ends here: Stopped closes the DM port and no
                // transfer starts.
                if (!is_prompt_found)
                {
                    Add_LogMessage(enLOGType.TRACE, GetLocalizaionString("String19"));
                    Stopped();
                    return;
                }

                // is_sf_prompt가 true인 상태에서 debug reset을 보낸다고 해서 incomming mode로 넘어가지는 않음
                if (!is_sf_prompt)
                {
                    // From "inc>", banks 0, 1 and ALL need the "sf >" prompt; bank 2 stays at
                    // "inc>" and skips this.
                    if (_Selected_serial_flash_bank_index == 0 || _Selected_serial_flash_bank_index == 1 || _Selected_serial_flash_bank_index == 3)
                    {
                        if (!prompt.Contains("sf >"))
                        {
                            int debug_reset_retry2 = 3;
                            retry = 0;

                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String20"));
                            // After "debug reset", each round waits 500 ms, sends seven CRs and
                            // reads one line, until "sf >" appears or a retry limit is reached.
                            _dm_serialPort.Write("debug reset\r");

                            while (true)
                            {
                                Thread.Sleep(500);
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");
                                _dm_serialPort.Write("\r");

                                prompt = _dm_serialPort.ReadLine(1000);

                                if (prompt.Contains("sf >"))
                                {
                                    Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String21"));
                                    is_sf_prompt = true;
                                    break;
                                }
                                else if (prompt.Contains("inc>"))
                                {
                                    Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String22"));
                                    // Post-decrement lets the loop see "inc>" four times (3, 2, 1,
                                    // 0) before it gives up. Replies that are neither prompt give
                                    // up after 11 in a row, as in the prompt search above.
                                    if (debug_reset_retry2-- == 0)
                                        break;

                                    Add_LogMessage(enLOGType.WARNING, GetLocalizaionString("String23"));
                                    continue;
                                }
                                else
                                {
                                    if (++retry > 10)
                                        break;

                                    continue;
                                }
                            }

                            if (!is_sf_prompt)
                            {
                                Add_LogMessage(enLOGType.TRACE, GetLocalizaionString("String24"));
                                Stopped();
                                return;
                            }
                        }
                    }
                }


                // 만약 BANK를 선택할 필요가 있다면 선택된 펌웨어가 전송 완료된 이후에 BANK 선택을 하는 것이 맞음. 지금은 Incomming(sf) prompt에서만 BANK 선택이 가능
                if (is_sf_prompt)
                {
                    // Banks are selected only on DM_UART0 at the "sf >" prompt: bank 0 and ALL
                    // send "select 0", banks 1 and 2 their own number. One reply line is read and
                    // dropped.
                    if (_PortType == enPortType.DM_UART0)
                    {
                        if (_Selected_serial_flash_bank_index == 0 || _Selected_serial_flash_bank_index == 3)
                        {
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String25"));
                            _dm_serialPort.Write("select 0\r");
                            _dm_serialPort.ReadLine(1000);
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String26"));
                        }
                        else if (_Selected_serial_flash_bank_index == 1)
                        {
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String27"));
                            _dm_serialPort.Write("select 1\r");
                            _dm_serialPort.ReadLine(1000);
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String28"));
                        }
                        else if (_Selected_serial_flash_bank_index == 2)
                        {
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String29"));
                            _dm_serialPort.Write("select 2\r");
                            _dm_serialPort.ReadLine(1000);
                            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String30"));
                        }
                    }
                }

                if (!is_sf_prompt)
                {
                    // Only at the "inc>" prompt is "flash xdelay 1" sent; its reply is logged, not
                    // checked.
                    _dm_serialPort.Write("flash xdelay 1\r");
                    Thread.Sleep(200);
                    prompt = _dm_serialPort.ReadLine(1000);
                    Add_LogMessage(enLOGType.NORMAL, "Flash xdelay: " + prompt);
                }

                if (_PortType == enPortType.DM_UART0)
                {
                    // DM_UART0 rates above 3,686,400 are lowered for the transfer. At 8,000,000
                    // the device is told to switch, the host port follows and 8,000,000 is kept
                    // for later; 1,000,000 and 115,200 are left alone.
                    if (_dm_serialPort.Get_SerialPort().BaudRate > 3686400)
                    {
                        _dm_serialPort.Write("uart baud 3686400\r");
                        Thread.Sleep(200);
                        prompt = _dm_serialPort.ReadLine(1000);
                        change_baudrate_for_swuart0 = _dm_serialPort.Get_SerialPort().BaudRate;

                        _dm_serialPort.Get_SerialPort().BaudRate = 3686400;
                    }
                }
                else
                {
                    // AB5_FPGA always drops to 115,200, with the earlier rate kept for the later
                    // restore even when it was already 115,200.
                    _dm_serialPort.Write("uart baud 115200\r");
                    Thread.Sleep(200);
                    prompt = _dm_serialPort.ReadLine(1000);
                    change_baudrate_for_swuart0 = _dm_serialPort.Get_SerialPort().BaudRate;
                    _dm_serialPort.Get_SerialPort().BaudRate = 115200;
                }

                // "flash xmodem" goes through the wrapper, then the wrapper closes with
                // is_sf_prompt as its argument. After 1 s its underlying SerialPort is reopened so
                // XModem_Sender can use it directly.
                _dm_serialPort.Write("flash xmodem\r");
                prompt = _dm_serialPort.ReadLine(1000);
                _dm_serialPort.Close(is_sf_prompt);

                Thread.Sleep(1000);
                serialPort = _dm_serialPort.Get_SerialPort();
                serialPort.Open();
            }
            else if (_PortType == enPortType.ATCMD_UART2)
            {
                // AT path: echo is turned off and the reply must match within 1 s. On a match the
                // raw port replaces the wrapper and the upgrade command carries the bank index,
                // for example "AT*ICT*FWUPGRADE=3" for bank ALL.
                _at_serialPort.Write("ATE0\r");
                ATCommandSerialPort.Response cmd_nConnect_response = _at_serialPort.Check_ATCommandResponse(1000, ATCommandSerialPort.enATCommandType.eDEFAULT,
                    null, out cmd_response);

                if (cmd_nConnect_response.matching_result == ATCommandSerialPort.Response.enMatching_Result.eOK)
                {
                    serialPort = _at_serialPort.Get_SerialPort();
                    _at_serialPort.Close();
                    Thread.Sleep(500);
                    serialPort.Open();

                    _at_serialPort.Write(string.Format("AT*ICT*FWUPGRADE={0}\r", _Selected_serial_flash_bank_index));
                }
                else
                {
                    // No match leaves serialPort null, so the transfer below is skipped and a
                    // trace entry is logged.
                    Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String31"));
                }
            }


            // Progress timing restarts here, so the speed shown leaves out the prompt and baud
            // setup time.
            if (serialPort != null)
            {
                _transmit_started_ticks = DateTime.Now.Ticks;

                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String12"));
                x_sender.Start(serialPort, _file_contents, XModem_Sender.enXMODEM_TRANS_SIZE_TYPE.e1024, new XModem_Sender.ProgressCallback(ProgressCallback),
                    new XModem_Sender.DebugMessageCallback(DebugMessageCallback), wait_handle);
                // Blocks until XModem_Sender signals wait_handle; the code below runs only after
                // the first pass has finished.
                wait_handle.WaitOne();


                // AT path: the raw port is closed, the wrapper reopened after 500 ms and a reset
                // command sent.
                if (_PortType == enPortType.ATCMD_UART2)
                {
                    serialPort.Close();
                    Thread.Sleep(500);

                    _at_serialPort.Open();


                    _at_serialPort.Write("AT*ICT*RESET=1\r");

                }
                else
                {

                    // SF Write가 완료되면 SF BANKALL의 경우 보정 모드로 넘어갔기 때문에 Xmodem 방식을 위한 Incomming 모드로 다시 진입하도록 한다.
                    if (is_sf_prompt && _Selected_serial_flash_bank_index == 3)
                    {
                        // Second pass for bank ALL from "sf >", on the raw port still open from
                        // the first pass.
                        XModem_Sender x_sender2 = new XModem_Sender();
                        EventWaitHandle wait_handle2 = new EventWaitHandle(false, EventResetMode.AutoReset);

                        _sent_size = 0;
                        // Progress restarts for the smaller second image, for example 1,064,960 -
                        // 16,384 = 1,048,576 bytes.
                        _send_size = _file_contents.Length - SF_LOADER_SIZE;

                        // transmit 시간 계산에 포함시키지 위해  재설정
                        _started_ticks = DateTime.Now.Ticks;

                        Thread.Sleep(1000);

                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String29"));
                        // Replies to "select 2" and "flash xmodem" are not read; fixed sleeps and
                        // buffer discards keep the reply text out of the XMODEM exchange.
                        serialPort.DiscardInBuffer();
                        serialPort.Write("select 2\r");
                        Thread.Sleep(500);
                        serialPort.DiscardInBuffer();
                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String30"));

                        serialPort.Write("flash xmodem\r");
                        Thread.Sleep(1000);
                        serialPort.DiscardInBuffer();

                        // The second image is the file without its first SF_LOADER_SIZE bytes:
                        // from a 1,064,960-byte file, 1,048,576 bytes copied from offset 16,384.
                        byte[] normal_FW_file_contents = new byte[_file_contents.Length - SF_LOADER_SIZE];
                        Array.Copy(_file_contents, SF_LOADER_SIZE, normal_FW_file_contents, 0, _file_contents.Length - SF_LOADER_SIZE);

                        Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String12"));

                        x_sender2.Start(serialPort, normal_FW_file_contents, XModem_Sender.enXMODEM_TRANS_SIZE_TYPE.e1024, new XModem_Sender.ProgressCallback(ProgressCallback),
                            new XModem_Sender.DebugMessageCallback(DebugMessageCallback), wait_handle2);

                        wait_handle2.WaitOne();

                        // A failed second pass fails the update as a failed first pass does.
                        if (x_sender2._XMODEM_RESULT != XModem_Sender.enXMODEM_RESUL.eOK)
                            x_sender = x_sender2;
                    }


                    // The restore command goes one byte at a time, 5 ms apart, at the lowered
                    // rate, for example "uart baud 8000000\r". The host port is set back to the
                    // same rate only after closing.
                    if (change_baudrate_for_swuart0 != 0)
                    {
                        byte[] unlock_string = Encoding.Default.GetBytes(string.Format("uart baud {0}\r", change_baudrate_for_swuart0));
                        for (int i = 0; i < unlock_string.Length; i++)
                        {
                            serialPort.Write(unlock_string, i, 1);
                            Thread.Sleep(5);
                        }
                    }

                    serialPort.Close();

                    if (change_baudrate_for_swuart0 != 0)
                        _dm_serialPort.Get_SerialPort().BaudRate = change_baudrate_for_swuart0;

                    // After 5 s the wrapper reopens at the restored rate and the input is cleared.
                    // The reset then fits the prompt: "reset 1" from "sf >", "debug reset" from
                    // "inc>".
                    Thread.Sleep(5000);

                    _dm_serialPort.Open(false);

                    _dm_serialPort.Write("\r");
                    Thread.Sleep(500);
                    _dm_serialPort.Get_SerialPort().DiscardInBuffer();

                    if (is_sf_prompt)
                        _dm_serialPort.Write("reset 1\r");
                    else
                        _dm_serialPort.Write("debug reset\r");
                }



                // Success is judged from x_sender's result; a failed second pass of bank ALL has
                // taken its place above.
                if (x_sender._XMODEM_RESULT == XModem_Sender.enXMODEM_RESUL.eOK)
                    Add_LogMessage(enLOGType.SUCCESS, GetLocalizaionString("String13"));
                else
                    Add_LogMessage(enLOGType.FAIL, GetLocalizaionString("String14"));
            }
            else
                Add_LogMessage(enLOGType.TRACE, GetLocalizaionString("String32"));

            // Stopped runs at the end of every path that reached the transfer block.
            Stopped();
        }

        /// <summary>
        /// Verify worker. Needs the "inc&gt;" prompt, picks a start address from the bank and
        /// clears any power-save mode. It then reads flash in 1024-byte "mem dump" blocks, parses
        /// the hex and compares it with the file. A saved power-save mode is restored unless the
        /// run aborted.
        /// </summary>
        private void ThreadProc_for_Verify()
        {
            Started();
            _sent_size = 0;
            _started_ticks = DateTime.Now.Ticks;
            int retry = 0;
            uint address = 0;
            // Bytes per "mem dump" request; the parser below also assumes 16 bytes per printed
            // row, so 64 row labels per block.
            uint protocol_dump_size = 1024;
            PowerSaveMode power_save_mode = PowerSaveMode.active;
            string prompt = "";
            // Block count is rounded up: a 1,048,577-byte file gives 1024 full blocks plus one,
            // 1025 in all.
            int total_counts = (int)(_file_contents.Length / protocol_dump_size + ((_file_contents.Length % protocol_dump_size > 0) ? 1 : 0));

            Add_LogMessage(enLOGType.WARNING, "====================================");
            Add_LogMessage(enLOGType.WARNING, GetLocalizaionString("String33"));
            // Three debug commands are sent before the prompt search; their replies are not read
            // here.
            _dm_serialPort.Write("debug fd off\r");
            _dm_serialPort.Write("debug echo off\r");
            _dm_serialPort.Write("debug 0\r");

            while (true)
            {
                _dm_serialPort.Write("\r");
                prompt = _dm_serialPort.ReadLine(1000);

                // Verify refuses the "sf >" prompt and stops; only "inc>" lets it go on.
                if (prompt.Contains("sf >"))
                {
                    Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String34"));
                    Stopped();
                    return;
                }
                else if (prompt.Contains("inc>"))
                {
                    Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String35"));
                    break;
                }
                else if (prompt.Contains("Bank Copy"))
                {
                    Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String36"));
                    Thread.Sleep(1000);
                    retry = 0;
                }
                else
                {
                    Add_LogMessage(enLOGType.WARNING, "Unknown: " + prompt);

                    // As in the update search, the 11th unknown reply ends the verify.
                    if (++retry > 10)
                    {
                        Add_LogMessage(enLOGType.TRACE, GetLocalizaionString("String19"));
                        Stopped();
                        return;
                    }
                }
            }



            // Bank 3 (all banks) reads from bank 0's address, where its update writes the whole
            // image.
            if (_Selected_serial_flash_bank_index == 0 || _Selected_serial_flash_bank_index == 3)
            {
                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String37"));
                // The other two bank addresses work out to 0x50000000 + 0x4000 = 0x50004000 for
                // bank 1 and 0x50200000 + 0x4000 = 0x50204000 for bank 2.
                address = 0x50000000;
            }
            else if (_Selected_serial_flash_bank_index == 1)
            {
                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String38"));
                address = (uint)(0x50000000 + SF_LOADER_SIZE);
            }
            else if (_Selected_serial_flash_bank_index == 2)
            {
                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String39"));
                address = (uint)(0x50200000 + SF_LOADER_SIZE);
            }


            Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String40"));
            // The reply to "iwconfig psmode 99" shows the current mode. Text up to the "99" echo
            // and the following characters is cut before the reply is parsed.
            _dm_serialPort.Write("iwconfig psmode 99\r");
            prompt = _dm_serialPort.ReadLine(1000);
            // If "99" is missing, IndexOf returns -1, so this removes only the first two
            // characters; a shorter reply, such as none at all, is removed whole.
            prompt = prompt.Remove(0, Math.Min(prompt.Length, prompt.IndexOf("99") + 3));
            // The exact reply "OK\n\ninc> " leaves the mode as active. A reply starting "psmode :
            // " names the mode, and any name other than "active" is recorded and then "iwconfig
            // psmode" is sent with its reply read and dropped.
            if (prompt != "OK\n\ninc> ")
            {
                if (prompt.StartsWith("psmode : "))
                {
                    prompt = prompt.Replace("psmode : ", "");

                    if (!prompt.StartsWith("active")) // active
                    {
                        if (prompt.StartsWith("auto")) // auto
                            power_save_mode = PowerSaveMode.auto;
                        else
                            power_save_mode = PowerSaveMode.power_save;

                        _dm_serialPort.Write("iwconfig psmode\r");
                        prompt = _dm_serialPort.ReadLine(1000);
                    }
                }
            }
            //power_save_moed 0(active), 1(auto), 2(power save)
            Add_LogMessage(enLOGType.NORMAL, "Power Save Mode(" + power_save_mode.ToString() + ") OK...");


            // Shared by the nested loops: set by too many reads or mismatches, it ends the block
            // loop and skips the power-save restore.
            bool is_aborted = false;

            _transmit_started_ticks = DateTime.Now.Ticks;
            // j counts blocks. Block j starts at address + j * 1024 in flash and at j * 1024 in
            // the file.
            for (int j = 0; j < total_counts; j++)
            {
                // Both budgets are set once per block, so resends after a mismatch draw on the
                // same 10 reads and 10 mismatches.
                retry = 10; int verify_retry = 10;
                byte[] data;
                string data_str;
                string bufff = "";
                bool is_broken = false;
                // The request length is what is left of the file, capped at 1024: a 1,048,577-byte
                // file with 1,048,576 verified asks for 1 byte.
                uint len = (uint)(_file_contents.Length - _sent_size);
                if (len > protocol_dump_size) len = protocol_dump_size;

                prompt = "";
                // For bank 1, block 0 this gives "mem dump 50004000 1024 8", with the address in
                // eight uppercase hex digits.
                string cmd = string.Format("mem dump {0:X8} {1} 8", (address + j * protocol_dump_size), len);

                while (true)
                {
                    bool is_different = false;
                    bufff = "";

                    _dm_serialPort.Write(cmd + "\r");
                    do
                    {
                        // Reads are added to the buffer, each waiting up to 2 s for "inc> ", until
                        // "OK" appears in it.
                        bufff += _dm_serialPort.Read_waitString(2000, "inc> ");

                        // Each read uses up one of the block's budget; the read that brings it to
                        // zero aborts the verify even if it held "OK".
                        if (--retry == 0)
                        {
                            Add_LogMessage(enLOGType.ERROR, "DM Response Error, Retry limit over...");
                            is_aborted = true;
                            break;
                        }
                    }
                    while (bufff.IndexOf("OK") == -1);

                    if (is_aborted)
                        break;

                    // Removes the command echo, "OK", the prompt, spaces and newlines, then each
                    // row's "XXXXXXXX:" address label, leaving only hex digits.
                    bufff = bufff.Replace(cmd, "");
                    data_str = bufff.Replace("OK", "").Replace("inc> ", "").Replace(" ", "").Replace("\n", "");

                    // Labels are removed for all 64 possible rows; in a short last block the
                    // labels that are missing simply don't match.
                    for (int k = 0; k < protocol_dump_size / 16; k++)
                    {
                        uint read_addr = (uint)(address + j * protocol_dump_size + k * 16);
                        data_str = data_str.Replace(string.Format("{0:X8}:", read_addr), "");
                    }

                    // Each two hex digits become one byte; an odd trailing digit is dropped by the
                    // integer division.
                    data = new byte[data_str.Length / 2];

                    try
                    {
                        for (int k = 0; k < data.Length; k++)
                            data[k] = byte.Parse(data_str.Substring(k * 2, 2), NumberStyles.AllowHexSpecifier);
                    }
                    catch
                    {
                        Add_LogMessage(enLOGType.WARNING, "DM UART data is broken. retry.");
                        // On a parse error, j-- undoes the coming j++, so the same block is dumped
                        // again with fresh budgets and no progress counted.
                        j--;
                        is_broken = true;
                        break;
                    }

                    for (int k = 0; k < data.Length; k++)
                    {
                        // The first different byte is logged with both values. While the mismatch
                        // budget lasts, the whole block is requested again.
                        if (data[k] != _file_contents[j * protocol_dump_size + k])
                        {
                            Add_LogMessage(enLOGType.WARNING,
                                string.Format("0x{0:X8} is diffrent. Flash[{1}(0x{1:X2})]:File[{2}(0x{2:X2})]", (address + j * protocol_dump_size + k), data[k], _file_contents[j * protocol_dump_size + k]));

                            if (--verify_retry == 0)
                            {
                                is_aborted = true;
                                break;
                            }

                            Add_LogMessage(enLOGType.WARNING, string.Format("0x{0:X8} retry...{1}", (address + j * protocol_dump_size + k), verify_retry));

                            is_different = true;
                            break;
                        }
                    }

                    if (is_aborted)
                        break;

                    if (is_different)
                        continue;

                    break;
                }

                if (is_aborted)
                    break;

                if (is_broken)
                    continue;

                // Progress grows by the bytes checked, which also sets the next block's length and
                // the percent the timer shows.
                _sent_size += len;

                Add_LogMessage(enLOGType.TRACE, string.Format("0x{0:X8} verified.", (address + j * protocol_dump_size)));
            }

            // The restore runs only after a full verify that found a non-active mode; an aborted
            // run leaves the device's power-save mode as it is.
            if (!is_aborted && power_save_mode != PowerSaveMode.active)
            {
                Add_LogMessage(enLOGType.NORMAL, GetLocalizaionString("String41"));
                // The mode is restored with the numbers the comment at the psmode check lists:
                // auto is written as 1 and power save as 2.
                if (power_save_mode == PowerSaveMode.auto)
                    _dm_serialPort.Write("iwconfig psmode 1\r");
                else
                    _dm_serialPort.Write("iwconfig psmode 2\r");

                prompt = _dm_serialPort.ReadLine(1000);
            }

            Stopped();
        }

        /// <summary>
        /// Refreshes the port list when Windows reports a device arrival or removal whose broadcast
        /// header type is a port. The type is the int at offset 4 of that header. Every message is
        /// then passed to the base form.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                {
                    if (Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTUP_COMPORT)
                        Refresh_SerialPort();
                }
            }

            if (m.Msg == WM_DEVICECHANGE)
            {
                if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                {
                    if (Marshal.ReadInt32(m.LParam, 4) == DBT_DEVTUP_COMPORT)
                        Refresh_SerialPort();
                }
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Applies saved settings at startup: port type, saved port if it is present, saved baud
        /// rate or a default, first operation item, and the product version in the title.
        /// </summary>
        private void WF6000_FirmwareUpdateToolView_Load(object sender, EventArgs e)
        {
            Refresh_SerialPort();
            enPortType port_type = PORTTYPE;
            string com_port = COMPORT;
            string baud_rate = BAUDRATE;

            // A saved AB5_FPGA leaves the designer's default, the DM button, checked.
            if (port_type == enPortType.DM_UART0)
                radioButton_dm_uart0.Checked = true;
            else if (port_type == enPortType.ATCMD_UART2)
                radioButton_atcmd_uart2.Checked = true;

            for (int i = 0; i < comboBox_COMPort.Items.Count; i++)
            {
                if (com_port == (string)comboBox_COMPort.Items[i])
                {
                    comboBox_COMPort.SelectedIndex = i;
                    break;
                }
            }

            // With no saved rate, DM defaults to 1,000,000 when it is in the list and AT defaults
            // to 115,200. The DM choice may already have been set by its CheckedChanged handler.
            if (baud_rate == "")
            {
                if (radioButton_dm_uart0.Checked)
                {
                    if (comboBox_Baudrate.Items.Contains("1000000"))
                        comboBox_Baudrate.Text = "1000000";
                    else
                        comboBox_Baudrate.Text = "8000000";
                }
                else
                {
                    comboBox_Baudrate.Text = "115200";
                }
            }
            else
            {
                comboBox_Baudrate.Text = baud_rate;
            }

            // Index 0 is the first designer item, which StartStop compares with "Update".
            comboBox_Operation.SelectedIndex = 0;

            // The product version is added to the title on each load.
            this.Text = this.Text + " ( " + Application.ProductVersion + " )";
        }


        /// <summary>
        /// Sorts a chosen .bin file by a 4-byte "Sign" marker. A marker at 0xFC marks a loader
        /// image whose firmware header starts at SF_LOADER_SIZE; a file without it is a plain image
        /// with its header at 0. The file is accepted only when "Sign" is found at that header
        /// start.
        /// </summary>
        private void button_SelectFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Filter = "WF5000 Firmware Files(*.bin)|*.bin|All files (*.*)|*.*";

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                if (System.IO.File.Exists(dlg.FileName))
                {
                    FileInfo file = new FileInfo(dlg.FileName);
                    // A file no larger than SF_LOADER_SIZE bytes is refused before it is read.
                    if (file == null || file.Length <= SF_LOADER_SIZE)
                    {
                        MessageBox.Show(GetLocalizaionString("String42"));
                        return;
                    }

                    string type_ = "";
                    // 0xFC is the offset checked for the loader-image marker.
                    Int32 start = 0x000000FC;
                    Byte[] Array = new Byte[4];

                    Stream s = dlg.OpenFile();
                    s.Seek(start, SeekOrigin.Begin);
                    s.Read(Array, 0, 4);


                    if (radioButton_atcmd_uart2.Checked == true)
                    {
                        _filetype = enFileType.ROM_FW;
                        type_ = "SF_LOADER + ";
                        start = SF_LOADER_SIZE;
                        radioButton_BANK0.Checked = true;
                        // Both buttons are in one group box, so checking BANK_ALL after BANK0
                        // leaves only BANK_ALL checked.
                        radioButton_BANK_ALL.Checked = true;
                    }
                    else if (Encoding.ASCII.GetString(Array) == "Sign")
                    {
                        _filetype = enFileType.ROM_FW;
                        type_ = "SF_LOADER + ";
                        start = SF_LOADER_SIZE;
                        radioButton_BANK0.Enabled = true;
                        radioButton_BANK_ALL.Enabled = true;
                    }
                    else
                    {
                        // A plain image can't go to bank 0 or ALL, so those are disabled and bank
                        // 2 is checked.
                        _filetype = enFileType.NOROM_FW;
                        radioButton_BANK0.Enabled = false;
                        radioButton_BANK_ALL.Enabled = false;
                        radioButton_BANK2.Checked = true;
                        start = 0x00;
                    }


                    s.Seek(start, SeekOrigin.Begin);
                    s.Read(Array, 0, 4);

                    // The 4 bytes after "Sign" are read as an int; its low 13 bits are the build
                    // number shown.
                    if (Encoding.ASCII.GetString(Array) == "Sign")
                    {
                        s.Seek(start + 4, SeekOrigin.Begin);
                        s.Read(Array, 0, 4);

                        // Example on a little-endian machine: bytes 45 23 01 00 give 0x00012345,
                        // and 0x00012345 & 0x1FFF = 0x0345 = 837.
                        string _build_Num = (BitConverter.ToInt32(Array, 0) & 0x1FFF).ToString();
                        type_ += "FIRMWARE(" + _build_Num + ")";


                        label_Type.Text = type_;
                        label_SelectedFilename.Text = System.IO.Path.GetFileName(dlg.FileName);
                        textBox_Path.Text = System.IO.Path.GetDirectoryName(dlg.FileName);

                        Util.Adjust_FontSize(label_SelectedFilename, label_SelectedFilename.Text);

                        // _filename is set only when the header matches. The file type and bank
                        // buttons were already changed above, even for a refused file.
                        _filename = dlg.FileName;
                    }
                    else
                    {
                        MessageBox.Show(GetLocalizaionString("String42"));
                    }
                    s.Dispose();
                    s.Close();
                    s = null;
                }
                else
                {
                    MessageBox.Show(GetLocalizaionString("String43"));
                }
            }
        }


        private void button_StartStop_Click(object sender, EventArgs e)
        {
            StartStop();
        }

        /// <summary>
        /// While a run is active, closing asks for confirmation; any answer but Yes cancels the
        /// close.
        /// </summary>
        private void WF6000_FirmwareUpdateToolView_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (button_StartStop.Text == "STOP")
            {
                if (MessageBox.Show(comboBox_Operation.Text + GetLocalizaionString("String44"), "Quit", MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
                {
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Wired only to the DM button, but it fires when that button is unchecked too, since
        /// checking AT unchecks it. DM enables all banks and verify; AT forces bank 0, update only
        /// and 115,200.
        /// </summary>
        private void radioButton_dm_uart0_CheckedChanged(object sender, EventArgs e)
        {
            if (radioButton_dm_uart0.Checked)
            {
                radioButton_BANK0.Enabled = true;
                radioButton_BANK_ALL.Enabled = true;
                radioButton_BANK1.Enabled = true;
                radioButton_BANK2.Enabled = true;

                label6.Visible = true;

                comboBox_Operation.Enabled = true;
                if (comboBox_Baudrate.Items.Contains("1000000"))
                    comboBox_Baudrate.Text = "1000000";
                else
                    comboBox_Baudrate.Text = "8000000";
            }
            else if (radioButton_atcmd_uart2.Checked)
            {
                // Only bank 0 and ALL stay usable with AT, matching the loader-image rule in
                // StartStop.
                radioButton_BANK0.Checked = true;
                radioButton_BANK_ALL.Enabled = true;
                radioButton_BANK1.Enabled = false;
                radioButton_BANK2.Enabled = false;

                label6.Visible = false;

                comboBox_Operation.SelectedIndex = 0; //Update 로 자동 고정
                comboBox_Operation.Enabled = false;
                comboBox_Baudrate.Text = "115200";
            }
            else
            {
                // Reached when neither port button is checked, the AB5_FPGA case; this rate is not
                // in the list and is set as free text.
                comboBox_Baudrate.Text = "5000000";
            }
        }



        /// <summary>
        /// A new resource manager is built for each lookup. ResourceManager.GetString returns null
        /// for an unknown key and picks the language from the current UI culture.
        /// </summary>
        public static string GetLocalizaionString(string key)
        {
            ComponentResourceManager cm = new ComponentResourceManager(typeof(Resources));
            return cm.GetString(key);
        }



        /// <summary>
        /// Reads the MAC address on the UI thread with the DM port it opens itself, blocking up to
        /// about 2 s for the "inc&gt; " prompt. The address found is shown in uppercase in the text
        /// box.
        /// </summary>
        private void button_mac_read_Click(object sender, EventArgs e)
        {
            _com_port = comboBox_COMPort.Text;
            _baud_rate = comboBox_Baudrate.Text;


            if (_com_port == "")
            {
                MessageBox.Show(GetLocalizaionString("spisnotselect"));
                return;
            }
            if (_baud_rate == "")
            {
                MessageBox.Show(GetLocalizaionString("brisnotselect"));
                return;
            }

            // It overwrites the same _dm_serialPort field the update worker uses and closes it
            // again at the end of the handler.
            _dm_serialPort = new DMSerialPort(_com_port, int.Parse(_baud_rate));
            _dm_serialPort.OnReceivedBytes += _dm_serialPort_OnReceivedBytes;
            _dm_serialPort.OnSentBytes += _dm_serialPort_OnSentBytes;

            if (_dm_serialPort.Open(true) != true)
            {
                Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String10"));
                _dm_serialPort = null;
                this.UseWaitCursor = false;
                return;
            }
            else
                Add_LogMessage(enLOGType.NORMAL, "OPEN: DM(UART0) Serial Port.");



            // The reply is logged whole before it is parsed.
            _dm_serialPort.Write("mib mac read\r");

            string result = _dm_serialPort.Read_waitString(2000, "inc> ");
            Add_LogMessage(enLOGType.NORMAL, result);

            // A reply without "MAC addr:" and a newline after it holds no address.
            if (string.IsNullOrEmpty(result) || !Regex.IsMatch(result, "MAC addr:.*\n"))
            {
                MessageBox.Show(GetLocalizaionString("String45"));
                Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String45"));
            }
            else
            {
                // The text after "MAC addr:" up to the next newline is taken as the address.
                int index = result.IndexOf("MAC addr:") + ("MAC addr:").Length;
                int line_end = result.IndexOf("\n", index);

                string mac = result.Substring(index, line_end - index).Trim().ToUpper();

                Add_LogMessage(enLOGType.SUCCESS, mac);

                textBox_mac.Text = mac;
            }

            // Closed on both outcomes once the port has opened.
            _dm_serialPort.Close(false);
        }

        /// <summary>
        /// Writes a MAC address from the text box. Only hex digits are kept, so separators such as
        /// ':' or '-' are ignored, and exactly 12 must remain. The device's reply is parsed like a
        /// read but not uppercased.
        /// </summary>
        private void button_mac_write_Click(object sender, EventArgs e)
        {
            _com_port = comboBox_COMPort.Text;
            _baud_rate = comboBox_Baudrate.Text;

            if (_com_port == "")
            {
                MessageBox.Show(GetLocalizaionString("spisnotselect"));
                return;
            }
            if (_baud_rate == "")
            {
                MessageBox.Show(GetLocalizaionString("brisnotselect"));
                return;
            }


            string mactmp = null;
            string result;

            // Characters other than hex digits are skipped, so "01-23-45-67-89-ab" gives
            // "0123456789ab" before the case change.
            foreach (char c in textBox_mac.Text)
            {
                if (c >= '0' && c <= '9')
                    mactmp += c.ToString();
                else if (c >= 'a' && c <= 'f')
                    mactmp += c.ToString();
                else if (c >= 'A' && c <= 'F')
                    mactmp += c.ToString();
            }

            // Null means the box held no hex digits at all; any count other than 12 is refused
            // before a port is opened.
            if (mactmp == null || mactmp.Length != 12)
            {
                MessageBox.Show("Mac Address Value Error");
                return;
            }

            mactmp = mactmp.ToUpper();


            _dm_serialPort = new DMSerialPort(_com_port, int.Parse(_baud_rate));
            _dm_serialPort.OnReceivedBytes += _dm_serialPort_OnReceivedBytes;
            _dm_serialPort.OnSentBytes += _dm_serialPort_OnSentBytes;

            if (_dm_serialPort.Open(true) != true)
            {
                Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String10"));
                _dm_serialPort = null;
                return;
            }
            else
                Add_LogMessage(enLOGType.NORMAL, "OPEN: DM(UART0) Serial Port.");




            // The command carries the colon form, for example "mib mac write 01:23:45:67:89:AB".
            _dm_serialPort.Write(string.Format("mib mac write {0}\r", GetMacFormatFromString(mactmp)));

            result = _dm_serialPort.Read_waitString(2000, "inc> ");
            Add_LogMessage(enLOGType.NORMAL, result);

            // The device's "MAC addr:" reply is taken as confirmation; without it the write is
            // reported as failed.
            if (string.IsNullOrEmpty(result) || !Regex.IsMatch(result, "MAC addr:.*\n"))
            {
                MessageBox.Show(GetLocalizaionString("String46"));
                Add_LogMessage(enLOGType.ERROR, GetLocalizaionString("String46"));
            }
            else
            {
                int index = result.IndexOf("MAC addr:") + ("MAC addr:").Length;
                int line_end = result.IndexOf("\n", index);

                string mac = result.Substring(index, line_end - index).Trim();

                Add_LogMessage(enLOGType.SUCCESS, mac);

                textBox_mac.Text = mac;
            }

            _dm_serialPort.Close(false);
        }

        /// <summary>
        /// Puts a colon before each pair of characters after the first: "0123456789AB" becomes
        /// "01:23:45:67:89:AB". A 2-character input gets no colon, and "ABC" becomes "AB:C".
        /// </summary>
        public string GetMacFormatFromString(string mac)
        {
            int cnt = 0;
            StringBuilder buffer = new StringBuilder(mac);
            for (int i = 2; i < mac.Length; i = i + 2)
            {
                // cnt adds one for each colon already inserted, so the positions for 12 characters
                // are 2, 5, 8, 11 and 14.
                buffer.Insert((i + cnt++), ":");
            }
            return buffer.ToString();
        }
    }
}
