namespace WF6000_Firmware_Update_Tool
{
    partial class WF6000_FirmwareUpdateToolView
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WF6000_FirmwareUpdateToolView));
            this.groupBox_Firmware = new System.Windows.Forms.GroupBox();
            this.radioButton_BANK_ALL = new System.Windows.Forms.RadioButton();
            this.label6 = new System.Windows.Forms.Label();
            this.radioButton_BANK2 = new System.Windows.Forms.RadioButton();
            this.radioButton_BANK1 = new System.Windows.Forms.RadioButton();
            this.radioButton_BANK0 = new System.Windows.Forms.RadioButton();
            this.textBox_Path = new System.Windows.Forms.TextBox();
            this.button_SelectFile = new System.Windows.Forms.Button();
            this.label_SelectedFilename = new System.Windows.Forms.Label();
            this.label_Type = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.label_Transmitted = new System.Windows.Forms.Label();
            this.label_percent = new System.Windows.Forms.Label();
            this.label_Speed = new System.Windows.Forms.Label();
            this.label_ElapsedTime = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBar_xmodem = new System.Windows.Forms.ProgressBar();
            this.button_StartStop = new System.Windows.Forms.Button();
            this.richTextBox_Log = new System.Windows.Forms.RichTextBox();
            this.groupBox_Port = new System.Windows.Forms.GroupBox();
            this.comboBox_Baudrate = new System.Windows.Forms.ComboBox();
            this.comboBox_COMPort = new System.Windows.Forms.ComboBox();
            this.radioButton_atcmd_uart2 = new System.Windows.Forms.RadioButton();
            this.radioButton_dm_uart0 = new System.Windows.Forms.RadioButton();
            this.comboBox_Operation = new System.Windows.Forms.ComboBox();
            this.groupBox_MAC = new System.Windows.Forms.GroupBox();
            this.textBox_mac = new System.Windows.Forms.TextBox();
            this.button_mac_write = new System.Windows.Forms.Button();
            this.button_mac_read = new System.Windows.Forms.Button();
            this.groupBox_Firmware.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox_Port.SuspendLayout();
            this.groupBox_MAC.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox_Firmware
            // 
            this.groupBox_Firmware.Controls.Add(this.radioButton_BANK_ALL);
            this.groupBox_Firmware.Controls.Add(this.label6);
            this.groupBox_Firmware.Controls.Add(this.radioButton_BANK2);
            this.groupBox_Firmware.Controls.Add(this.radioButton_BANK1);
            this.groupBox_Firmware.Controls.Add(this.radioButton_BANK0);
            this.groupBox_Firmware.Controls.Add(this.textBox_Path);
            this.groupBox_Firmware.Controls.Add(this.button_SelectFile);
            this.groupBox_Firmware.Controls.Add(this.label_SelectedFilename);
            this.groupBox_Firmware.Controls.Add(this.label_Type);
            this.groupBox_Firmware.Controls.Add(this.label5);
            this.groupBox_Firmware.Controls.Add(this.label2);
            resources.ApplyResources(this.groupBox_Firmware, "groupBox_Firmware");
            this.groupBox_Firmware.ForeColor = System.Drawing.Color.Blue;
            this.groupBox_Firmware.Name = "groupBox_Firmware";
            this.groupBox_Firmware.TabStop = false;
            // 
            // radioButton_BANK_ALL
            // 
            resources.ApplyResources(this.radioButton_BANK_ALL, "radioButton_BANK_ALL");
            this.radioButton_BANK_ALL.ForeColor = System.Drawing.Color.Blue;
            this.radioButton_BANK_ALL.Name = "radioButton_BANK_ALL";
            this.radioButton_BANK_ALL.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Name = "label6";
            // 
            // radioButton_BANK2
            // 
            resources.ApplyResources(this.radioButton_BANK2, "radioButton_BANK2");
            this.radioButton_BANK2.Name = "radioButton_BANK2";
            this.radioButton_BANK2.UseVisualStyleBackColor = true;
            // 
            // radioButton_BANK1
            // 
            resources.ApplyResources(this.radioButton_BANK1, "radioButton_BANK1");
            this.radioButton_BANK1.Name = "radioButton_BANK1";
            this.radioButton_BANK1.UseVisualStyleBackColor = true;
            // 
            // radioButton_BANK0
            // 
            resources.ApplyResources(this.radioButton_BANK0, "radioButton_BANK0");
            this.radioButton_BANK0.Checked = true;
            this.radioButton_BANK0.Name = "radioButton_BANK0";
            this.radioButton_BANK0.TabStop = true;
            this.radioButton_BANK0.UseVisualStyleBackColor = true;
            // 
            // textBox_Path
            // 
            resources.ApplyResources(this.textBox_Path, "textBox_Path");
            this.textBox_Path.Name = "textBox_Path";
            this.textBox_Path.ReadOnly = true;
            // 
            // button_SelectFile
            // 
            resources.ApplyResources(this.button_SelectFile, "button_SelectFile");
            this.button_SelectFile.ForeColor = System.Drawing.SystemColors.ControlText;
            this.button_SelectFile.Name = "button_SelectFile";
            this.button_SelectFile.UseVisualStyleBackColor = true;
            this.button_SelectFile.Click += new System.EventHandler(this.button_SelectFile_Click);
            // 
            // label_SelectedFilename
            // 
            resources.ApplyResources(this.label_SelectedFilename, "label_SelectedFilename");
            this.label_SelectedFilename.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label_SelectedFilename.Name = "label_SelectedFilename";
            // 
            // label_Type
            // 
            resources.ApplyResources(this.label_Type, "label_Type");
            this.label_Type.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label_Type.Name = "label_Type";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label5.Name = "label5";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Name = "label2";
            // 
            // groupBox3
            // 
            this.groupBox3.BackColor = System.Drawing.Color.DodgerBlue;
            this.groupBox3.Controls.Add(this.label_Transmitted);
            this.groupBox3.Controls.Add(this.label_percent);
            this.groupBox3.Controls.Add(this.label_Speed);
            this.groupBox3.Controls.Add(this.label_ElapsedTime);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.progressBar_xmodem);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.ForeColor = System.Drawing.Color.Blue;
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // label_Transmitted
            // 
            resources.ApplyResources(this.label_Transmitted, "label_Transmitted");
            this.label_Transmitted.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label_Transmitted.Name = "label_Transmitted";
            // 
            // label_percent
            // 
            resources.ApplyResources(this.label_percent, "label_percent");
            this.label_percent.ForeColor = System.Drawing.Color.Lime;
            this.label_percent.Name = "label_percent";
            // 
            // label_Speed
            // 
            resources.ApplyResources(this.label_Speed, "label_Speed");
            this.label_Speed.ForeColor = System.Drawing.Color.Orange;
            this.label_Speed.Name = "label_Speed";
            // 
            // label_ElapsedTime
            // 
            resources.ApplyResources(this.label_ElapsedTime, "label_ElapsedTime");
            this.label_ElapsedTime.ForeColor = System.Drawing.Color.Crimson;
            this.label_ElapsedTime.Name = "label_ElapsedTime";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.ForeColor = System.Drawing.Color.White;
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.ForeColor = System.Drawing.Color.White;
            this.label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Name = "label1";
            // 
            // progressBar_xmodem
            // 
            resources.ApplyResources(this.progressBar_xmodem, "progressBar_xmodem");
            this.progressBar_xmodem.Name = "progressBar_xmodem";
            // 
            // button_StartStop
            // 
            this.button_StartStop.BackColor = System.Drawing.Color.LimeGreen;
            resources.ApplyResources(this.button_StartStop, "button_StartStop");
            this.button_StartStop.ForeColor = System.Drawing.Color.White;
            this.button_StartStop.Name = "button_StartStop";
            this.button_StartStop.UseVisualStyleBackColor = false;
            this.button_StartStop.Click += new System.EventHandler(this.button_StartStop_Click);
            // 
            // richTextBox_Log
            // 
            resources.ApplyResources(this.richTextBox_Log, "richTextBox_Log");
            this.richTextBox_Log.Name = "richTextBox_Log";
            // 
            // groupBox_Port
            // 
            this.groupBox_Port.Controls.Add(this.comboBox_Baudrate);
            this.groupBox_Port.Controls.Add(this.comboBox_COMPort);
            this.groupBox_Port.Controls.Add(this.radioButton_atcmd_uart2);
            this.groupBox_Port.Controls.Add(this.radioButton_dm_uart0);
            resources.ApplyResources(this.groupBox_Port, "groupBox_Port");
            this.groupBox_Port.ForeColor = System.Drawing.Color.Blue;
            this.groupBox_Port.Name = "groupBox_Port";
            this.groupBox_Port.TabStop = false;
            // 
            // comboBox_Baudrate
            // 
            this.comboBox_Baudrate.FormattingEnabled = true;
            this.comboBox_Baudrate.Items.AddRange(new object[] {
            resources.GetString("comboBox_Baudrate.Items"),
            resources.GetString("comboBox_Baudrate.Items1")});
            resources.ApplyResources(this.comboBox_Baudrate, "comboBox_Baudrate");
            this.comboBox_Baudrate.Name = "comboBox_Baudrate";
            // 
            // comboBox_COMPort
            // 
            this.comboBox_COMPort.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_COMPort.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_COMPort, "comboBox_COMPort");
            this.comboBox_COMPort.Name = "comboBox_COMPort";
            // 
            // radioButton_atcmd_uart2
            // 
            resources.ApplyResources(this.radioButton_atcmd_uart2, "radioButton_atcmd_uart2");
            this.radioButton_atcmd_uart2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radioButton_atcmd_uart2.Name = "radioButton_atcmd_uart2";
            this.radioButton_atcmd_uart2.UseVisualStyleBackColor = true;
            // 
            // radioButton_dm_uart0
            // 
            resources.ApplyResources(this.radioButton_dm_uart0, "radioButton_dm_uart0");
            this.radioButton_dm_uart0.Checked = true;
            this.radioButton_dm_uart0.ForeColor = System.Drawing.SystemColors.ControlText;
            this.radioButton_dm_uart0.Name = "radioButton_dm_uart0";
            this.radioButton_dm_uart0.TabStop = true;
            this.radioButton_dm_uart0.UseVisualStyleBackColor = true;
            this.radioButton_dm_uart0.CheckedChanged += new System.EventHandler(this.radioButton_dm_uart0_CheckedChanged);
            // 
            // comboBox_Operation
            // 
            this.comboBox_Operation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.comboBox_Operation, "comboBox_Operation");
            this.comboBox_Operation.FormattingEnabled = true;
            this.comboBox_Operation.Items.AddRange(new object[] {
            resources.GetString("comboBox_Operation.Items"),
            resources.GetString("comboBox_Operation.Items1")});
            this.comboBox_Operation.Name = "comboBox_Operation";
            // 
            // groupBox_MAC
            // 
            this.groupBox_MAC.Controls.Add(this.textBox_mac);
            this.groupBox_MAC.Controls.Add(this.button_mac_write);
            this.groupBox_MAC.Controls.Add(this.button_mac_read);
            resources.ApplyResources(this.groupBox_MAC, "groupBox_MAC");
            this.groupBox_MAC.ForeColor = System.Drawing.Color.Blue;
            this.groupBox_MAC.Name = "groupBox_MAC";
            this.groupBox_MAC.TabStop = false;
            // 
            // textBox_mac
            // 
            resources.ApplyResources(this.textBox_mac, "textBox_mac");
            this.textBox_mac.Name = "textBox_mac";
            // 
            // button_mac_write
            // 
            this.button_mac_write.BackColor = System.Drawing.Color.Magenta;
            resources.ApplyResources(this.button_mac_write, "button_mac_write");
            this.button_mac_write.ForeColor = System.Drawing.Color.White;
            this.button_mac_write.Name = "button_mac_write";
            this.button_mac_write.UseVisualStyleBackColor = false;
            this.button_mac_write.Click += new System.EventHandler(this.button_mac_write_Click);
            // 
            // button_mac_read
            // 
            this.button_mac_read.BackColor = System.Drawing.Color.LimeGreen;
            resources.ApplyResources(this.button_mac_read, "button_mac_read");
            this.button_mac_read.ForeColor = System.Drawing.Color.White;
            this.button_mac_read.Name = "button_mac_read";
            this.button_mac_read.UseVisualStyleBackColor = false;
            this.button_mac_read.Click += new System.EventHandler(this.button_mac_read_Click);
            // 
            // WF6000_FirmwareUpdateToolView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Lavender;
            this.Controls.Add(this.groupBox_MAC);
            this.Controls.Add(this.comboBox_Operation);
            this.Controls.Add(this.groupBox_Port);
            this.Controls.Add(this.richTextBox_Log);
            this.Controls.Add(this.button_StartStop);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox_Firmware);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "WF6000_FirmwareUpdateToolView";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WF6000_FirmwareUpdateToolView_FormClosing);
            this.Load += new System.EventHandler(this.WF6000_FirmwareUpdateToolView_Load);
            this.groupBox_Firmware.ResumeLayout(false);
            this.groupBox_Firmware.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox_Port.ResumeLayout(false);
            this.groupBox_Port.PerformLayout();
            this.groupBox_MAC.ResumeLayout(false);
            this.groupBox_MAC.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox_Firmware;
        private System.Windows.Forms.Button button_SelectFile;
        private System.Windows.Forms.Label label_SelectedFilename;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label_ElapsedTime;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ProgressBar progressBar_xmodem;
        private System.Windows.Forms.Label label_Speed;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label_Type;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button button_StartStop;
        private System.Windows.Forms.TextBox textBox_Path;
        private System.Windows.Forms.RichTextBox richTextBox_Log;
        private System.Windows.Forms.RadioButton radioButton_BANK2;
        private System.Windows.Forms.RadioButton radioButton_BANK1;
        private System.Windows.Forms.RadioButton radioButton_BANK0;
        private System.Windows.Forms.GroupBox groupBox_Port;
        private System.Windows.Forms.ComboBox comboBox_Baudrate;
        private System.Windows.Forms.ComboBox comboBox_COMPort;
        private System.Windows.Forms.RadioButton radioButton_atcmd_uart2;
        private System.Windows.Forms.RadioButton radioButton_dm_uart0;
        private System.Windows.Forms.Label label_percent;
        private System.Windows.Forms.Label label_Transmitted;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox comboBox_Operation;
        private System.Windows.Forms.GroupBox groupBox_MAC;
        private System.Windows.Forms.Button button_mac_write;
        private System.Windows.Forms.Button button_mac_read;
        private System.Windows.Forms.TextBox textBox_mac;
        private System.Windows.Forms.RadioButton radioButton_BANK_ALL;
    }
}
