using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WF6000_Firmware_Update_Tool.Tests
{
	/// <summary>
	/// One test a job, through the window with the module stand-in on the port.
	/// </summary>
	public class Job_Tests
	{
		const string PORT = "/dev/ttyUSB40";

		static string Message(string key)
		{
			return WF6000_FirmwareUpdateToolView.GetLocalizaionString(key);
		}

		[Fact]
		public void Start_lists_the_port_and_brings_back_the_settings_of_an_earlier_START()
		{
			string file = Firmware_File.Write("start.bin", 20000, true, 1, 1);

			Util.Write_Config("COMPORT", "");
			Util.Write_Config("BAUDRATE", "");
			Util.Write_Config("PORTTYPE", "DM_UART0");
			Tool_Window.Reread_Settings();

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				Assert.Contains(PORT, window.Get(() => window.Control<ComboBox>("comboBox_COMPort").Items.Cast<string>().ToArray()));
				Assert.StartsWith("Firmware Update Tool ( ", window.Get(() => window.View.Text));

				window.Choose_Port(false, PORT, "1000000");
				window.Select_File(file);
				module.Dispose();
				window.Click("button_StartStop");
				// The mask ROM update can't open the port without the stand-in: it logs the failure
				// in the failure colours (white on red), not the success ones.
				window.Wait_For_Job(Message("String14"));
				window.Do(() =>
				{
					RichTextBox log = window.Control<RichTextBox>("richTextBox_Log");
					log.Select(log.Text.IndexOf(Message("String14")), 1);
					Assert.Equal(System.Drawing.Color.White, log.SelectionColor);
				});
			}

			Tool_Window.Reread_Settings();
			using (new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_atcmd_uart2").Checked));
				Assert.Equal(PORT, window.Text_Of("comboBox_COMPort"));
				Assert.Equal("1000000", window.Text_Of("comboBox_Baudrate"));
			}
		}
		[Fact]
		public void Port_type_AT_CMD_UART2_allows_only_an_update_of_bank_0_or_ALL_at_115200()
		{
			using (Tool_Window window = new Tool_Window())
			{
				string[] bank_1_bank_2_operation = { "radioButton_BANK1", "radioButton_BANK2", "comboBox_Operation" };

				window.Choose_Port(true, null);
				window.Choose_Port(false, null);
				Assert.All(bank_1_bank_2_operation, name => Assert.False(window.Get(() => window.Control<Control>(name).Enabled)));
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Checked));
				Assert.Equal("Update", window.Text_Of("comboBox_Operation"));
				Assert.Equal("115200", window.Text_Of("comboBox_Baudrate"));

				window.Choose_Port(true, null);
				Assert.All(bank_1_bank_2_operation, name => Assert.True(window.Get(() => window.Control<Control>(name).Enabled)));
				Assert.Equal("1000000", window.Text_Of("comboBox_Baudrate"));
			}
		}

		[Fact]
		public void Select_file_tells_a_loader_image_from_a_plain_one_and_refuses_a_file_without_Sign()
		{
			string loader = Firmware_File.Write("select_loader.bin", 30000, true, 0x2000 + 1234, 2);
			string plain = Firmware_File.Write("select_plain.bin", 30000, false, 77, 3);
			string other = Firmware_File.Write("select_other.bin", 30000, false, 0, 4);

			System.IO.File.WriteAllBytes(other, new byte[30000]);
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, null);
				window.Select_File(loader);
				Assert.Equal("SF_LOADER + FIRMWARE(1234)", window.Text_Of("label_Type"));
				Assert.Equal("select_loader.bin", window.Text_Of("label_SelectedFilename"));
				Assert.Equal(System.IO.Path.GetDirectoryName(loader), window.Text_Of("textBox_Path"));
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Enabled));

				window.Select_File(plain);
				Assert.Equal("FIRMWARE(77)", window.Text_Of("label_Type"));
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK2").Checked));
				Assert.False(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Enabled));
				Assert.False(window.Get(() => window.Control<RadioButton>("radioButton_BANK_ALL").Enabled));

				window.Select_File(other);
				Assert.Equal(Message("String42"), Tool_Window.Close_Message_Box());
				Assert.Equal("select_plain.bin", window.Text_Of("label_SelectedFilename"));
			}
		}

		[Fact]
		public void Update_over_DM_UART0_writes_bank_2_with_the_image_after_its_loader()
		{
			string file = Firmware_File.Write("update_bank2.bin", 40000, true, 5, 5);
			byte[] firmware = Firmware_File.Contents(file).Skip(Firmware_File.LOADER_SIZE).ToArray();

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Do(() => window.Control<RadioButton>("radioButton_BANK2").Checked = true);
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String13"));
				Assert.EndsWith(Message("String13"), Last_Log_Lines(window, 2)[0]);

				module.Wait_For("boot: inc");
				Assert.Contains("image: address 0x50204000", module.Output);
				Assert.Equal(firmware, module.Read_Flash(0x50204000, firmware.Length));
			}
		}

		static string[] Last_Log_Lines(Tool_Window window, int count)
		{
			string[] lines = window.Log.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

			return lines.Skip(lines.Length - count).Select(line => line.Trim()).ToArray();
		}
	}
}
