using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Torlalor.FaultViewer.FaultApplicationController;
using Torlalor.FaultViewer.LocaleService;
using Xceed.Grid;

namespace FaultViewer.Tests
{
    /// <summary>
    /// The main window, created as FVMainApp creates it after the licence check, with its message
    /// boxes closed as they open.
    /// </summary>
    public class ViewerWindow : IDisposable
    {
        public readonly FaultViewerUI Window;
        public readonly List<string> Messages = new List<string>();
        private readonly Timer closer = new Timer { Interval = 100 };

        public ViewerWindow()
        {
            LocaleManager.GetInstance("en-US");
            // A message box runs its own loop, in which this timer still ticks and closes it.
            closer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Messages.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text).Concat(new[] { Text(box) }).Where(t => t.Length > 0)));
                    box.Close();
                }
            };
            closer.Start();
            Window = new FaultViewerUI { ConfigFileExisted = true };
            Window.Show();
        }

        public T Field<T>(string name)
        {
            return (T)typeof(FaultViewerUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
        }

        public void Call(string handler)
        {
            typeof(FaultViewerUI).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, new object[] { Window, EventArgs.Empty });
        }

        public string Status
        {
            get { return Field<ToolStripStatusLabel>("StatusLabel_Msg").Text; }
        }

        public GridControl Grid(string name)
        {
            return Field<GridControl>(name);
        }

        /// <summary>Runs the message loop until the condition holds.</summary>
        public bool Until(Func<bool> condition, int seconds = 60)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        /// <summary>The text a message box draws itself, which Mono keeps in a private field.</summary>
        private static string Text(Form box)
        {
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? "" : field.GetValue(box) + "";
        }

        public void Dispose()
        {
            closer.Dispose();
            Window.Dispose();
        }
    }
}
