using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;


namespace WF6000_Firmware_Update_Tool
{
	/// <summary>
	/// The DM UART0 port: sends text commands to the module and reads its replies up to a prompt.
	/// Every Write drops unread input first, so a read sees only the reply to what was just written.
	/// </summary>
	class DMSerialPort
	{
		public delegate void BytesCallback(byte[] bytes, int offset, int length);
		public event BytesCallback OnReceivedBytes;
		public event BytesCallback OnSentBytes;

		/// <summary>
		/// The end of the module's prompts, as in "inc> " and "sf > ".
		/// </summary>
		const string PROMPT_END = "> ";

		SerialPort _serial_port;

		public DMSerialPort(string port_name, int baud_rate)
		{
			_serial_port = new SerialPort(port_name, baud_rate);
		}

		public SerialPort Get_SerialPort()
		{
			return _serial_port;
		}

		/// <summary>
		/// Returns false, without throwing, when the port can't be opened. With discard_input, what
		/// was waiting before the port opened is dropped.
		/// </summary>
		public bool Open(bool discard_input)
		{
			try
			{
				_serial_port.Open();

				if (discard_input)
					_serial_port.DiscardInBuffer();
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// With discard_input, unread input is dropped before the port closes.
		/// </summary>
		public void Close(bool discard_input)
		{
			if (discard_input)
				_serial_port.DiscardInBuffer();

			_serial_port.Close();
		}

		/// <summary>
		/// Drops unread input, then sends the text as ASCII.
		/// </summary>
		public void Write(string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);

			_serial_port.DiscardInBuffer();
			_serial_port.Write(bytes, 0, bytes.Length);

			if (OnSentBytes != null)
				OnSentBytes(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reads until a prompt has arrived or the timeout has passed; returns all the text read,
		/// empty when nothing came.
		/// </summary>
		public string ReadLine(int timeout_ms)
		{
			return Read_waitString(timeout_ms, PROMPT_END);
		}

		/// <summary>
		/// Reads until the text holds wait or the timeout has passed; returns all the text read,
		/// empty when nothing came.
		/// </summary>
		public string Read_waitString(int timeout_ms, string wait)
		{
			StringBuilder text = new StringBuilder();
			byte[] buffer = new byte[4096];
			Stopwatch stopwatch = Stopwatch.StartNew();

			while (!text.ToString().Contains(wait))
			{
				int rest_ms = timeout_ms - (int)stopwatch.ElapsedMilliseconds;
				int count;

				if (rest_ms <= 0)
					break;

				_serial_port.ReadTimeout = rest_ms;

				try
				{
					count = _serial_port.Read(buffer, 0, buffer.Length);
				}
				catch (TimeoutException)
				{
					break;
				}

				if (OnReceivedBytes != null)
					OnReceivedBytes(buffer, 0, count);

				text.Append(Encoding.ASCII.GetString(buffer, 0, count));
			}

			return text.ToString();
		}
	}
}
