using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WF6000_Firmware_Update_Tool.Tests
{
	/// <summary>
	/// stubs/module.py on a /dev/ttyUSB path of the test's own; what it prints is gathered.
	/// </summary>
	class Module_Stand_In : IDisposable
	{
		[DllImport("libc")] static extern int kill(int pid, int signal);

		public readonly string Path;
		Process _process;
		List<string> _lines = new List<string>();

		public Module_Stand_In(string path, string options = "")
		{
			string script = System.IO.Path.Combine(Find_Repository(), "stubs", "module.py");

			Path = path;
			_process = new Process();
			_process.StartInfo = new ProcessStartInfo("python3", string.Format("-u {0} {1} {2}", script, path, options));
			_process.StartInfo.UseShellExecute = false;
			_process.StartInfo.RedirectStandardOutput = true;
			_process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
			_process.Start();
			_process.BeginOutputReadLine();
			Wait_For("ready:");
		}

		public string Output
		{
			get { lock (_lines) return string.Join("\n", _lines); }
		}

		public void Wait_For(string text, int timeout_ms = 60000)
		{
			Tool_Window.Wait_Until(() => Output.Contains(text), "the stand-in to print " + text + "\n" + Output, timeout_ms);
		}

		/// <summary>
		/// Stops the stand-in where it is (SIGSTOP), as a module that hangs and answers no more.
		/// </summary>
		public void Hang()
		{
			kill(_process.Id, 19);
		}

		/// <summary>
		/// Sends one command on the stand-in's port and returns the reply up to the inc> prompt.
		/// </summary>
		public string Ask(string command)
		{
			using (SerialPort port = new SerialPort(Path, 115200))
			{
				StringBuilder reply = new StringBuilder();
				Stopwatch stopwatch = Stopwatch.StartNew();

				port.Open();
				port.DiscardInBuffer();
				port.Write(command + "\r");
				while (!reply.ToString().Contains("inc> ") && stopwatch.ElapsedMilliseconds < 5000)
				{
					if (port.BytesToRead > 0)
						reply.Append(port.ReadExisting());
					else
						Thread.Sleep(10);
				}
				return reply.ToString();
			}
		}

		/// <summary>
		/// The stand-in's flash, read with mem dump.
		/// </summary>
		public byte[] Read_Flash(uint address, int length)
		{
			string reply = Ask(string.Format("mem dump {0:X8} {1} 8", address, length));

			return Regex.Matches(reply, @"^[0-9A-F]{8}: (.*)$", RegexOptions.Multiline).Cast<Match>()
				.SelectMany(line => line.Groups[1].Value.Trim().Split(' ')).Select(hex => Convert.ToByte(hex, 16)).ToArray();
		}

		public void Dispose()
		{
			if (!_process.HasExited)
				_process.Kill();
			_process.WaitForExit();
			File.Delete(Path);
		}

		public static string Find_Repository()
		{
			string folder = AppDomain.CurrentDomain.BaseDirectory;

			while (!File.Exists(System.IO.Path.Combine(folder, "stubs", "module.py")))
				folder = System.IO.Path.GetDirectoryName(folder.TrimEnd('/'));
			return folder;
		}
	}

	/// <summary>
	/// The tool's window, run with Application.Run as Program runs it. All windows run one after
	/// the other on the same STA thread: Mono's X11 driver can hand one thread's events to another
	/// while two window threads are alive, which deadlocked a run once.
	/// </summary>
	class Tool_Window : IDisposable
	{
		static BlockingCollection<Action> _runs;
		public WF6000_FirmwareUpdateToolView View;
		ManualResetEvent _ended = new ManualResetEvent(false);

		public Tool_Window()
		{
			ManualResetEvent shown = new ManualResetEvent(false);

			if (_runs == null)
			{
				_runs = new BlockingCollection<Action>();
				Thread thread = new Thread(() =>
				{
					foreach (Action run in _runs.GetConsumingEnumerable())
						run();
				});
				thread.SetApartmentState(ApartmentState.STA);
				thread.IsBackground = true;
				thread.Start();
			}
			_runs.Add(() =>
			{
				View = new WF6000_FirmwareUpdateToolView();
				View.Shown += (sender, e) => shown.Set();
				Application.Run(View);
				_ended.Set();
			});
			Assert.True(shown.WaitOne(30000), "the window did not open");
		}

		public T Get<T>(Func<T> get)
		{
			return (T)View.Invoke(get);
		}

		public void Do(Action action)
		{
			View.Invoke(action);
		}

		public T Control<T>(string name) where T : Control
		{
			return (T)View.Controls.Find(name, true)[0];
		}

		public string Text_Of(string name)
		{
			return Get(() => Control<Control>(name).Text);
		}

		public string Log
		{
			get { return Text_Of("richTextBox_Log"); }
		}

		/// <summary>
		/// Clicks without waiting, since a click may open a modal box.
		/// </summary>
		public void Click(string name)
		{
			View.BeginInvoke((MethodInvoker)(() => Control<Button>(name).PerformClick()));
		}

		/// <summary>
		/// Chooses the DM UART0 or the AT-CMD UART2 port type, the port and the baud rate.
		/// </summary>
		public void Choose_Port(bool dm_uart0, string port, string baud_rate = null)
		{
			Do(() =>
			{
				Control<RadioButton>(dm_uart0 ? "radioButton_dm_uart0" : "radioButton_atcmd_uart2").Checked = true;
				Control<ComboBox>("comboBox_COMPort").SelectedItem = port;
				if (baud_rate != null)
					Control<ComboBox>("comboBox_Baudrate").Text = baud_rate;
			});
		}

		/// <summary>
		/// Answers the file dialog of "Select File" with the path, as typed in its file name box.
		/// </summary>
		public void Select_File(string path)
		{
			Form dialog = null;
			ManualResetEvent handled = new ManualResetEvent(false);

			View.BeginInvoke((MethodInvoker)(() =>
			{
				Control<Button>("button_SelectFile").PerformClick();
				handled.Set();
			}));
			Wait_Until(() => (dialog = Open_Form(form => Buttons(form).Any(b => b.Text.Replace("&", "") == "Open"))) != null, "the file dialog");
			dialog.Invoke((MethodInvoker)(() =>
			{
				All_Controls(dialog).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				Buttons(dialog).First(b => b.Text.Replace("&", "") == "Open").PerformClick();
			}));
			// The click handler reads the file after the dialog has closed, and may show a message.
			Wait_Until(() => handled.WaitOne(0) || Open_Form(form => form.GetType().Name == "MessageBoxForm") != null, "the file to be read");
		}

		/// <summary>
		/// Waits for a message box, closes it and returns its text once its modal loop has ended:
		/// Mono runs later Invoke calls inside that loop until it ends, and a window closed in there
		/// never ends its own Application.Run.
		/// </summary>
		public static string Close_Message_Box(string title = null)
		{
			Form box = null;
			string text = null;

			Wait_Until(() => (box = Open_Form(form => form.GetType().Name == "MessageBoxForm" && form.Modal && (title == null || form.Text == title))) != null, "a message box");
			box.Invoke((MethodInvoker)(() =>
			{
				text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
				box.Close();
			}));
			Wait_Until(() => !box.Modal, "the message box's loop to end");
			return text;
		}

		public static Form Open_Form(Func<Form, bool> match)
		{
			try
			{
				return Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(match);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		static IEnumerable<Control> All_Controls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All_Controls(child)));
		}

		static IEnumerable<Button> Buttons(Form form)
		{
			return All_Controls(form).OfType<Button>();
		}

		public static void Wait_Until(Func<bool> condition, string what, int timeout_ms = 60000)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();

			while (!condition())
			{
				Assert.True(stopwatch.ElapsedMilliseconds < timeout_ms, "timed out waiting for " + what);
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Waits until the job that START began has ended and the button reads START again.
		/// </summary>
		public void Wait_For_Job(string last_message)
		{
			Wait_Until(() => Log.Contains(last_message) && Text_Of("button_StartStop") == "START", last_message + "\n" + Log, 120000);
		}

		/// <summary>
		/// Drops the settings that Mono's ConfigurationManager holds (its RefreshSection keeps
		/// them), so that the next Load reads the file as a new start of the program does.
		/// </summary>
		public static void Reread_Settings()
		{
			object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

			system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
		}

		public void Dispose()
		{
			View.BeginInvoke((MethodInvoker)View.Close);
			Assert.True(_ended.WaitOne(10000), "the window did not close");
		}
	}

	/// <summary>
	/// Firmware files as the window reads them: "Sign" at 0xFC and at the loader's end for an
	/// image with the 16 KB loader, at 0 for a plain one, a build number after the second "Sign".
	/// </summary>
	static class Firmware_File
	{
		public const int LOADER_SIZE = 16 * 1024;

		public static string Write(string name, int length, bool with_loader, int build, int seed)
		{
			byte[] contents = new byte[length];
			int sign = with_loader ? LOADER_SIZE : 0;
			string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name);

			new Random(seed).NextBytes(contents);
			if (with_loader)
				Encoding.ASCII.GetBytes("Sign").CopyTo(contents, 0xFC);
			Encoding.ASCII.GetBytes("Sign").CopyTo(contents, sign);
			BitConverter.GetBytes(build).CopyTo(contents, sign + 4);
			File.WriteAllBytes(path, contents);
			return path;
		}
	}

	/// <summary>
	/// A pseudo-terminal whose master end the test drives as the far end of a serial port.
	/// </summary>
	class Pseudo_Terminal : IDisposable
	{
		[StructLayout(LayoutKind.Sequential)]
		struct pollfd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc")] static extern int posix_openpt(int flags);
		[DllImport("libc")] static extern int grantpt(int fd);
		[DllImport("libc")] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc")] static extern int poll(ref pollfd fds, uint count, int timeout_ms);
		[DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")] static extern int close(int fd);

		int _master;
		public readonly string Slave_Path;

		public Pseudo_Terminal()
		{
			_master = posix_openpt(0x102);
			grantpt(_master);
			unlockpt(_master);
			Slave_Path = Marshal.PtrToStringAnsi(ptsname(_master));
		}

		public void Write(params byte[] bytes)
		{
			write(_master, bytes, (IntPtr)bytes.Length);
		}

		public void Write(string text)
		{
			Write(Encoding.ASCII.GetBytes(text));
		}

		/// <summary>
		/// Up to count bytes, fewer when none comes for timeout_ms.
		/// </summary>
		public byte[] Read(int count, int timeout_ms = 3000)
		{
			List<byte> bytes = new List<byte>();
			byte[] buffer = new byte[count];
			pollfd fds = new pollfd { fd = _master, events = 1 };
			Stopwatch stopwatch = Stopwatch.StartNew();

			// poll is retried when Mono's own signals interrupt it.
			while (bytes.Count < count && stopwatch.ElapsedMilliseconds < timeout_ms)
			{
				if (poll(ref fds, 1, timeout_ms - (int)stopwatch.ElapsedMilliseconds) <= 0)
					continue;
				int length = (int)read(_master, buffer, (IntPtr)(count - bytes.Count));
				bytes.AddRange(buffer.Take(length));
				stopwatch.Restart();
			}
			return bytes.ToArray();
		}

		public void Dispose()
		{
			close(_master);
		}
	}
}
