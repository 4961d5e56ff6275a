/*
 * Drives the tool's window from start to finish. Each test starts the module process
 * (Module_Stand_In) on one pseudo port path and opens a Tool_Window. It picks the port type, port
 * and file, then clicks buttons. Afterwards it checks the log, the controls, the message boxes,
 * what the module printed and its flash as read back with mem dump. Disposing a Module_Stand_In
 * deletes its path, and Hang freezes it, so doing either before or during a job is how the failure
 * paths are reached. Log text is compared with the window's own localized messages.
 */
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
		/// <summary>
		/// Every test uses this one path. That works only because tests in this assembly run one at
		/// a time and each Module_Stand_In deletes the path when disposed.
		/// </summary>
		const string PORT = "/dev/ttyUSB40";

		/// <summary>
		/// Uses the window's own localized text for the key, so log checks follow whatever the
		/// resources hold.
		/// </summary>
		static string Message(string key)
		{
			return WF6000_FirmwareUpdateToolView.GetLocalizaionString(key);
		}

		[Fact]
		public void Start_lists_the_port_and_brings_back_the_settings_of_an_earlier_START()
		{
			string file = Firmware_File.Write("start.bin", 20000, true, 1, 1);

			// These settings differ from what the test picks later. The second window can
			// therefore only show the chosen values if START saved them.
			Util.Write_Config("COMPORT", "COM1");
			Util.Write_Config("BAUDRATE", "115200");
			Util.Write_Config("PORTTYPE", "DM_UART0");
			// Makes the first window's Load read the config just written, not values Mono's
			// ConfigurationManager kept from an earlier test.
			Tool_Window.Reread_Settings();

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				Assert.Contains(PORT, window.Get(() => window.Control<ComboBox>("comboBox_COMPort").Items.Cast<string>().ToArray()));
				Assert.StartsWith("Firmware Update Tool ( ", window.Get(() => window.View.Text));

				// Choose_Port checks the radio button before it sets the baud rate. So 1000000
				// replaces the 115200 that switching to AT-CMD UART2 puts in the box (see the port
				// type test).
				window.Choose_Port(false, PORT, "1000000");
				window.Select_File(file);
				module.Dispose();
				window.Click("button_StartStop");
				// The mask ROM update can't open the port without the stand-in: it logs the failure
				// in the failure colours (white text), not the success ones (black text).
				window.Wait_For_Job(Message("String14"));
				// The colour of the message's first character shows which colours its log line was
				// written in.
				Assert.Equal(System.Drawing.Color.White, window.Get(() =>
				{
					RichTextBox log = window.Control<RichTextBox>("richTextBox_Log");
					log.Select(log.Text.IndexOf(Message("String14")), 1);
					return log.SelectionColor;
				}));
			}

			// Drops the cached settings again, so the second window reads what START wrote to the
			// config file.
			Tool_Window.Reread_Settings();
			using (new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				// These match the choices made before START, not the COM1, 115200 and DM_UART0
				// written first, so START stored them.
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

				// Checking DM UART0 first makes AT-CMD UART2 a real change, so its handler runs
				// even if the window opened with AT-CMD already checked.
				window.Choose_Port(true, null);
				window.Choose_Port(false, null);
				Assert.All(bank_1_bank_2_operation, name => Assert.False(window.Get(() => window.Control<Control>(name).Enabled)));
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Checked));
				Assert.Equal("Update", window.Text_Of("comboBox_Operation"));
				Assert.Equal("115200", window.Text_Of("comboBox_Baudrate"));

				// Switching back enables the three controls again and sets the baud rate to
				// 1000000.
				window.Choose_Port(true, null);
				Assert.All(bank_1_bank_2_operation, name => Assert.True(window.Get(() => window.Control<Control>(name).Enabled)));
				Assert.Equal("1000000", window.Text_Of("comboBox_Baudrate"));
			}
		}

		[Fact]
		public void Select_file_tells_a_loader_image_from_a_plain_one_and_refuses_a_file_without_Sign()
		{
			// The build number has 0x2000 added, yet the label expected below shows only 1234.
			string loader = Firmware_File.Write("select_loader.bin", 30000, true, 0x2000 + 1234, 2);
			string plain = Firmware_File.Write("select_plain.bin", 30000, false, 77, 3);
			string other = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "select_other.bin");

			// All zero bytes, so the file holds no "Sign" anywhere.
			System.IO.File.WriteAllBytes(other, new byte[30000]);
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, null);
				window.Select_File(loader);
				Assert.Equal("SF_LOADER + FIRMWARE(1234)", window.Text_Of("label_Type"));
				Assert.Equal("select_loader.bin", window.Text_Of("label_SelectedFilename"));
				// The folder and the file name go to separate controls.
				Assert.Equal(System.IO.Path.GetDirectoryName(loader), window.Text_Of("textBox_Path"));
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Enabled));

				window.Select_File(plain);
				Assert.Equal("FIRMWARE(77)", window.Text_Of("label_Type"));
				// For a plain image, BANK2 is chosen and BANK0 and BANK_ALL can't be chosen.
				Assert.True(window.Get(() => window.Control<RadioButton>("radioButton_BANK2").Checked));
				Assert.False(window.Get(() => window.Control<RadioButton>("radioButton_BANK0").Enabled));
				Assert.False(window.Get(() => window.Control<RadioButton>("radioButton_BANK_ALL").Enabled));

				window.Select_File(other);
				Assert.Equal(Message("String42"), Tool_Window.Close_Message_Box());
				// The refused file leaves the earlier selection in place.
				Assert.Equal("select_plain.bin", window.Text_Of("label_SelectedFilename"));

				// A name that does not fit the label at any size gets the smallest size.
				Assert.Equal(1f, window.Get(() =>
				{
					Label label = window.Control<Label>("label_SelectedFilename");
					// At 10 by 2 pixels no font size fits, so Adjust_FontSize ends at its
					// smallest, 1.
					label.Size = new System.Drawing.Size(10, 2);
					Util.Adjust_FontSize(label, label.Text);
					return label.Font.Size;
				}));
			}
		}

		[Fact]
		public void Update_over_DM_UART0_writes_bank_2_with_the_image_after_its_loader()
		{
			string file = Firmware_File.Write("update_bank2.bin", 40000, true, 5, 5);
			// Bank 2 gets only the bytes after the 16 KB loader: 40000 - 16384 = 23616 bytes.
			byte[] firmware = System.IO.File.ReadAllBytes(file).Skip(Firmware_File.LOADER_SIZE).ToArray();

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Do(() => window.Control<RadioButton>("radioButton_BANK2").Checked = true);
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String13"));
				// Index 0 of the last two non-empty lines is the second-to-last, so one more line
				// follows the success message.
				Assert.EndsWith(Message("String13"), Last_Log_Lines(window, 2)[0]);

				// The module restarts after the update. Read_Flash's Ask waits for the inc>
				// prompt, so flash is read only after the inc boot.
				module.Wait_For("boot: inc");
				Assert.Contains("image: address 0x50204000", module.Output);
				Assert.Equal(firmware, module.Read_Flash(0x50204000, firmware.Length));
			}
		}

		[Fact]
		public void Update_of_bank_ALL_writes_the_whole_image_at_bank_0_and_the_firmware_at_bank_2_and_verifies()
		{
			string file = Firmware_File.Write("update_all.bin", 36000, true, 6, 6);
			byte[] image = System.IO.File.ReadAllBytes(file);

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Do(() => window.Control<RadioButton>("radioButton_BANK_ALL").Checked = true);
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String13"));
				module.Wait_For("boot: inc");
				// Bank 0 holds the whole 36000-byte file, loader included.
				Assert.Equal(image, module.Read_Flash(0x50000000, image.Length));
				Assert.Equal(image.Skip(Firmware_File.LOADER_SIZE), module.Read_Flash(0x50204000, image.Length - Firmware_File.LOADER_SIZE));

				window.Do(() => window.Control<ComboBox>("comboBox_Operation").SelectedItem = "Verify");
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String33"));
				// Reading 36000 bytes in 1024-byte blocks from 0x50000000 ends with the block at
				// 35 × 1024 = 0x8C00, so 0x50008C00 is the last block verified.
				Assert.Contains("0x50008C00 verified.", window.Log);
				Assert.DoesNotContain("diffrent", window.Log);
			}
		}

		[Fact]
		public void Update_over_DM_UART0_fails_when_the_module_stops_answering_after_the_reset_or_in_the_second_pass_of_bank_ALL()
		{
			string file = Firmware_File.Write("update_hang.bin", 20000, true, 10, 10);

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Do(() => window.Control<RadioButton>("radioButton_BANK_ALL").Checked = true);
				window.Click("button_StartStop");
				// Stops the module right after debug reset has reached it, so the window waits for
				// an answer that never comes.
				module.Wait_For("command: debug reset");
				module.Hang();
				window.Wait_For_Job(Message("String24"));
				// Kills the frozen process and deletes its path before a new module takes the same
				// path.
				module.Dispose();

				using (Module_Stand_In second = new Module_Stand_In(PORT))
				{
					window.Click("button_StartStop");
					// This time the module stops once it reports the image address 0x50000000.
					second.Wait_For("image: address 0x50000000");
					second.Hang();
					window.Wait_For_Job(Message("String14"));
					// The failed job must not also log the success message.
					Assert.DoesNotContain(Message("String13"), window.Log);
				}
			}
		}

		[Fact]
		public void Verify_after_an_update_passes_every_block_and_leaves_the_power_save_mode_as_it_found_it()
		{
			// A plain 30000-byte image, so the update goes to bank 2 (see the Select File test).
			string file = Firmware_File.Write("verify.bin", 30000, false, 7, 7);

			// Starts the module with a power save mode set, which the verify has to handle.
			using (Module_Stand_In module = new Module_Stand_In(PORT, "--psmode 1"))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String13"));
				module.Wait_For("boot: inc");

				window.Do(() => window.Control<ComboBox>("comboBox_Operation").SelectedItem = "Verify");
				window.Click("button_StartStop");
				// 30000 bytes in 1024-byte blocks make 30 blocks: 29 full and a last one of 304
				// bytes. The last block starts 29 × 0x400 = 0x7400 after the first, which gives
				// 0x50207400.
				Tool_Window.Wait_Until(() => window.Log.Contains("0x50207400 verified.") && window.Text_Of("button_StartStop") == "START", "verify", 60000);
				Assert.Equal(30, window.Log.Split('\n').Count(line => line.Trim().EndsWith("verified.")));
				Assert.Contains("Power Save Mode(auto)", window.Log);
				// After the verify, the module still reports the auto mode that the log showed.
				Assert.Contains("psmode : auto", module.Ask("iwconfig psmode 99"));
			}
		}

		[Fact]
		public void Verify_against_other_bytes_logs_the_differing_address_and_stops()
		{
			// This file is never written to the module, so its flash differs from the first block
			// on.
			string file = Firmware_File.Write("verify_other.bin", 20000, true, 8, 8);

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Select_File(file);
				window.Do(() => window.Control<ComboBox>("comboBox_Operation").SelectedItem = "Verify");
				window.Click("button_StartStop");
				Tool_Window.Wait_Until(() => window.Log.Contains("retry...1") && window.Text_Of("button_StartStop") == "START", "verify", 60000);
				Assert.Contains("0x50000000 is diffrent. Flash[255(0xFF)]", window.Log);
				Assert.DoesNotContain("verified.", window.Log);
				// Verification stops at the first differing block: no mem dump is sent for the
				// next block, 0x400 further on.
				Assert.DoesNotContain("command: mem dump 50000400", module.Output);
			}
		}

		[Fact]
		public void Update_over_AT_CMD_UART2_enters_the_mask_ROM_and_writes_the_image_at_bank_0()
		{
			string file = Firmware_File.Write("update_rom.bin", 24000, true, 9, 9);
			byte[] image = System.IO.File.ReadAllBytes(file);

			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(false, PORT);
				window.Select_File(file);
				window.Click("button_StartStop");
				window.Wait_For_Job(Message("String13"));
				// The job ends with no window titled Power Reset open, and the module has logged
				// its reset into rom.
				Assert.Null(Tool_Window.Open_Form(form => form.Text == "Power Reset"));
				Assert.Contains("power reset: rom", module.Output);
				module.Wait_For("boot: inc");
				// Bank 0 gets the whole file, loader included.
				Assert.Equal(image, module.Read_Flash(0x50000000, image.Length));

				// A module that stops answering once the transfer has begun fails the update.
				module.Dispose();
				using (Module_Stand_In second = new Module_Stand_In(PORT))
				{
					window.Click("button_StartStop");
					// Freezes the module once the XMODEM transfer command has arrived.
					second.Wait_For("command: flash xmodem");
					second.Hang();
					window.Wait_For_Job(Message("String14"));
				}
			}
		}

		[Fact]
		public void MAC_read_shows_the_module_address_and_MAC_write_changes_it_but_refuses_other_than_12_hex_digits()
		{
			// The module starts with this address in lower case; the window shows it in upper
			// case.
			using (Module_Stand_In module = new Module_Stand_In(PORT, "--mac 02:46:8a:ce:13:57"))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Click("button_mac_read");
				Tool_Window.Wait_Until(() => window.Text_Of("textBox_mac") == "02:46:8A:CE:13:57", "the MAC address");

				// Only eleven hex digits, so the write is refused before anything is sent.
				window.Do(() => window.Control<TextBox>("textBox_mac").Text = "aa-bb-cc-dd-ee-f");
				window.Click("button_mac_write");
				Assert.Equal("Mac Address Value Error", Tool_Window.Close_Message_Box());
				Assert.DoesNotContain("mib mac write", module.Output);

				// Twelve digits with dashes are accepted. The command carries them in upper case
				// with colons, and the box then shows them in lower case with colons.
				window.Do(() => window.Control<TextBox>("textBox_mac").Text = "aa-bb-cc-dd-ee-ff");
				window.Click("button_mac_write");
				Tool_Window.Wait_Until(() => window.Text_Of("textBox_mac") == "aa:bb:cc:dd:ee:ff", "the written MAC address");
				Assert.Contains("command: mib mac write AA:BB:CC:DD:EE:FF", module.Output);
				Assert.Contains("MAC addr: aa:bb:cc:dd:ee:ff", module.Ask("mib mac read"));

				// The serial flash loader answers the mib commands with an error, which holds no
				// address.
				module.Dispose();
				using (new Module_Stand_In(PORT, "--mode sf"))
				{
					window.Click("button_mac_read");
					Assert.Equal(Message("String45"), Tool_Window.Close_Message_Box());
					window.Click("button_mac_write");
					Assert.Equal(Message("String46"), Tool_Window.Close_Message_Box());
					// Both failures leave the box's last address as it was.
					Assert.Equal("aa:bb:cc:dd:ee:ff", window.Text_Of("textBox_mac"));
				}
			}
		}

		[Fact]
		public void START_without_a_file_is_refused()
		{
			using (Module_Stand_In module = new Module_Stand_In(PORT))
			using (Tool_Window window = new Tool_Window())
			{
				window.Choose_Port(true, PORT);
				window.Click("button_StartStop");
				Assert.Equal(Message("String3"), Tool_Window.Close_Message_Box());
				Assert.Equal("START", window.Text_Of("button_StartStop"));
				// Refused before the port is used: the module printed nothing beyond its ready
				// line.
				Assert.Equal("ready: " + PORT + " (inc mode)", module.Output);
			}
		}

		/// <summary>
		/// Returns the last count non-empty log lines, trimmed. For lines a, b, c and count 2 it
		/// gives b, c. A count above the number of lines gives them all, since Skip with a negative
		/// number skips nothing.
		/// </summary>
		static string[] Last_Log_Lines(Tool_Window window, int count)
		{
			string[] lines = window.Log.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

			return lines.Skip(lines.Length - count).Select(line => line.Trim()).ToArray();
		}
	}
}
