using System;
using System.Windows.Forms;

namespace WF6000_Firmware_Update_Tool
{
	class Program
	{
		/// <summary>
		/// The program's entry point: runs the update tool's window.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new WF6000_FirmwareUpdateToolView());
		}
	}
}
