using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using System.Drawing;

namespace WF6000_Firmware_Update_Tool
{
	class Util
	{
		// 設定ファイルよりリードする
		public static string Read_Config(string content)
		{
			string dst = "";

			// 設定ファイル取得
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

			// キーで設定の値取得
			dst = ConfigurationManager.AppSettings[content];
			// A missing key yields an empty string, so callers never see null.
			if (dst == null)
			{
				dst = "";
			}

			return dst;
		}

		// 設定ファイル書き込み
		public static void Write_Config(string content, string value)
		{
			Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			if (value != null && value != "")
			{
				// 一度削除を行い、値を追加。
				config.AppSettings.Settings.Remove(content);
				config.AppSettings.Settings.Add(content, value);
				config.Save(ConfigurationSaveMode.Modified, true);
				// Refreshing the section lets later AppSettings reads see the saved value without
				// restarting.
				ConfigurationManager.RefreshSection("appSettings");
			}
		}

		/// <summary>
		/// Tries sizes from 30 points down by one until the text fits strictly inside both the
		/// label's width and height; text that does not fit even at 1 point gets 1 point.
		/// </summary>
		public static void Adjust_FontSize(Label label, string message)
		{
			int i = 30;
			Graphics g = label.CreateGraphics();

			while(true)
			{
				Font font = new Font(label.Font.FontFamily, i, label.Font.Style);
				SizeF sz = g.MeasureString(message, font);
				int nWidthLen = (int)sz.Width;
				int nHeightLen = (int)sz.Height;

				if ((label.Width > nWidthLen && label.Height > nHeightLen) || i == 1)
				{
					label.Font = font; // ラベルのサイズに合わせる
					break;
				}
				font.Dispose();
				i = i - 1;
			}

			g.Dispose();
		}
	}
}
