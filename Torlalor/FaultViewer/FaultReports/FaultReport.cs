/*
 * Formats the given fault model as text through a TextFormatter and writes it to a file the user
 * picks in a save dialog, offered as FaultReport.txt with a text filter.
 */
namespace Torlalor.FaultViewer.FaultReports
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using Torlalor.FaultViewer.FaultApplicationController;
    using Torlalor.ServiceEngineering.FaultProcessing;

    /// <summary>
    /// Saves the fault report as a text file where the user chooses.
    /// </summary>
    public class FaultReport : IFaultReport, IDisposable
    {
        /// <summary>
        /// One dialog is kept for the object's life, so a second Create offers the file name last
        /// chosen; Dispose releases it.
        /// </summary>
        private SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*", DefaultExt = "txt", FileName = "FaultReport.txt" };

        public void Create(IFaultModel faultModel)
        {
            using (TextFormatter formatter = new TextFormatter(faultModel))
            {
                // The report is built before the dialog opens, so it shows the model as it was
                // when Create was called; cancelling the dialog discards it and writes nothing.
                string report = formatter.GetData().ToString();
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // WriteAllText replaces any existing file at that path.
                    File.WriteAllText(saveFileDialog.FileName, report);
                }
            }
        }

        public void Dispose()
        {
            saveFileDialog.Dispose();
        }
    }
}
