/*
 * Drives the fault viewer's main window against the vehicle that TestVehicle.Install sets up. Each
 * test opens a ViewerWindow and waits for the first fault read to finish. It then invokes handlers
 * by name and checks the grids, status labels, shown messages, saved report, opened documents and
 * application settings. Tests that change process-wide state, such as the current directory, PATH
 * or the configuration file, restore it in finally blocks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Torlalor.FaultViewer.FaultApplicationController;
using Torlalor.ServiceEngineering.FaultViewer;
using Xunit;

namespace FaultViewer.Tests
{
    public class ViewerTests
    {
        /// <summary>
        /// Status text that marks a finished read; tests wait on it rather than on a fixed delay.
        /// </summary>
        private const string Completed = "Fault reading completed";

        private static ViewerWindow Started()
        {
            ViewerWindow viewer = new ViewerWindow();
            // The failure message joins the last status with every shown message, so a read that
            // stalls or errors shows why.
            Assert.True(viewer.Until(() => viewer.Status == Completed), viewer.Status + string.Join("/", viewer.Messages));
            return viewer;
        }

        private static string[] Rows(ViewerWindow viewer, string grid)
        {
            // Each row becomes Address:FaultCode:ActiveInactive. In the expected rows a flag of 2
            // with code 0 marks a device's heading row, 1 an active fault and 0 an inactive one,
            // as in 0:0:2, 0:100:1 and 0:190:0.
            return viewer.Grid(grid).DataRows.Select(r => r.Cells["Address"].Value + ":" + r.Cells["FaultCode"].Value + ":" + r.Cells["ActiveInactive"].Value).ToArray();
        }

        /// <summary>A second vendor whose name starts with the first one's.</summary>
        private static void InstallSecondVendor(string windir)
        {
            File.WriteAllText(Path.Combine(windir, "RP121032.ini"), "[RP1210Support]\nAPIImplementations=RP1210SIM,RP1210SIM2\n");
            // The copy keeps the same devices and protocols and changes only the vendor name and
            // the adapter description that fills the connection list.
            File.WriteAllText(Path.Combine(windir, "RP1210SIM2.ini"), File.ReadAllText(Path.Combine(windir, "RP1210SIM.ini"))
                .Replace("Name=Simulated RP1210 Adapter", "Name=Simulated RP1210 Adapter Plus").Replace("Simulated adapter,", "Plus adapter,"));
        }

        private static void SetStartSettings(string vendor, string deviceId)
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument config = XDocument.Load(file);
            // Single throws if either key is missing or repeated, so the config file must already
            // hold both appSettings entries.
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "VendorName").SetAttributeValue("value", vendor);
            config.Descendants("add").Single(a => (string)a.Attribute("key") == "DeviceID").SetAttributeValue("value", deviceId);
            config.Save(file);
            // Mono's RefreshSection does not drop the cached configuration: a new start reads it anew.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system, null);
        }

        [Fact]
        public void TheWindowReadsBothNetworksIntoItsGridsAndShowsTheAdapterInTheStatusBar()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                // The expected rows list each device's heading row, then its active faults, then
                // its inactive ones: 0:0:2, 0:100:1, 0:110:1, 0:190:0 for address 0.
                Assert.Equal(new[] { "0:0:2", "0:100:1", "0:110:1", "0:190:0", "3:0:2", "3:177:0" }, Rows(viewer, "J1939Grid"));
                Assert.Equal(new[] { "128:0:2", "128:21:1", "128:110:1", "128:100:0", "130:0:2", "130:300:0" }, Rows(viewer, "J1708Grid"));
                Func<string, int, string> text = (grid, row) => viewer.Grid(grid).DataRows[row].Cells["Text"].Value + "";
                // A heading row's text begins with the address and the device's identification. A
                // fault row puts the code with its name on one line and the failure mode with its
                // description on the next.
                Assert.StartsWith("0: Engine #1, TORLA, ENGINE, E1234\n", text("J1939Grid", 0));
                Assert.Equal("110:Engine Coolant Temperature\n16:Data valid but above normal operating range - moderately severe level", text("J1939Grid", 2));
                Assert.StartsWith("128: Engine #1, TORLA, ENGINE, E1234\n", text("J1708Grid", 0));
                Assert.Equal("21:Engine Position Sensor\n3:Voltage above normal or shorted high", text("J1708Grid", 1));
                // The Replace inserts USB only when the label lacks it, so both label forms
                // compare equal. 3.2 is the firmware version that VendorTests reads from device 1.
                Assert.Equal("Simulated adapter, USB , 3.2 , 2.1", viewer.Label("StatusLabel_AdapterInfo").Replace("Simulated adapter , ", "Simulated adapter, USB , "));
                Assert.StartsWith("Last read: ", viewer.Label("StatusLabelFaultReadingTime"));
                Assert.DoesNotContain("N/A", viewer.Label("StatusLabelFaultReadingTime"));
                Assert.Empty(viewer.Messages);
            }
        }

        [Fact]
        public void RefreshReadsTheVehicleAgain()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                TestVehicle.Set("J1939 3", "Active", "521:4:1");
                viewer.Call("toolStripBtnRefresh_Click");

                // Waiting first for the status to leave Completed stops the check from passing on
                // the earlier read's status before the refresh starts.
                Assert.True(viewer.Until(() => viewer.Status != Completed) && viewer.Until(() => viewer.Status == Completed));
                Assert.Contains("3:521:1", Rows(viewer, "J1939Grid"));
            }
        }

        [Fact]
        public void ResetAllClearsTheInactiveFaultsPromptsForTheKeySwitchAndReadsAgain()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                viewer.Call("toolStripBtnResetAll_Click");

                // The reset prompts about the key switch through a shown message, and the test
                // waits for that message before looking at the grids.
                Assert.True(viewer.Until(() => viewer.Messages.Any(m => m.Contains("key switch")), 90), string.Join("/", viewer.Messages));
                // After the reset the two inactive J1708 rows, 128:100:0 and 130:300:0, are gone,
                // leaving four of the six rows.
                Assert.True(viewer.Until(() => viewer.Status == Completed && Rows(viewer, "J1708Grid").Length == 4, 60), string.Join(" ", Rows(viewer, "J1708Grid")));
                Assert.DoesNotContain(Rows(viewer, "J1939Grid").Concat(Rows(viewer, "J1708Grid")), r => r.EndsWith(":0"));
                // The key switch prompt must be the only message, so the reset raised no error.
                Assert.Single(viewer.Messages);
            }
        }

        [Fact]
        public void ADeviceResetRefusedForSpeedIsReportedForItsNetwork()
        {
            TestVehicle.Install();
            // A nonzero engine speed on MID 128, set before the window starts, makes that device
            // refuse the reset.
            TestVehicle.Set("J1708 128", "EngineSpeed", "800");
            using (ViewerWindow viewer = Started())
            {
                viewer.Call("J1708View_ResetClick", new ResetEventArgs(128));

                Assert.True(viewer.Until(() => viewer.Messages.Count > 0, 90));
                Assert.True(viewer.Idle());
                Assert.Equal(new[] { "These J1708 devices refused the reset because the engine or vehicle is moving:\nEngine #1 (128)" }, viewer.Messages.Select(m => m.Trim()));
                // The refused device keeps its inactive fault 100.
                Assert.Contains("128:100:0", Rows(viewer, "J1708Grid"));
            }
        }

        [Fact]
        public void AResetWithNothingToResetGivesTheWindowBack()
        {
            TestVehicle.Install();
            foreach (string device in new[] { "J1939 0", "J1939 3", "J1708 128", "J1708 130" })
            {
                // Clearing every device's inactive faults leaves the resets with nothing to do.
                TestVehicle.Set(device, "Inactive", "");
            }
            using (ViewerWindow viewer = Started())
            {
                viewer.Call("toolStripBtnResetAll_Click");
                // Idle must hold right after each reset call, which shows the window is usable
                // again without a read having to finish.
                Assert.True(viewer.Idle());
                viewer.Call("J1939View_ResetClick", new ResetEventArgs(3));
                Assert.True(viewer.Idle());

                viewer.Call("toolStripBtnRefresh_Click");
                // A refresh afterwards must still complete, and no message may have been shown
                // along the way.
                Assert.True(viewer.Until(() => viewer.Status != Completed) && viewer.Until(() => viewer.Status == Completed));
                Assert.Empty(viewer.Messages);
            }
        }

        [Fact]
        public void SaveWritesTheReportWithBothNetworksSections()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                // A new GUID name in the temp folder stops a run from reading an older report.
                viewer.SaveAs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                viewer.Call("toolStripBtnSave_Click");

                // TrimEnd drops the padding of column-aligned lines, so the expected strings need
                // no trailing spaces.
                string[] report = File.ReadAllLines(viewer.SaveAs).Select(line => line.TrimEnd()).ToArray();
                Assert.Equal("Application Version    Version 1.4.1.11", report[1]);
                string[] headings = { "J1939 Network Devices", "        Address          0", "        Device Name      Engine #1", "Lamps", "        Amber Warning Lamp", "Active Faults",
                    "    110    16     3        Engine Coolant Temperature - Data valid but above", "                           normal operating range - moderately severe level",
                    "Inactive Faults", "        Address          3", "J1708 Network Devices", "        MID              128",
                    "    N/A    21     3      1        Engine Position Sensor - Voltage above" };
                // Where keeps the report lines that equal a heading, in report order. Distinct
                // drops repeats such as a second Lamps or Active Faults block. The assert
                // therefore checks that the first occurrences appear in this order.
                Assert.Equal(headings, report.Where(headings.Contains).Distinct());
            }
        }

        [Fact]
        public void PrintPrintsOrWithoutAPrinterEndsInTheErrorMessage()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                viewer.Call("toolStripBtnPrint_Click");

                // The error message is expected exactly when no printer is installed; with a
                // printer it must not appear.
                Assert.Equal(System.Drawing.Printing.PrinterSettings.InstalledPrinters.Count == 0, viewer.Messages.Contains("An unknown error occurred."));
            }
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = Started())
            {
                viewer.Call("toolStripBtnAbout_Click");

                Assert.Equal(new[] { "FaultViewer\nVersion 1.4.1.11" }, viewer.Messages.Select(m => m.Replace(Environment.NewLine, "\n")));
            }
        }

        [Fact]
        public void HelpAndTrainingOpenTheirDocumentsThroughTheOpenerOrSayTheyWereNotFound()
        {
            string folder = TestVehicle.Install();
            // The current directory and PATH are process-wide, so both are saved here and restored
            // in finally.
            string directory = Environment.CurrentDirectory, path = Environment.GetEnvironmentVariable("PATH");
            // An opener that logs the document it is given and stays open, as a viewer would.
            string opener = Path.Combine(folder, "xdg-open"), log = opener + ".log";
            // The script appends its first argument to xdg-open.log beside itself and then sleeps
            // for five seconds.
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"$0.log\"\nexec sleep 5 </dev/null >/dev/null 2>&1\n");
            System.Diagnostics.Process.Start("chmod", "+x " + opener).WaitForExit();
            Directory.CreateDirectory(Path.Combine(folder, "bin"));
            try
            {
                // The window runs from folder/bin, while the documents are placed in folder/Help
                // and folder/Training.
                Environment.CurrentDirectory = Path.Combine(folder, "bin");
                // Putting the folder first on PATH makes the script the xdg-open that is found;
                // the colon is the Unix separator.
                Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
                using (ViewerWindow viewer = Started())
                {
                    // These first clicks come before the documents exist, and each must give its
                    // not found message.
                    viewer.Call("toolStripBtnHelp_Click");
                    viewer.Call("toolStripBtnTraining_Click");
                    string help = Path.Combine(folder, "Help", "FaultViewer.chm"), training = Path.Combine(folder, "Training", "INSITE Fault Viewer Training.pps");
                    Directory.CreateDirectory(Path.GetDirectoryName(help));
                    Directory.CreateDirectory(Path.GetDirectoryName(training));
                    File.WriteAllText(help, "");
                    File.WriteAllText(training, "");
                    // The second click of each finds its document already open.
                    for (int click = 0; click < 2; click++)
                    {
                        viewer.Call("toolStripBtnHelp_Click");
                        viewer.Call("toolStripBtnTraining_Click");
                    }

                    // Two log lines, one per document, show that the repeated clicks started no
                    // further opener.
                    Assert.True(viewer.Until(() => File.Exists(log) && File.ReadAllLines(log).Length == 2));
                    // Both openers run at once, so either may log first.
                    Assert.Equal(new[] { help, training }, File.ReadAllLines(log).OrderBy(line => line, StringComparer.Ordinal));
                    // Only the two clicks made before the documents existed add messages.
                    Assert.Equal(new[] { "The help document was not found.", "The training document was not found." }, viewer.Messages);
                }
            }
            finally
            {
                Environment.CurrentDirectory = directory;
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void AVendorChangeRefillsTheAdapterList()
        {
            InstallSecondVendor(TestVehicle.Install());
            using (ViewerWindow viewer = Started())
            {
                // Index 1 is the second vendor from InstallSecondVendor, whose two devices fill
                // the connection list as USB and COM1.
                viewer.Field<ToolStripComboBox>("ComboVendorList").SelectedIndex = 1;

                Assert.Equal(new[] { "Plus adapter, USB", "Plus adapter, COM1" }, viewer.Field<ToolStripComboBox>("ComboConnectSetting").Items.Cast<string>());
            }
        }

        [Fact]
        public void TheAdapterOfTheLastReadIsSavedAndRestoredAtTheNextStart()
        {
            InstallSecondVendor(TestVehicle.Install());
            using (ViewerWindow viewer = Started())
            {
                // After the first read, the settings hold the vendor and device ID 1 of the
                // adapter that was used.
                Configuration saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                Assert.Equal(new[] { "Simulated RP1210 Adapter", "1" }, new[] { saved.AppSettings.Settings["VendorName"].Value, saved.AppSettings.Settings["DeviceID"].Value });
            }
            // Device ID 2 is stored, so the next start must select the COM1 entry rather than USB.
            SetStartSettings("Simulated RP1210 Adapter", "2");
            try
            {
                using (ViewerWindow viewer = new ViewerWindow())
                {
                    Assert.Equal("Simulated RP1210 Adapter", viewer.Field<ToolStripComboBox>("ComboVendorList").SelectedItem);
                    Assert.Equal("Simulated adapter, COM1", viewer.Field<ToolStripComboBox>("ComboConnectSetting").SelectedItem);
                }
            }
            finally
            {
                // Empty values restore the defaults that createConfigFile writes, so later tests
                // start without a saved adapter.
                SetStartSettings("", "");
            }
        }

        [Fact]
        public void TheFirstRunWritesTheDefaultConfigFile()
        {
            string file = typeof(FaultViewerUI).Assembly.Location + ".config";
            // Deleting the file beside the assembly reproduces a first run before the private
            // static createConfigFile is invoked through reflection.
            File.Delete(file);

            typeof(FaultViewerUI).Assembly.GetType("Torlalor.FaultViewer.FaultApplicationController.FVMainApp")
                .GetMethod("createConfigFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // The keys must come in this order, with en-US as the culture and an empty vendor and
            // device.
            Assert.Equal(new[] { "FVCulture=en-US", "VendorName=", "DeviceID=" },
                XDocument.Load(file).Descendants("add").Select(a => a.Attribute("key").Value + "=" + a.Attribute("value").Value));
        }
    }
}
