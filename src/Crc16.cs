namespace WF6000_Firmware_Update_Tool
{
	/// <summary>
	/// The XMODEM CRC-16: polynomial 0x1021, initial value 0, high bit first.
	/// </summary>
	class Crc16
	{
		public static ushort crc16_ccitt(byte[] buf, int offset, int len)
		{
			ushort crc = 0;

			for (int i = offset; i < offset + len; i++)
			{
				crc ^= (ushort)(buf[i] << 8);

				for (int bit = 0; bit < 8; bit++)
				{
					if ((crc & 0x8000) != 0)
						crc = (ushort)((crc << 1) ^ 0x1021);
					else
						crc = (ushort)(crc << 1);
				}
			}

			return crc;
		}
	}
}
