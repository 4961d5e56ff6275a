namespace WF6000_Firmware_Update_Tool
{
	/// <summary>
	/// Names the messages' resources (Resources.resx) that GetLocalizaionString reads.
	/// </summary>
	class Resources
	{
	}
}
