/*
 * Drives the viewer's main window for tests, showing it and then reaching its private fields and
 * event handlers through reflection. A timer, started before the window exists, polls every 100 ms
 * for modal forms other than the window. Each such form either gets its file name set and Save
 * clicked, when SaveAs is set and it has a Save button, or has its texts recorded in Messages and
 * is then closed. Until and Idle pump the message loop so these ticks and the window's own work
 * can run.
 */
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
        /// <summary>Where a save dialog saves, when set.</summary>
        public string SaveAs;
        private readonly Timer closer = new Timer { Interval = 100 };

        public ViewerWindow()
        {
            LocaleManager.GetInstance("en-US");
            // A message box runs its own loop, in which this timer still ticks and closes it.
            closer.Tick += (s, e) =>
            {
                // ToList takes a snapshot, so closing a box doesn't change the collection being
                // enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f != Window).ToList())
                {
                    List<Control> controls = All(box).ToList();
                    Button save = controls.OfType<Button>().FirstOrDefault(b => b.Text == "Save");
                    if (save != null && SaveAs != null)
                    {
                        // First throws if no combo box text ends with ".txt".
                        controls.OfType<ComboBox>().First(c => c.Text.EndsWith(".txt")).Text = SaveAs;
                        save.PerformClick();
                        continue;
                    }
                    // Non-button control texts come first, then the drawn text, with empty ones
                    // dropped: a label "Done" and drawn text "" give "Done".
                    Messages.Add(string.Join(" ", controls.Where(c => !(c is Button)).Select(c => c.Text).Concat(new[] { Text(box) }).Where(t => t.Length > 0)));
                    Button ok = controls.OfType<Button>().FirstOrDefault(b => b.Text == "OK");
                    // Boxes without an OK button are closed directly.
                    if (ok != null) ok.PerformClick(); else box.Close();
                }
            };
            closer.Start();
            Window = new FaultViewerUI { ConfigFileExisted = true };
            Window.Show();
        }

        public T Field<T>(string name)
        {
            // Throws if no private instance field has this name or if its value isn't a T.
            return (T)typeof(FaultViewerUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Window);
        }

        public void Call(string handler, EventArgs args = null)
        {
            // Handlers get the window as sender, and EventArgs.Empty when no args are given.
            typeof(FaultViewerUI).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, new object[] { Window, args ?? EventArgs.Empty });
        }

        public string Label(string name)
        {
            return Field<ToolStripItem>(name).Text;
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
            // Sleeping 20 ms between passes keeps the loop from spinning; the result is checked
            // once more after the timeout.
            while (!condition() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        private static IEnumerable<Control> All(Control control)
        {
            // Depth-first, each control before its children.
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>Waits until the window's current read or reset has ended.</summary>
        public bool Idle()
        {
            // Idle means the refresh button is enabled again and the status text no longer ends
            // with "...".
            return Until(() => Field<ToolStripItem>("toolStripBtnRefresh").Enabled && !Field<ToolStripStatusLabel>("StatusLabel_Msg").Text.EndsWith("..."));
        }

        /// <summary>The text a message box draws itself, which Mono keeps in a private field.</summary>
        private static string Text(Form box)
        {
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? "" : field.GetValue(box) + "";
        }

        public void Dispose()
        {
            // Waits up to 60 seconds for idle before the timer and window are disposed.
            Idle();
            closer.Dispose();
            Window.Dispose();
        }
    }
}
