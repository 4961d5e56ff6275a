using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;


namespace WF6000_Firmware_Update_Tool
{
	/// <summary>
	/// Thin user32 wrappers. Several take window handles as int, so IntPtr handles must be
	/// converted before calling them.
	/// </summary>
	class Win32API
	{
		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/cc230294(PROT.10).aspx
		/// </summary>
		[DllImport("User32.dll")]
		public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

		/// <summary>
		/// SetForegroundWindowメソッド
		/// </summary>
		/// <param name="hWnd">アクティブにするウィンドウのハンドル</param>
		/// <returns>成功Ok</returns>
		[DllImport("User32.dll")]
		public extern static int SetForegroundWindow(int hWnd);

		/// <summary>
		/// 子ウィンドウを列挙する
		/// コールバック関数の戻り値がfalseならすぐに列挙を終了する。
		/// http://msdn.microsoft.com/ja-jp/library/cc338037.aspx
		/// </summary>
		/// <param name="hWndParent">親ウィンドウのハンドル</param>
		/// <param name="lpEnumFunc">コールバック関数</param>
		/// <param name="lParam">コールバック関数に渡す２番目のパラメータ</param>
		/// <returns>関数が成功するとノンゼロが返る。失敗すると0が返る。</returns>
		[DllImport("User32.dll")]
		public static extern bool EnumChildWindows(int hWndParent, Delegate lpEnumFunc, int lParam);

		/// <summary>
		/// ウィンドウのタイトルを取得
		/// http://msdn.microsoft.com/en-us/library/cc230298(PROT.10).aspx
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int GetWindowText(int hWnd, System.Text.StringBuilder s, int nMaxCount);

		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/cc230299(PROT.10).aspx
		/// </summary>
		[DllImport("User32.dll")]
		public static extern int GetWindowTextLength(int hwnd);


		/// <summary>
		/// http://msdn.microsoft.com/en-us/library/cc229936(PROT.10).aspx
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetDesktopWindow();

		/// <summary>
		/// ユーザ定義メッセージ
		/// </summary>
		public const uint WM_USER = 1024;

		/// <summary>
		/// SendMessage reference http://msdn.microsoft.com/ja-jp/library/cc429058.aspx
		/// </summary>
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

		/// <summary>
		/// Overload for messages whose lParam carries a pointer or handle instead of a number.
		/// </summary>
		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);

		/// <summary>
		/// 指定したプロセス名のメインウィンドウのハンドルを取得
		/// </summary>
		public static IntPtr FindWindowToHandle(string filename_name)
		{
			// ProcessName has no ".exe" extension, so the argument must be the bare name.
			Process[] ps = Process.GetProcesses();
			IntPtr handle = IntPtr.Zero;

			foreach (Process p in ps)
			{
				// A process that has exited since the list was taken has no name left to read; it
				// is passed over.
				try
				{
					// Exact, case-sensitive compare; the first match in enumeration order wins.
					if (p.ProcessName == filename_name)
					{
						// Zero when the matched process has no main window, and also when nothing
						// matches.
						handle = p.MainWindowHandle;

						break;
					}
				}
				catch (InvalidOperationException)
				{
				}
			}

			return handle;
		}
	}
}
