using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

using Torlalor.ServiceEngineering.NetworkCommunication;
using console = System.Diagnostics.Debug;
using Torlalor.FaultViewer.LocaleService;

namespace Torlalor.FaultViewer.FaultApplicationController
{
	/// <summary>
	/// Shares one Process across calls. The helpOpened flag decides whether Show launches the help
	/// file or brings its window to the front.
	/// </summary>
	public static class HelpWindow
	{
		#region Fields
		/// <summary>
		/// This relative path resolves against the current working directory, not the executable's
		/// folder.
		/// </summary>
		static private string fvHelpFile = ".\\..\\Help\\FaultViewer.chm";
        static private Process helpProcess = new Process();
		static int SW_SHOWNORMAL = 1;
		static bool helpOpened = false;
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		static extern bool SetForegroundWindow(IntPtr hWnd);
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		#endregion

		static bool IsOpened()
		{
			return helpOpened;
		}

		static public void Show()
		{
			try
			{
                // Checked on every call. A missing file shows the localized error and launches
                // nothing.
                FileInfo fvHelpFileInfo = new FileInfo(fvHelpFile);
                if (fvHelpFileInfo.Exists == false)
                {
                    MessageBox.Show(LocaleManager.GetString(ResourceKey.FvHelpNotFound), LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                ProcessStartInfo helpStartInfo = new ProcessStartInfo();
				// A viewer that has exited counts as closed, even before its Exited handler has run.
				if (helpOpened == false || helpProcess.HasExited)
				{
					helpStartInfo.FileName = fvHelpFile;
					// Mono's shell execute runs a document as a program and never reaches the desktop's
					// opener, so there the opener is started with the document.
					if (Environment.OSVersion.Platform == PlatformID.Unix)
					{
						helpStartInfo.FileName = "xdg-open";
						helpStartInfo.Arguments = "\"" + fvHelpFileInfo.FullName + "\"";
					}
					helpProcess.StartInfo = helpStartInfo;

					// Required for Exited to fire, which is the only place helpOpened goes back to
					// false.
					helpProcess.EnableRaisingEvents = true;
					helpProcess.Exited += new EventHandler(helpProcess_Exited);
					// Set from what Start returns: false when a running viewer took the document and
					// no process was started. A failed start is logged, rethrown, and leaves the
					// flag false.
					helpOpened = helpProcess.Start();
				}
				else
				{
					IntPtr hWnd = helpProcess.MainWindowHandle;
					// The window is restored only when it was brought to the foreground.
					if (SetForegroundWindow(hWnd) == true)
					{
						ShowWindowAsync(hWnd, SW_SHOWNORMAL);
					}
				}
				fvHelpFileInfo = null;
			}
			catch (Exception ex) { Utils.Log(LogCategory.FatalError, ex); throw; }
		}

		/// <summary>
		/// Exited is raised on a worker thread. Detaching stops handlers stacking up across
		/// reopenings.
		/// </summary>
		static private void helpProcess_Exited(object sender, EventArgs e)
		{
			helpOpened = false;
			helpProcess.Exited -= new EventHandler(helpProcess_Exited);
		}

		static public void Close()
		{
			// Only asks the window to close and has no effect once helpOpened is false.
			if (IsOpened() == true)
			{
				helpProcess.CloseMainWindow();
			}
		}
	}
}
