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
	/// Describes one grid column: its name, data type, visibility, initial sort, cell alignment and
	/// width.
	/// </summary>
	public static class FVTraining
	{
		#region Fields
		/// <summary>
		/// This relative path resolves against the current working directory, not the executable's
		/// folder.
		/// </summary>
		static private string fvTrainingFile = ".\\..\\Training\\INSITE Fault Viewer Training.pps";
		static private Process trainingProcess = new Process();
		static int SW_SHOWNORMAL = 1;
		static bool trainingOpened = false;
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		static extern bool SetForegroundWindow(IntPtr hWnd);
		[System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
		static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);
		#endregion

		static bool IsOpened()
		{
			return trainingOpened;
		}

		static public void Show()
		{
			try
			{
				// The existence check runs on every call. A missing file shows the localized error
				// and starts nothing.
				FileInfo fvTrainingFileInfo = new FileInfo(fvTrainingFile);
				if (fvTrainingFileInfo.Exists == false)
				{
					MessageBox.Show(LocaleManager.GetString(ResourceKey.FvTrainingNotFound), LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
				ProcessStartInfo trainingStartInfo = new ProcessStartInfo();
				// A viewer that has exited counts as closed, even before its Exited handler has run.
				if (trainingOpened == false || trainingProcess.HasExited)
				{
					trainingStartInfo.FileName = fvTrainingFile;
					// Mono's shell execute runs a document as a program and never reaches the desktop's
					// opener, so there the opener is started with the document.
					if (Environment.OSVersion.Platform == PlatformID.Unix)
					{
						trainingStartInfo.FileName = "xdg-open";
						trainingStartInfo.Arguments = "\"" + fvTrainingFileInfo.FullName + "\"";
					}
					trainingProcess.StartInfo = trainingStartInfo;

					// Exited only fires when EnableRaisingEvents is set. Without it the flag would
					// stay true after the slideshow closes.
					trainingProcess.EnableRaisingEvents = true;
					trainingProcess.Exited += new EventHandler(trainingProcess_Exited);
					// Set from what Start returns: false when a running viewer took the document and
					// no process was started. If Start throws, the flag stays false and the catch
					// logs and rethrows.
					trainingOpened = trainingProcess.Start();
				}
				else
				{
					IntPtr hWnd = trainingProcess.MainWindowHandle;
					// The window is restored only when it was brought to the foreground.
					if (SetForegroundWindow(hWnd) == true)
					{
						ShowWindowAsync(hWnd, SW_SHOWNORMAL);
					}
				}
				fvTrainingFileInfo = null;
			}
			catch (Exception ex) { Utils.Log(LogCategory.FatalError, ex); throw; }
		}

		/// <summary>
		/// Exited is raised on a worker thread. Detaching here keeps a later Show from adding a
		/// second handler.
		/// </summary>
		static private void trainingProcess_Exited(object sender, EventArgs e)
		{
			trainingOpened = false;
			trainingProcess.Exited -= new EventHandler(trainingProcess_Exited);
		}

		static public void Close()
		{
			// CloseMainWindow only asks the window to close and does not kill the process.
			if (IsOpened() == true)
			{
				trainingProcess.CloseMainWindow();
			}
		}
	}
}
