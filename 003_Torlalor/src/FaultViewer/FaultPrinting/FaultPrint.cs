namespace Torlalor.FaultViewer.FaultPrinting
{
    using System;
    using System.Drawing;
    using System.Drawing.Printing;
    using System.IO;
    using System.Windows.Forms;
    using Torlalor.FaultViewer.FaultApplicationController;
    using Torlalor.ServiceEngineering.FaultProcessing;

    /// <summary>
    /// Prints the fault report, page by page, on the printer the user chooses.
    /// </summary>
    public class FaultPrint : IFaultPrint, IDisposable
    {
        private PrintDocument document = new PrintDocument { DocumentName = "FaultViewer" };
        private Font font = new Font(FontFamily.GenericMonospace, 9F);
        private StringReader reader;

        public FaultPrint()
        {
            document.PrintPage += PrintPage;
        }

        public void Print(IFaultModel faultModel)
        {
            using (TextFormatter formatter = new TextFormatter(faultModel))
            using (PrintDialog dialog = new PrintDialog { Document = document, UseEXDialog = true })
            {
                reader = new StringReader(formatter.GetData().ToString());
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    document.Print();
                }
            }
        }

        private void PrintPage(object sender, PrintPageEventArgs e)
        {
            float lineHeight = font.GetHeight(e.Graphics);
            float top = e.MarginBounds.Top;
            string line = null;
            while (top + lineHeight <= e.MarginBounds.Bottom && (line = reader.ReadLine()) != null)
            {
                e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, top);
                top += lineHeight;
            }
            e.HasMorePages = line != null && reader.Peek() != -1;
        }

        public void Dispose()
        {
            document.Dispose();
            font.Dispose();
        }
    }
}
