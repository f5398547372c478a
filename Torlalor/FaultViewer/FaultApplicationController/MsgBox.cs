using System;
using System.Windows.Forms;
using Torlalor.FaultViewer.LocaleService;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.FaultViewer.FaultApplicationController
{
    /// <summary>
    /// Shows an error message to the user and logs the exception behind it.
    /// </summary>
    internal static class MsgBox
    {
        public static void Show(string message, Exception ex)
        {
            if (ex != null)
            {
                Utils.TryLog(LogCategory.Error, ex);
            }
            MessageBox.Show(message, LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
