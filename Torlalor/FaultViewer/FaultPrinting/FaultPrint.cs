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
            // The page bounds are in hundredths of an inch, as the print graphics draws on Windows;
            // Mono's print graphics draws in points whatever its PageUnit says, so there the bounds are
            // scaled and the font's points are given as units of that graphics.
            bool mono = Type.GetType("Mono.Runtime") != null;
            float scale = mono ? 0.72F : 1F;
            using (Font pageFont = new Font(font.FontFamily, font.SizeInPoints, font.Style, mono ? GraphicsUnit.Pixel : font.Unit))
            {
                float left = e.MarginBounds.Left * scale, top = e.MarginBounds.Top * scale;
                float bottom = e.MarginBounds.Bottom * scale, lineHeight = pageFont.GetHeight(e.Graphics);
                string line = null;
                while (top + lineHeight <= bottom && (line = reader.ReadLine()) != null)
                {
                    e.Graphics.DrawString(line, pageFont, Brushes.Black, left, top);
                    top += lineHeight;
                }
                e.HasMorePages = line != null && reader.Peek() != -1;
            }
        }

        public void Dispose()
        {
            document.Dispose();
            font.Dispose();
        }
    }
}
