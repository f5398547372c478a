/*
 * Builds a fixed-size About dialog in code. The window title and a centred label show the
 * localized application name. The label's second line adds the localized version caption, followed
 * by the version string read from the executing assembly's TorlalorVersionAttribute.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Torlalor.FaultViewer.LocaleService;

namespace Torlalor.FaultViewer.FaultApplicationController
{
    /// <summary>
    /// The About dialog: the application's name and version.
    /// </summary>
    internal class FVAbout : Form
    {
        public FVAbout()
        {
            // The assembly must carry this attribute: with none, the cast gives null and building
            // the label's text below throws a NullReferenceException.
            TorlalorVersionAttribute version = (TorlalorVersionAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(TorlalorVersionAttribute));
            Text = LocaleManager.GetString(ResourceKey.FvApplicationName);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            // The 320 by 120 client area fits the 60-pixel-high label at top 10 and the 28-pixel
            // button at top 80, centred at 120 + 80 / 2 = 160.
            ClientSize = new Size(320, 120);
            Label label = new Label
            {
                Text = LocaleManager.GetString(ResourceKey.FvApplicationName) + Environment.NewLine + LocaleManager.GetString(ResourceKey.FvVersion) + version.Version,
                TextAlign = ContentAlignment.MiddleCenter,
                Bounds = new Rectangle(10, 10, 300, 60)
            };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(120, 80, 80, 28) };
            Controls.Add(label);
            Controls.Add(ok);
            // The one button answers both Enter and Escape, and its DialogResult closes the form
            // with OK when the form is shown as a dialog.
            AcceptButton = CancelButton = ok;
        }
    }
}
