/*
 * Tests the parts the jobs rest on without the window. XModem_Sender runs against a receiver
 * scripted on a pseudo-terminal's master end. The window lookup runs while processes exit, the
 * CRC-16 is checked against its known value, and DMSerialPort's reads are checked on timeouts and
 * stale input.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

namespace WF6000_Firmware_Update_Tool.Tests
{
	/// <summary>
	/// The rules the jobs rest on: XMODEM as the receiver asks for it, the window search, the CRC, the
	/// DM port's reads.
	/// </summary>
	public class Rule_Tests
	{
		/// <summary>
		/// XMODEM control bytes; CTRLZ pads the last block.
		/// </summary>
		const byte SOH = 1, EOT = 4, ACK = 6, NAK = 21, CAN = 24, CTRLZ = 26;

		/// <summary>
		/// Sends contents with XModem_Sender through a pseudo-terminal whose master end the receiver
		/// drives; returns the sender's result.
		/// </summary>
		static XModem_Sender.enXMODEM_RESUL Send(byte[] contents, System.Action<Pseudo_Terminal> receiver)
		{
			// Start must return before the transfer ends, because the receiver runs only after it
			// on this thread. done signals when the sender has finished.
			using (Pseudo_Terminal terminal = new Pseudo_Terminal())
			using (SerialPort port = new SerialPort(terminal.Slave_Path, 115200))
			{
				XModem_Sender sender = new XModem_Sender();
				EventWaitHandle done = new EventWaitHandle(false, EventResetMode.AutoReset);

				port.Open();
				sender.Start(port, contents, XModem_Sender.enXMODEM_TRANS_SIZE_TYPE.e128, null, null, done);
				receiver(terminal);
				Assert.True(done.WaitOne(30000), "the sender did not end");
				return sender._XMODEM_RESULT;
			}
		}

		[Fact]
		public void XMODEM_sends_one_byte_checksums_when_the_receiver_asks_with_NAK()
		{
			byte[] contents = Enumerable.Range(0, 100).Select(i => (byte)(i * 7)).ToArray();

			Assert.Equal(XModem_Sender.enXMODEM_RESUL.eOK, Send(contents, terminal =>
			{
				// NAK asks for checksum mode. Each 132-byte block holds SOH, the block number, its
				// complement 255 - 1 = 0xFE, 128 data bytes and one sum byte.
				terminal.Write(NAK);
				byte[] block = terminal.Read(132);
				Assert.Equal(new byte[] { SOH, 1, 0xFE }, block.Take(3));
				// The 128 data bytes are 100 bytes of contents, one CTRLZ and 27 zeros: 100 + 1 +
				// 27.
				Assert.Equal(contents.Concat(new byte[] { CTRLZ }).Concat(new byte[27]), block.Skip(3).Take(128));
				// The check byte is the data's sum modulo 256.
				Assert.Equal((byte)block.Skip(3).Take(128).Sum(b => b), block[131]);
				terminal.Write(ACK);
				Assert.Equal(new byte[] { EOT }, terminal.Read(1));
				terminal.Write(ACK);
			}));
		}

		[Fact]
		public void XMODEM_sends_a_CTRLZ_block_before_EOT_when_the_length_is_a_multiple_of_the_block()
		{
			byte[] contents = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

			Assert.Equal(XModem_Sender.enXMODEM_RESUL.eOK, Send(contents, terminal =>
			{
				// 'C' asks for CRC mode: 133-byte blocks that end with the CRC, high byte first.
				terminal.Write((byte)'C');
				for (int number = 1; number <= 3; number++)
				{
					byte[] block = terminal.Read(133);
					Assert.Equal(number, block[1]);
					Assert.Equal(Crc16.crc16_ccitt(block, 3, 128), block[131] << 8 | block[132]);
					// 256 bytes fill blocks 1 and 2 exactly, so a third block starting with CTRLZ
					// comes before EOT.
					if (number == 3)
						Assert.Equal(CTRLZ, block[3]);
					terminal.Write(ACK);
				}
				Assert.Equal(new byte[] { EOT }, terminal.Read(1));
				terminal.Write(ACK);
			}));
		}

		[Fact]
		public void XMODEM_stops_when_the_receiver_cancels_and_when_no_receiver_answers()
		{
			Assert.Equal(XModem_Sender.enXMODEM_RESUL.eCANCEL, Send(new byte[10], terminal =>
			{
				// Two CANs cancel the transfer, and the sender answers with ACK.
				terminal.Write(CAN, CAN);
				Assert.Equal(new byte[] { ACK }, terminal.Read(1));
			}));

			Assert.Equal(XModem_Sender.enXMODEM_RESUL.eNOSYNC, Send(new byte[10], terminal =>
			{
				// With a silent receiver, the sender gives up within 25 s and sends three CANs.
				Assert.Equal(new byte[] { CAN, CAN, CAN }, terminal.Read(3, 25000));
			}));
		}

		[Fact]
		public void Finding_a_window_by_process_name_passes_over_processes_that_exit_meanwhile()
		{
			// The loop starts and ends /bin/true without pause, so processes vanish during the
			// search. Each of the 100 lookups must return no window instead of throwing.
			using (Process exiting = Process.Start("sh", "-c 'while :; do /bin/true; done'"))
			{
				try
				{
					for (int i = 0; i < 100; i++)
						Assert.Equal(System.IntPtr.Zero, Win32API.FindWindowToHandle("AlphaDM"));
				}
				finally
				{
					exiting.Kill();
				}
			}
		}

		[Fact]
		public void Crc16_gives_the_XMODEM_check_value()
		{
			byte[] buffer = Encoding.ASCII.GetBytes("xx123456789");

			// The leading xx checks that offset is honoured; 0x31C3 is the XMODEM check value of
			// 123456789.
			Assert.Equal(0x31C3, Crc16.crc16_ccitt(buffer, 2, 9));
		}

		[Fact]
		public void DM_port_returns_what_came_on_a_timeout_drops_stale_input_and_fails_to_open_a_missing_port()
		{
			Assert.False(new DMSerialPort("/dev/ttyUSB_missing", 115200).Open(true));

			using (Pseudo_Terminal terminal = new Pseudo_Terminal())
			{
				DMSerialPort port = new DMSerialPort(terminal.Slave_Path, 115200);

				Assert.True(port.Open(true));
				// Stale prompts arrive before the command. The sleep gives them time to come in,
				// so Write has input to drop.
				terminal.Write("\ninc> \ninc> ");
				Thread.Sleep(200);
				port.Write("mib mac read\r");
				// 13 bytes: "mib mac read" plus the carriage return.
				Assert.Equal("mib mac read\r", Encoding.ASCII.GetString(terminal.Read(13)));
				terminal.Write("MAC addr: 00:11:22:33:44:55\nOK\n\ninc> ");
				Assert.Equal("MAC addr: 00:11:22:33:44:55\nOK\n\ninc> ", port.ReadLine(2000));

				// A reply without a prompt. Read_waitString returns this partial text on its
				// timeout, and the next ReadLine returns empty because nothing more came.
				terminal.Write("50000000: FF");
				Assert.Equal("50000000: FF", port.Read_waitString(300, "inc> "));
				Assert.Equal("", port.ReadLine(100));
				port.Close(false);
			}
		}
	}
}
