using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;


namespace WF6000_Firmware_Update_Tool
{
	/// <summary>
	/// The AT-CMD UART2 port: sends AT commands and matches the module's reply lines.
	/// </summary>
	class ATCommandSerialPort
	{
		public enum enATCommandType
		{
			eDEFAULT
		}

		/// <summary>
		/// How a reply ended: the expected line, an "ERROR" line, or the timeout.
		/// </summary>
		public class Response
		{
			public enum enMatching_Result
			{
				eOK,
				eERROR,
				eTIMEOUT
			}

			public enMatching_Result matching_result = enMatching_Result.eTIMEOUT;
		}

		SerialPort _serial_port;

		public ATCommandSerialPort(string port_name, int baud_rate)
		{
			_serial_port = new SerialPort(port_name, baud_rate);
		}

		public SerialPort Get_SerialPort()
		{
			return _serial_port;
		}

		public void Open()
		{
			_serial_port.Open();
		}

		public void Close()
		{
			_serial_port.Close();
		}

		public void Write(string text)
		{
			_serial_port.Write(text);
		}

		/// <summary>
		/// Reads reply lines until one is expected_line ("OK" when null), one is "ERROR", or the
		/// timeout has passed; the text read is handed back in response.
		/// </summary>
		public Response Check_ATCommandResponse(int timeout_ms, enATCommandType command_type, string expected_line, out string response)
		{
			Response result = new Response();
			StringBuilder text = new StringBuilder();
			Stopwatch stopwatch = Stopwatch.StartNew();

			if (expected_line == null)
				expected_line = "OK";

			while (stopwatch.ElapsedMilliseconds < timeout_ms)
			{
				string line;

				_serial_port.ReadTimeout = Math.Max(1, timeout_ms - (int)stopwatch.ElapsedMilliseconds);

				try
				{
					line = _serial_port.ReadLine();
				}
				catch (TimeoutException)
				{
					break;
				}

				text.Append(line + "\n");
				line = line.Trim();

				if (line == expected_line)
				{
					result.matching_result = Response.enMatching_Result.eOK;
					break;
				}
				else if (line == "ERROR")
				{
					result.matching_result = Response.enMatching_Result.eERROR;
					break;
				}
			}

			response = text.ToString();
			return result;
		}
	}
}
