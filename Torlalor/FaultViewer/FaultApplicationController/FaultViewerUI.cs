using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Torlalor.FaultViewer.FaultPrinting;
using Torlalor.FaultViewer.FaultReports;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.FaultViewer;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xceed.Grid;
using Torlalor.FaultViewer.LocaleService;

using NetworkCommunicationUtils = Torlalor.ServiceEngineering.NetworkCommunication.Utils;

namespace Torlalor.FaultViewer.FaultApplicationController
{
    /// <summary>
    /// The main viewer.
    /// </summary>
    public partial class FaultViewerUI : Form
    {
        #region Members and Constants
        /// <summary>
        /// Max number of error messages allowed to display per each destinated protocol 
        /// while reading or resetting faults.
        /// </summary>
        private const int maxNumberOfErrorMessages = 2;

        /// <summary>
        /// Fault model object (actual).
        /// </summary>
        private IFaultModel faultModel;

        /// <summary>
        /// Fault model object (faked).
        /// If set, will replace initialized actual fault model above, mainly used for unit testing.
        /// </summary>
        private IFaultModel faultModelStub;

        /// <summary>
        /// Communication layer handler (faked).
        /// If set, will replace initialized vendors instance, mainly used for unit testing.
        /// </summary>
        private IVendors vendorsStub;

        /// <summary>
        /// Communication layer handler.
        /// </summary>
        private IVendors vendors;

        /// <summary>
        /// Flag indicating if the vendor settings have been initialized.
        /// </summary>
        private bool useSettingInitialized = false;

        /// <summary>
        /// Cursor of FaultView main window.
        /// </summary>
        private Cursor defaultCursor;

        /// <summary>
        /// J1939 Fault View Grid Helper instance.
        /// </summary>
        private FaultViewHelper J1939View;

        /// <summary>
        /// J1708 Fault View Grid Helper instance.
        /// </summary>
        private FaultViewHelper J1708View;

        /// <summary>
        /// This flag will help to let the data engineer know that if the driver 
        /// is reset successfully on any of the devices, so he can clear all
        /// the viewers.
        /// </summary>
        private bool resetSucceededForAtLeastOneDevice;

        /// <summary>
        /// Dictionary to hold communication protocols which are still retrieving fault or resetting process.
        /// </summary>
        private Dictionary<NetworkProtocol, bool> activityStatus;

        /// <summary>
        /// Devices whose inactive fault reset failed with an unknown error, listed per protocol. 
        /// </summary>
        private Dictionary<NetworkProtocol, string> resetUnknownFailureDeviceList = new Dictionary<NetworkProtocol, string>();

        /// <summary>
        /// Devices whose inactive fault reset failed because engine speed was detected, listed per protocol. 
        /// </summary>
        private Dictionary<NetworkProtocol, string> resetEngineSpeedDetectedDeviceList = new Dictionary<NetworkProtocol, string>();

        /// <summary>
        /// Devices whose inactive fault reset failed because of no response, listed per protocol. 
        /// </summary>
        private Dictionary<NetworkProtocol, string> resetNoResponseDeviceList = new Dictionary<NetworkProtocol, string>();

        /// <summary>
        /// Lock guarding the activity status and the reset error lists.
        /// </summary>
        private object activityLock = new object();

        /// <summary>
        /// Count of every error message (used for controlling how fault viewer window 
        /// pops up messageboxes to prompt users while it cannot connect to network or
        /// the driver is not found. 
        /// </summary>
        private int errorMessagesCounter = 0;

        /// <summary>
        /// Screen resolution before start, used to accommodate viewer grids to new resolution
        /// while moving across different monitors during runtime.
        /// </summary>
        private Screen screenResolution;

        /// <summary>
        /// Indicate the global config file existed to determine initial connection settings
        /// when lauching the app.
        /// </summary>
        private bool configFileExisted;

        /// <summary>
        /// Progress currently shown in the status bar.
        /// </summary>
        private ProgressUpdate currentProgress;

        #endregion

        #region Constructors and destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public FaultViewerUI()
        {
            InitializeComponent();
            // Captured once and used wherever the wait cursor is cleared after reads, resets and
            // the adapter lookup.
            defaultCursor = Cursor.Current;
            // The same dictionary drives reading and resetting with opposite meanings. While
            // reading, a protocol is added when it finishes, and reading is done once every
            // protocol is in. While resetting, a protocol is added when its reset starts and
            // removed when it ends, and the reset is done once the dictionary is empty. Both
            // operations leave it empty when they end normally.
            this.activityStatus = new Dictionary<NetworkProtocol, bool>();
        }

        /// <summary>
        /// Constructor allows user to pass in stub instance to initialize the main viewer.
        /// </summary>
        /// <param name="faultModelStub"></param>
        protected FaultViewerUI(IFaultModel faultModelStub, IVendors vendorsStub) : this()
        {
            // The stubs are only stored here. FaultViewerUI_Load and StartFaultReading use them in
            // place of the real vendors and model when they are not null.
            this.faultModelStub = faultModelStub;
            this.vendorsStub = vendorsStub;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Flag for indicating the global config file existed to determine initial connection settings
        /// when lauching the app.
        /// </summary>
        public bool ConfigFileExisted
        {
            // Must be set before the form loads. FaultViewerUI_Load reads it to choose between
            // default and saved connection settings.
            get
            {
                return configFileExisted;
            }
            set
            {
                configFileExisted = value;
            }
        }
        #endregion

        #region UI Updates

        /// <summary>
        /// Update the enable state of tool bar controls.
        /// </summary>
        /// <param name="enable">Enable tool bar controls if true.</param>
        /// <param name="checkInactive">Checks for inactive faults and then update the enable state of tool bar controls otherwise.</param>
        private void SetToolbarControlState(bool enable, bool checkInactive)
        {
            toolStripBtnSave.Enabled = enable;
            toolStripBtnPrint.Enabled = enable;
            ComboVendorList.Enabled = enable;
            ComboConnectSetting.Enabled = enable;
            toolStripBtnRefresh.Enabled = enable;

            // With checkInactive set, Reset All ignores enable and turns on only if either grid
            // still has inactive faults; every other control follows enable. Both view helpers
            // must exist, and FaultViewerUI_Load creates them before the first read.
            if (!checkInactive)
            {
                toolStripBtnResetAll.Enabled = enable;
            }
            else
            {
                if (J1939View.InactiveFaultsAvailable || J1708View.InactiveFaultsAvailable)
                {
                    toolStripBtnResetAll.Enabled = true;
                }
                else
                {
                    toolStripBtnResetAll.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Toggle the visibility of status progress bar.
        /// </summary>
        /// <param name="unhide">Show if true, hide otherwise.</param>
        private void ShowProgressBar(Boolean unhide)
        {
            if (this.InvokeRequired)
            {
                // UpdateControlsStateDelegate is reused because it has the same single-flag
                // signature. BeginInvoke only queues the call, so the bar may not have changed yet
                // when this returns.
                this.BeginInvoke(new UpdateControlsStateDelegate(ShowProgressBar), new object[] { unhide });
            }
            else
            {
                if (unhide)
                    statusProgressBar.ProgressBar.Show();
                else
                    statusProgressBar.ProgressBar.Hide();
            }
        }

        /// <summary>
        /// Prepare the combo box containing the list of vendors.
        /// </summary>
        /// <returns>list of vendors.</returns>
        private String[] GetVendorList()
        {
            // Names stay in vendors.Vendors order. The vendor combo is filled from this array, so
            // its SelectedIndex also indexes vendors.Vendors in ShowAdapterInfo and
            // GetCurrentAdapterSelection.
            String[] vendorList = new String[vendors.Vendors.Length];

            for (int i = 0; i < vendors.Vendors.Length; i++)
            {
                vendorList[i] = vendors.Vendors[i].Name;
            }

            return vendorList;
        }

        /// <summary>
        /// Prepare the combo box containing the list of devices for specific vendor.
        /// </summary>
        /// <param name="vendorName">vendor file selected from vendor combo box.</param>
        /// <returns>list of vendor devices.</returns>
        private String[] GetVendorDevices(String vendorName)
        {
            for (int i = 0; i < vendors.Vendors.Length; i++)
            {
                // Vendor names are matched case-insensitively under the current thread culture,
                // and the first match wins. The array returned keeps the order of Devices, so an
                // index into it is also an index into Devices.
                if (vendors.Vendors[i].Name.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).CompareTo(vendorName.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                {
                    String[] vendorAdapterList = new String[vendors.Vendors[i].Devices.Length];
                    for (int device = 0; device < vendors.Vendors[i].Devices.Length; device++)
                    {
                        vendorAdapterList[device] = LocaleManager.GetString(ResourceKey.FvDeviceIdNotFound);
                    }

                    IVendorDevice[] tempArray = new VendorDevice[vendors.Vendors[i].Devices.Length];
                    tempArray = vendors.Vendors[i].Devices;

                    for (int device = 0; device < tempArray.Length; device++)
                    {
                        vendorAdapterList[device] = tempArray[device].DeviceDescription;
                    }

                    return vendorAdapterList;
                }
            }

            // An unknown vendor gives an empty array, not null. PopulateAdapterList turns that
            // into ValidateDriverInfoException.
            return new String[0];
        }

        /// <summary>
        /// Return network protocols based on the vendor selected.
        /// </summary>
        /// <param name="vendorName">Vendor selected.</param>
        private NetworkProtocol[] GetVendorSpecificProtocols(String vendorName)
        {
            for (int i = 0; i < vendors.Vendors.Length; i++)
            {
                if (vendorName.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).CompareTo(vendors.Vendors[i].Name.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                {
                    return vendors.Vendors[i].Protocols;
                }
            }
            // Returns null, not an empty array, when no vendor name matches.
            return null;
        }

        /// <summary>
        /// Find the device ID corresponding to the selected device in combo box.
        /// </summary>
        /// <param name="vendorName">vendor name.</param>
        /// <param name="vendorDeviceName">selected device name.</param>
        /// <returns>device ID for selected device.</returns>
        private int GetDeviceID(string vendorName, string vendorDeviceName)
        {
            // -1 means no match. The vendor loop does not stop at a matching vendor, so if two
            // vendor names compare equal, a matching device in the later one wins. The break only
            // ends the device search.
            int DeviceID = -1;
            
            for (int vendor = 0; vendor < vendors.Vendors.Length; vendor++)
            {
                if (vendorName.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).CompareTo(vendors.Vendors[vendor].Name.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                {
                    for (int device = 0; device < vendors.Vendors[vendor].Devices.Length; device++)
                    {
                        if (vendors.Vendors[vendor].Devices[device].DeviceDescription.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).CompareTo(vendorDeviceName.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                        {
                            DeviceID = (int)vendors.Vendors[vendor].Devices[device].DeviceID;
                            break;
                        }
                    }
                }
            }
            return DeviceID;
        }

        /// <summary>
        /// [SPR #94389] Provide device ID for default selected adapter.
        /// </summary>
        /// <param name="vendorName">vendor name.</param>
        /// <returns>default device ID for specified vendor.</returns>
        private int GetDefaultDeviceId(string vendorName)
        {
            // Returns -1 when no vendor matches. A matching vendor with no devices throws
            // IndexOutOfRangeException at Devices[0] instead of returning -1.
            int defaultDeviceId = -1;

            for (int vendor = 0; vendor < vendors.Vendors.Length; vendor++)
            {
                if (vendorName.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).CompareTo(vendors.Vendors[vendor].Name.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                {
                    // first item as default selected adapter (BUSINESS RULE)
                    defaultDeviceId = (int)vendors.Vendors[vendor].Devices[0].DeviceID;
                    break;
                }
            }

            return defaultDeviceId;
        }

        /// <summary>
        /// Show the complete hardware information in status bar .
        /// </summary>
        private void ShowAdapterInfo()
        {
            string HWInfo = "";
            string SWInfo = "";
            string hardwareVersion = "";

            Cursor.Current = Cursors.WaitCursor;
            
            // This line is outside the try blocks. With no adapter selected, SelectedItem is null
            // and the exception reaches the catch in StartFaultReading.
            HWInfo = this.ComboConnectSetting.SelectedItem.ToString();
            // Only the text before the first comma is shown, so "Link A, USB" becomes "Link A".
            int index = HWInfo.IndexOf(',');

            // If there's no comma in the HW info, keep all of it.
            if (index != -1)
            {
                HWInfo = HWInfo.Substring(0, index);
            }

            // Each version lookup has its own try, so a failure in one still lets the other show.
            // A failed part becomes " , " followed by the not-available text, and the exception is
            // logged.
            try
            {
                // retrieve hardware version from vendor driver
                IHardwareVersion adapterHardwareVersion = this.vendors.Vendors[ComboVendorList.SelectedIndex].Devices[ComboConnectSetting.SelectedIndex].GetHardwareVersion();
                hardwareVersion = hardwareVersion + " , " + adapterHardwareVersion.FirmwareMajor.ToString();
                hardwareVersion = hardwareVersion + "." + adapterHardwareVersion.FirmwareMinor.ToString();
            }
            catch (Exception exception)
            {
                hardwareVersion = "";

                hardwareVersion = hardwareVersion + " , ";
                hardwareVersion += LocaleManager.GetString(ResourceKey.FvNA);

                NetworkCommunicationUtils.Log(LogCategory.Error, exception);
            }

            try
            {
                SWInfo = SWInfo + " , " + vendors.Vendors[ComboVendorList.SelectedIndex].Version.DllMajorVersion.ToString();
                SWInfo = SWInfo + "." + vendors.Vendors[ComboVendorList.SelectedIndex].Version.DllMinorVersion.ToString();
            }
            catch (Exception exception)
            {
                SWInfo = "";

                SWInfo = SWInfo + " , ";
                SWInfo += LocaleManager.GetString(ResourceKey.FvNA);

                NetworkCommunicationUtils.Log(LogCategory.Error, exception);
            }

            // With firmware 2.5 and driver 3.1, the label reads "Link A , 2.5 , 3.1".
            HWInfo = HWInfo + hardwareVersion;
            HWInfo = HWInfo + SWInfo;
            StatusLabel_AdapterInfo.Text = HWInfo;
            Cursor.Current = defaultCursor;
        }

        /// <summary>
        /// Update the status bar message based on data engineering activity.
        /// </summary>
        /// <param name="progressUpdate">data engineering activity.</param>
        private void SetStatusBarMsg(ProgressUpdate progressUpdate)
        {
            // Calls from other threads are re-posted to the UI thread, so currentProgress is only
            // ever read and written there.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StatusBarUpdateDelegate(SetStatusBarMsg), new object[] { progressUpdate });
            }
            else
            {
                switch (progressUpdate)
                {
                    case ProgressUpdate.J1939_Fault_Reading_Started:
                        // Only the update just before this one is checked. If any other update
                        // came between the two start updates, such as an in-progress update, the
                        // single-protocol text is shown.
                        if (currentProgress == ProgressUpdate.J1708_Fault_Reading_Started)
                        {
                            // will be in the "Reading J1939 and J1708 faults" case when J1708 reading finishes
                            StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingBoth);
                        }
                        else
                        {
                            StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingJ1939);
                        }
                        
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.J1708_Fault_Reading_Started:
                        if (currentProgress == ProgressUpdate.J1939_Fault_Reading_Started)
                        {
                            // will be in the "Reading J1939 and J1708 faults" case when J1939 reading finishes
                            StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingBoth);
                        }
                        else
                        {
                            StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingJ1708);
                        }
                        
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.Fault_Reading_InProgress:
                        StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingProgress); 
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.Fault_Reading_Completed:
                        StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FmReadingCompleted);
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.Ready:
                        StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.fvStatusReady);
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.Resetting_Inactive_Faults:
                        StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FvResetting);
                        currentProgress = progressUpdate;
                        break;

                    case ProgressUpdate.Resetting_Inactive_Faults_Completed:
                        StatusLabel_Msg.Text = LocaleManager.GetString(ResourceKey.FvResetCompleted);
                        currentProgress = progressUpdate;
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion

        #region Reading Faults

        /// <summary>
        /// Initiate the fault reading process.
        /// </summary>
        private void StartFaultReading()
        {
            // From a worker thread the read is only queued, and this returns at once.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new StartFaultReadingDelegate(StartFaultReading));
            }
            else
            {
                try
                {
                    // Each read starts with a fresh allowance of maxNumberOfErrorMessages popups.
                    errorMessagesCounter = 0;

                    // Until FaultViewerUI_Load sets the flag, calls do nothing, so no read starts
                    // before the combo boxes are filled.
                    if (useSettingInitialized)
                    {
                        // hide exist vendor error message on every restart reading
                        j1939ErrorText.Visible = false;
                        j1708ErrorText.Visible = false;

                        // show hidden grid on every restart reading
                        J1708Grid.Visible = true;
                        J1939Grid.Visible = true;

                        // checkInactive is false, so Reset All is disabled along with the rest of
                        // the toolbar while reading.
                        UpdateUIControlsState(false, true, Cursors.WaitCursor, false);

                        // Show Adapter information.
                        ShowAdapterInfo();

                        if (faultModelStub != null)
                        {
                            faultModel = faultModelStub;
                        }
                        else
                        {
                            // A new model is built for every read, from the adapter selected at
                            // that moment, so a change in the combo boxes takes effect on the next
                            // read. Handlers are attached to this model before ReadFaults is
                            // called. Save and Print use whichever model was built last.
                            faultModel = new FaultModel(GetCurrentAdapterSelection());
                        }
                        // Register for events from fault model
                        RegisterFaultReadingEvents();

                        // Read the inactive faults for both J1939 and J1708
                        faultModel.ReadFaults(NetworkProtocol.All);
                    }
                }
                catch (Exception ex)
                {
                    NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                    ShowProgressBar(false);
                    // Before the first model is built there is nothing to detach.
                    if (faultModel != null)
                    {
                        UnregisterFaultReadingEvents();
                    }
                    UpdateUIControlsState(true, false, defaultCursor, true);

                    // No protocol is known when starting fails, so the generic text without a
                    // protocol name is used.
                    string message = LocaleManager.GetString(ResourceKey.ErrReadUnknownNoProtocol);

                    ShowMessage(message, ex);
                }
            }
        }

        /// <summary>
        /// Handle error event from fault model raised while reading faults.
        /// </summary>
        /// <param name="sender">fault model.</param>
        /// <param name="e">event argument containing network protocol and command identifier.</param>
        private void faultModel_FaultReadingErrorEvent(Object sender, ErrorEventArgs e)
        {
            // explicitly reset application working cursor for mouse warp handling and others possible
            Application.UseWaitCursor = false;

            // An error ends this protocol's part of the read. The protocol is marked in
            // activityStatus exactly as a normal completion would mark it, so one protocol failing
            // while the other finishes still closes the read. The lock serialises this with the
            // completion handler, which writes the same dictionary.
            lock (activityLock)
            {
                // mark the protocol as finished
                this.activityStatus[e.Protocol] = true;

                NetworkCommunicationUtils.Log(LogCategory.Error, e.Error);

                String message = String.Empty;

                // NOTE: All network exceptions must be place before generic NetworkException (parent class).
                if (e.Error is FatalNetworkException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrReadFatalError), e.Protocol.ToString());
                }
                else if (e.Error is InvalidAdapterException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrReadNoDatalinkAdapter);
                    // Only adapter and driver errors raise the counter, because the same error
                    // comes back whichever protocol reports it. With the limit of 2, the first
                    // such error sets the counter to 1 and pops up. A second one sets it to 2 and
                    // is only written on its grid. All other errors always pop up.
                    errorMessagesCounter++;
                }
                else if (e.Error is InvalidNetworkException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrReadNoProtocolConnected), e.Protocol.ToString(), e.Protocol.ToString());
                }
                else if (e.Error is InvalidDriverException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrReadDriverNotFound);
                    errorMessagesCounter++;
                }
                else if (e.Error is DetectionAbortedException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrDetectionAborted), e.Protocol);
                }
                else if (e.Error is DetectionTimedOutException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrDetectionTimeout), e.Protocol);
                }
                else if (e.Error is ConnectionNotAllowedException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrReadClientAreaFull), e.Protocol.ToString(), e.Protocol.ToString());
                }
                else if (e.Error is NetworkException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadUnknown), e.Protocol.ToString());
                }
                else if (e.Error != null)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrReadUnknown), e.Protocol.ToString());
                }

                // For a protocol the model reports as unsupported, the grid shows the fixed
                // not-supported text and no message box appears. The counter goes back to 0, so an
                // adapter or driver error from the other protocol can still pop up.
                if (faultModel.IsProtocolSupported(e.Protocol) == false)
                {
                    DisplayErrorMessageOnGrid(e.Protocol, LocaleManager.GetString(ResourceKey.FvProtocolNotSupported));
                    errorMessagesCounter = 0;
                }
                else
                {
                    // popup messagebox when error count is below the threshold
                    if (errorMessagesCounter < maxNumberOfErrorMessages)
                    {
                        ShowMessage(message, e.Error);
                    }

                    DisplayErrorMessageOnGrid(e.Protocol, message);
                }

                // if both J1939 and J1708 are marked, reading is completed
                if (this.activityStatus.Count == Enum.GetValues(typeof(NetworkProtocol)).Length - 1)
                {
                    // The target is the number of NetworkProtocol values less one, leaving out
                    // None, which the calls here use for both networks together. Keys are
                    // distinct, so a protocol reporting twice counts once. This path shows Ready,
                    // while faultModel_FaultReadingCompleteEvent shows the completed text.
                    this.UnregisterFaultReadingEvents();
                    this.J1939View.UpdateResetButton();
                    this.J1708View.UpdateResetButton();

                    this.SetStatusBarMsg(ProgressUpdate.Ready);
                    // Emptied so the next read or reset starts with no protocols recorded.
                    this.activityStatus.Clear();

                    // Reset All comes back only if a grid has inactive faults, after the view
                    // helpers have updated their own reset buttons above.
                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }
        }

        /// <summary>
        /// Handle error event from fault model raised while resetting inactive faults.
        /// </summary>
        /// <param name="sender">fault model.</param>
        /// <param name="e">event argument containing protocol, command identifier and error.</param>
        private void faultModel_ResetErrorEvent(Object sender, ErrorEventArgs e)
        {
            lock (this.activityLock)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, e.Error);
                // Unlike reading, a reset error removes the protocol, because reset completion
                // waits for activityStatus to empty. Reset errors only pop up and are never
                // written over the grid.
                this.activityStatus.Remove(e.Protocol);
                String message = string.Empty;

                // NOTE: All network exceptions must be place before generic NetworkException (parent class).
                if (e.Error is FatalNetworkException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrResetFatalError), e.Protocol.ToString());
                }
                else if (e.Error is InvalidAdapterException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrResetNoDatalinkAdapter);
                    errorMessagesCounter++;
                }
                else if (e.Error is InvalidNetworkException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrResetNoProtocolConnected), e.Protocol.ToString(), e.Protocol.ToString());
                }
                else if (e.Error is InvalidDriverException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrResetDriverNotFound);
                    errorMessagesCounter++;
                }
                else if (e.Error is ConnectionNotAllowedException)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrResetClientAreaFull), e.Protocol.ToString(), e.Protocol.ToString());
                }
                else if (e.Error is NetworkException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrResetUnknown), e.Protocol.ToString());
                }
                else if (e.Error != null)
                {
                    message = String.Format(LocaleManager.GetString(ResourceKey.ErrResetUnknown), e.Protocol.ToString());
                }

                // popup messagebox when error count is below the threshold
                if (errorMessagesCounter < maxNumberOfErrorMessages)
                {
                    ShowMessage(message, e.Error);
                }

                // if keys contains nothing then reset is completed and regardless mouse is back
                if (this.activityStatus.Count == 0)
                {
                    // A reset that ends through an error skips the failure report, the key switch
                    // prompt and the re-read that faultModel_FaultResetCompleteEvent does. The
                    // grids keep the faults read before the reset.
                    this.UnregisterFaultResetEvents();
                    this.SetStatusBarMsg(ProgressUpdate.Ready);

                    // explicitly reset application working cursor for mouse warp handling and others possible
                    Application.UseWaitCursor = false;

                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }
        }

        /// <summary>
        /// Button to refresh data.
        /// </summary>
        private void toolStripBtnRefresh_Click(object sender, EventArgs e)
        {
            // explicitly startup application working cursor for mouse warp handling and others possible
            Application.UseWaitCursor = true;

            // [F] #189163 - This helps application to report data readily after while different protocol fault frames arrive sequetially. 
            StartFaultReading();
        }

        /// <summary>
        /// Button to save fault data.
        /// </summary>
        private void toolStripBtnSave_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor localCursor = Cursor.Current;

                Cursor.Current = Cursors.WaitCursor;
                FaultReport faultReport = new FaultReport();
                faultReport.Create(faultModel);
                if (faultReport != null)
                {
                    faultReport.Dispose();
                }

                Cursor.Current = localCursor;
            }
            catch (System.IO.IOException ex)
            {
                //[F]SPR #154462 saving to shared folder
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                // Disk-full is recognised only by this exact text in the exception message. Any
                // other IOException text gets the generic error.
                if (ex.Message.Contains("There is not enough space on the disk"))
                {
                    MessageBox.Show(LocaleManager.GetString(ResourceKey.FrDiskFull),
                        LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(LocaleManager.GetString(ResourceKey.FrErrorUnknown),
                        LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }    
            }
            catch (Exception ex)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FrErrorUnknown),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Button to print fault data.
        /// </summary>
        private void toolStripBtnPrint_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor localCursor = Cursor.Current;

                Cursor.Current = Cursors.WaitCursor;
                FaultPrint faultPrint = new FaultPrint();
                faultPrint.Print(faultModel);
                if (faultPrint != null)
                {
                    faultPrint.Dispose();
                }

                Cursor.Current = localCursor;
            }
            catch (Exception ex)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FrErrorUnknown),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Help button clicked, show the help window.
        /// </summary>
        private void toolStripBtnHelp_Click(object sender, EventArgs e)
        {
            try
            {
                HelpWindow.Show();
            }
            catch (Exception ex)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FvFailedToShowHelp),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// About button clicked, show the about dialog.
        /// </summary>
        private void toolStripBtnAbout_Click(object sender, EventArgs e)
        {

            Cursor localCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;

            FVAbout frmAboutFV2 = new FVAbout();
            frmAboutFV2.ShowDialog();
            if (frmAboutFV2 != null)
            {
                frmAboutFV2.Dispose();
            }
            frmAboutFV2 = null;

            Cursor.Current = localCursor;
        }

        /// <summary>
        /// Reset inactive faults for all device
        /// </summary>
        private void toolStripBtnResetAll_Click(object sender, EventArgs e)
        {
            try
            {
                Application.UseWaitCursor = true;
                // Each reset starts with a fresh popup allowance, and reset errors are counted the
                // same way as reading errors.
                this.errorMessagesCounter = 0;
                UpdateUIControlsState(false, true, Cursors.WaitCursor, false);

                // Protocols are marked before the model is asked to reset, so a completion raised
                // any time after the call begins finds its key to remove. Only grids that hold
                // inactive faults are marked.
                lock (this.activityLock)
                {
                    if (J1939View.InactiveFaultsAvailable)
                    {
                        this.activityStatus[NetworkProtocol.J1939] = true;
                    }
                    if (J1708View.InactiveFaultsAvailable)
                    {
                        this.activityStatus[NetworkProtocol.J1708] = true;
                    }
                }

                this.RegisterFaultResetEvents();
                // NetworkProtocol.All asks for both networks in one call. A false result detaches
                // the reset handlers, drops the marks and gives the window back straight away.
                bool hasInactiveFaults = faultModel.ResetInactiveFaults(NetworkProtocol.All);

                if (hasInactiveFaults == true)
                {
                    SetStatusBarMsg(ProgressUpdate.Resetting_Inactive_Faults);                    
                }
                else
                {
                    this.UnregisterFaultResetEvents();
                    lock (this.activityLock)
                    {
                        this.activityStatus.Clear();
                    }
                    Application.UseWaitCursor = false;
                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }
            catch (Exception ex)
            {
                this.UnregisterFaultResetEvents();
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);

                MessageBox.Show(LocaleManager.GetString(ResourceKey.ErrResetUnknownNoProtocol),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reset the inactive faults on J1939 devices
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="eventArgs">reset event arguments.</param>
        private void J1939View_ResetClick(object sender, ResetEventArgs eventArgs)
        {
            try
            {
                Application.UseWaitCursor = true;
                this.errorMessagesCounter = 0;
                UpdateUIControlsState(false, false, Cursors.WaitCursor, false);
                this.RegisterFaultResetEvents();

                // The protocol is marked before the model is asked, so a completion raised any time
                // after the call begins finds its key. If the model reports no inactive faults for
                // this address, the handlers are detached, the mark dropped and the window given
                // back at once.
                lock (this.activityLock)
                {
                    this.activityStatus[NetworkProtocol.J1939] = true;
                }
                bool hasInactiveFaults = faultModel.ResetInactiveFaults(NetworkProtocol.J1939, eventArgs.Address);

                if (hasInactiveFaults == true)
                {
                    SetStatusBarMsg(ProgressUpdate.Resetting_Inactive_Faults);
                }
                else
                {
                    this.UnregisterFaultResetEvents();
                    lock (this.activityLock)
                    {
                        this.activityStatus.Remove(NetworkProtocol.J1939);
                    }
                    Application.UseWaitCursor = false;
                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }
            catch (Exception ex)
            {
                this.UnregisterFaultResetEvents();
                lock (this.activityLock)
                {
                    this.activityStatus.Remove(NetworkProtocol.J1939);
                }
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(String.Format(LocaleManager.GetString(ResourceKey.ErrResetUnknown), NetworkProtocol.J1939),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reset the inactive faults on J1708 devices
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="eventArgs">reset event arguments.</param>
        private void J1708View_ResetClick(object sender, ResetEventArgs eventArgs)
        {
            try
            {
                Application.UseWaitCursor = true;
                this.errorMessagesCounter = 0;
                UpdateUIControlsState(false, false, Cursors.WaitCursor, false);
                this.RegisterFaultResetEvents();

                lock (this.activityLock)
                {
                    this.activityStatus[NetworkProtocol.J1708] = true;
                }
                bool hasInactiveFaults = faultModel.ResetInactiveFaults(NetworkProtocol.J1708, eventArgs.Address);
                
                if (hasInactiveFaults == true)
                {
                    SetStatusBarMsg(ProgressUpdate.Resetting_Inactive_Faults);
                }
                else
                {
                    this.UnregisterFaultResetEvents();
                    lock (this.activityLock)
                    {
                        this.activityStatus.Remove(NetworkProtocol.J1708);
                    }
                    Application.UseWaitCursor = false;
                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }
            catch (Exception ex)
            {
                this.UnregisterFaultResetEvents();
                lock (this.activityLock)
                {
                    this.activityStatus.Remove(NetworkProtocol.J1708);
                }
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(String.Format(LocaleManager.GetString(ResourceKey.ErrResetUnknown), NetworkProtocol.J1708),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Initiate the fault reading session.
        /// </summary>
        /// <param name="sender">Fault model.</param>
        /// <param name="ea">event argument example: start fault reading for J1939.</param>
        private void faultModel_FaultReadingStartedEvent(object sender, FaultReadEventArgs ea)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<FaultReadEventArgs>(faultModel_FaultReadingStartedEvent), new object[] { sender, ea });
            }
            else
            {
                // Each starting protocol empties its own grid, so rows from the previous read do
                // not mix with the new ones.
                switch (ea.Protocol)
                {
                    case NetworkProtocol.J1939:
                        SetStatusBarMsg(ProgressUpdate.J1939_Fault_Reading_Started);
                        J1939View.Clear();
                        break;
                    case NetworkProtocol.J1708:
                        SetStatusBarMsg(ProgressUpdate.J1708_Fault_Reading_Started);
                        J1708View.Clear();
                        break;
                    // Both start updates run here on the UI thread, one after the other. The J1708
                    // update therefore finds J1939 as the current progress, and the status bar
                    // shows the combined reading text.
                    case NetworkProtocol.All:
                        // 1708 and 1939 are being read
                        SetStatusBarMsg(ProgressUpdate.J1939_Fault_Reading_Started);
                        SetStatusBarMsg(ProgressUpdate.J1708_Fault_Reading_Started);
                        J1939View.Clear();
                        J1708View.Clear();
                        break;
                }
            }
        }

        /// <summary>
        /// Update received faults.
        /// </summary>
        /// <param name="sender">Fault model.</param>
        /// <param name="ea">event argument containing current from for fault view helper.</param>
        private void faultModel_FaultUpdateEvent(object sender, FaultUpdateEventArgs ea)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<FaultUpdateEventArgs>(faultModel_FaultUpdateEvent), new object[] { sender, ea });
            }
            else
            {
                SetStatusBarMsg(ProgressUpdate.Fault_Reading_InProgress);

                // Updates for any network other than J1939 or J1708 are dropped, though the status
                // bar still shows reading in progress.
                switch (ea.Device.Network)
                {
                    case NetworkProtocol.J1939:
                        J1939View.model_FaultUpdateEventHandler(sender, ea);
                        break;
                    case NetworkProtocol.J1708:
                        J1708View.model_FaultUpdateEventHandler(sender, ea);
                        break;
                }
            }
        }

        /// <summary>
        /// Handle fault reset update events from fault model.
        /// </summary>
        /// <param name="sender">Fault model.</param>
        /// <param name="e">event argument containing fault update information.</param>
        private void faultModel_FaultResetUpdateEvent(Object sender, FaultResetUpdateEventArgs e)
        {
            // [F]If the reset inactive faults failed, then check if it's because of device no response (KTS510192).
            // If so, Cache the retries remind later
            if (e.IsSucceeded == false)
            {
                // Any protocol other than J1939, None included, is filed under J1708. J1708
                // entries take their text from GetMIDDescription, not GetAddressName.
                if (e.Protocol == NetworkProtocol.J1939)
                {
                    // J1939 address name like "29 (Cual Safety Hub #29)"
                    if (e.ErrorCode == ResetErrorCode.NoResponse)
                    {
                        this.UpdateErrorListForNoResponse(NetworkProtocol.J1939, e.DeviceAddress);
                    }
                    else if (e.ErrorCode == ResetErrorCode.SpeedDetected)
                    {
                        this.UpdateErrorListForSpeedDetected(NetworkProtocol.J1939, e.DeviceAddress);
                    }
                    else
                    {
                        this.UpdateErrorListForUnkError(NetworkProtocol.J1939, e.DeviceAddress);
                    }
                }
                else
                {
                    // J1708 MID name like "132 (Body Controller 1)"
                    if (e.ErrorCode == ResetErrorCode.NoResponse)
                    {
                        this.UpdateErrorListForNoResponse(NetworkProtocol.J1708, e.DeviceAddress);
                    }
                    else if (e.ErrorCode == ResetErrorCode.SpeedDetected)
                    {
                        this.UpdateErrorListForSpeedDetected(NetworkProtocol.J1708, e.DeviceAddress);
                    }
                    else
                    {
                        this.UpdateErrorListForUnkError(NetworkProtocol.J1708, e.DeviceAddress);
                    }
                }
            }
            else
            {
                // We will check if need to remind users having finished resetting faults
                this.resetSucceededForAtLeastOneDevice = true;
            }
        }

        /// <summary>
        /// Update error lists so later can pop up a message to user after finish the resetting for device no reponse
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <param name="deviceAddress">Device Address like "4",4</param>
        private void UpdateErrorListForNoResponse(NetworkProtocol protocol, UInt32 deviceAddress)
        {
            lock (this.activityLock)
            {
                // Store information of ECU's no response
                if (this.resetNoResponseDeviceList.ContainsKey(protocol))
                {
                    // Entries for one protocol are joined with a newline. The first entry starts
                    // from an empty string, so the text has no leading newline; two failed devices
                    // give "first\nsecond".
                    this.resetNoResponseDeviceList[protocol] += '\n';
                }
                else
                {
                    this.resetNoResponseDeviceList[protocol] = string.Empty;
                }
                string fmReportNoResponse = LocaleManager.GetString(ResourceKey.FvResetFailureDevices);
                // The format gets the looked-up name first and the numeric address second.
                this.resetNoResponseDeviceList[protocol] += string.Format(fmReportNoResponse, protocol == NetworkProtocol.J1939 ? LocaleManager.GetAddressName(deviceAddress) : LocaleManager.GetMIDDescription(deviceAddress), deviceAddress);
            }
        }

        /// <summary>
        /// Update error lists so later can pop up a message to user after finish the resetting for device unknown error
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <param name="deviceAddress">Device Address like "4",4</param>
        private void UpdateErrorListForUnkError(NetworkProtocol protocol, UInt32 deviceAddress)
        {
            lock (this.activityLock)
            {
                // Store information of ECU's unknown error
                if (this.resetUnknownFailureDeviceList.ContainsKey(protocol))
                {
                    this.resetUnknownFailureDeviceList[protocol] += '\n';
                }
                else
                {
                    this.resetUnknownFailureDeviceList[protocol] = string.Empty;
                }
                string fmReportUnknownError = LocaleManager.GetString(ResourceKey.FvResetFailureDevices);
                this.resetUnknownFailureDeviceList[protocol] += string.Format(fmReportUnknownError, protocol == NetworkProtocol.J1939 ? LocaleManager.GetAddressName(deviceAddress) : LocaleManager.GetMIDDescription(deviceAddress), deviceAddress);
            }
        }

        /// <summary>
        /// Update error lists so later can pop up a message to user after finish the resetting for device with engine speed detected
        /// </summary>
        /// <param name="protocol">Protocol</param>
        /// <param name="deviceAddress">Device Address like "4",4</param>
        private void UpdateErrorListForSpeedDetected(NetworkProtocol protocol, UInt32 deviceAddress)
        {
            lock (this.activityLock)
            {
                // Store information of ECU's engine speed detected error
                if (this.resetEngineSpeedDetectedDeviceList.ContainsKey(protocol))
                {
                    this.resetEngineSpeedDetectedDeviceList[protocol] += '\n';
                }
                else
                {
                    this.resetEngineSpeedDetectedDeviceList[protocol] = string.Empty;
                }
                string fmReportSpeedDetectedError = LocaleManager.GetString(ResourceKey.FvResetFailureDevices);
                this.resetEngineSpeedDetectedDeviceList[protocol] += string.Format(fmReportSpeedDetectedError, protocol == NetworkProtocol.J1939 ? LocaleManager.GetAddressName(deviceAddress) : LocaleManager.GetMIDDescription(deviceAddress), deviceAddress);
            }
        }

        /// <summary>
        /// Handle fault reset complete events from fault model.
        /// </summary>
        /// <param name="sender">Fault model.</param>
        /// <param name="e">event argument containing fault reset event information.</param>
        private void faultModel_FaultResetCompleteEvent(Object sender, FaultResetCompleteEventArgs e)
        {
            // Only the completion that empties activityStatus runs the wrap-up below. A completion
            // for one protocol while the other is still resetting just removes its key. The device
            // lists are read here under the same lock that guarded their writes.
            lock (this.activityLock)
            {
                // remove the corresponding NetworkProtocol from activityStatus, indicating that 
                // reset activity for that protocol is completed.
                this.activityStatus.Remove(e.Protocol);

                // If all activities are complete, i.e. activityStatus is empty, then reset is complete
                // and the UI control states are restored
                if (this.activityStatus.Count == 0)
                {
                    // Show status bar msg as "Faults succesfully reset"
                    SetStatusBarMsg(ProgressUpdate.Resetting_Inactive_Faults_Completed);
                    // Reset handlers are detached before the re-read at the end attaches the
                    // reading handlers. Both pairs listen on ErrorEvent, so while both are
                    // attached a single error would reach both handlers.
                    this.UnregisterFaultResetEvents();

                    // [F]If the reset inactive faults failed, then we need to remind users
                    if (this.resetUnknownFailureDeviceList.Count > 0 ||
                        this.resetNoResponseDeviceList.Count > 0 ||
                        this.resetEngineSpeedDetectedDeviceList.Count > 0)
                    {
                        // Failures are reported only after every protocol has finished, with one
                        // message box per protocol in each list: no response first, then unknown
                        // error, then engine speed detected. The update handler files devices only
                        // under J1939 or J1708, so there are at most six boxes.
                        foreach (NetworkProtocol protocol in this.resetNoResponseDeviceList.Keys)
                        {
                            string fmReportNoResponse = LocaleManager.GetString(ResourceKey.FmResetReportNoResponse);
                            string fmReport = string.Format(fmReportNoResponse, protocol);
                            fmReport += '\n' + this.resetNoResponseDeviceList[protocol];
                            MessageBox.Show(fmReport, LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        foreach (NetworkProtocol protocol in this.resetUnknownFailureDeviceList.Keys)
                        {
                            string fmReportUnknownError = LocaleManager.GetString(ResourceKey.FmResetReportUnkError);
                            string fmReport = string.Format(fmReportUnknownError, protocol);
                            fmReport += '\n' + this.resetUnknownFailureDeviceList[protocol];
                            MessageBox.Show(fmReport, LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        foreach (NetworkProtocol protocol in this.resetEngineSpeedDetectedDeviceList.Keys)
                        {
                            string fmReportSpeedDetectedError = LocaleManager.GetString(ResourceKey.FmResetReportSpeedDetectedError);
                            string fmReport = string.Format(fmReportSpeedDetectedError, protocol);
                            fmReport += '\n' + this.resetEngineSpeedDetectedDeviceList[protocol];
                            MessageBox.Show(fmReport, LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        // Clear the dictionaries
                        this.resetUnknownFailureDeviceList.Clear();
                        this.resetNoResponseDeviceList.Clear();
                        this.resetEngineSpeedDetectedDeviceList.Clear();
                    }

                    // popup message notify users to turn off/on the keyswitch to let inactive faults effect
                    if (this.resetSucceededForAtLeastOneDevice == true)
                    {
                        // The key switch prompt comes after the failure boxes. It appears whenever
                        // at least one device reset succeeded, even if others failed. The flag is
                        // then cleared so the next reset starts without it.
                        string fmReportTxt = LocaleManager.GetString(ResourceKey.FvTurnOffKeySwitch);
                        string fmCaption = LocaleManager.GetString(ResourceKey.FvKeySwitch);
                        ShowMessage(fmReportTxt, fmCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        this.resetSucceededForAtLeastOneDevice = false;
                    }

                    UpdateUIControlsState(true, false, defaultCursor, true);

                    // The grids are read again so they show what the reset left. This call runs
                    // while activityLock is still held. Monitor locks are re-entrant, so a reading
                    // handler raised on this same thread during the call can still take the lock.
                    StartFaultReading();
                }
            }
        }

        /// <summary>
        /// Handle complete event raised by fault model.
        /// </summary>
        /// <param name="sender">Fault model.</param>
        /// <param name="e">event arguments containing current fault for Fault View Grid Helper and protocol.</param>
        private void faultModel_FaultReadingCompleteEvent(Object sender, FaultReadEventArgs e)
        {
            lock (this.activityLock)
            {
                SetFocusToGrid();

                // mark the network protocol and check if other protocols are also completed
                this.activityStatus[e.Protocol] = true;
                // The adapter choice is saved each time a protocol completes its read. A choice is
                // therefore kept only if at least one protocol read without error; a read that
                // fails on both networks leaves the saved settings as they were.
                UpdateAppConfiguration();
                UpdateLastFaultReadingTime(true);

                // if both J1939 and J1708 are marked, reading is completed
                if (this.activityStatus.Count == Enum.GetValues(typeof(NetworkProtocol)).Length - 1)
                {
                    this.UnregisterFaultReadingEvents();
                    this.J1939View.UpdateResetButton();
                    this.J1708View.UpdateResetButton();

                    // This path shows the completed text, while the error path shows Ready.
                    this.SetStatusBarMsg(ProgressUpdate.Fault_Reading_Completed);
                    this.activityStatus.Clear();

                    UpdateUIControlsState(true, false, defaultCursor, true);
                }
            }

            // explicitly reset application working cursor for mouse warp handling and others possible
            Application.UseWaitCursor = false;
        }
        #endregion

        #region ComboBoxes

        /// <summary>
        /// This function retrieves the vendors, and populates the Vendors combobox.
        /// </summary>
        public void PopulateVendorsList()
        {
            // in order to adjust droplist width on resolution change during runtime
            Size maxSize = new Size(0, 0);

            String[] vendorList = GetVendorList();
            if (vendorList.Length > 0)
            {
                ComboVendorList.Items.AddRange(vendorList);
                // Selecting the first vendor raises ComboVendorList_SelectedIndexChanged. During
                // start-up that handler does nothing because useSettingInitialized is still false,
                // so the caller fills the adapter list instead.
                ComboVendorList.SelectedIndex = 0;

                // All vendor names and adapter names come from vendor side, so we need to calculate dynamically : SPR#86486
                for (int i = 0; i < vendorList.Length; i++)
                {
                    if (maxSize.Width < TextRenderer.MeasureText(vendorList[i], ComboVendorList.Font).Width)
                    {
                        maxSize.Width = TextRenderer.MeasureText(vendorList[i], ComboVendorList.Font).Width;
                    }
                }
            }
            else
            {
                // FaultViewerUI_Load catches this type, shows the driver-not-found message and
                // exits.
                throw new ValidateDriverInfoException("No any vendor driver installed into machine.");
            }

            // 15 pixels are added once the list is as long as MaxDropDownItems. With
            // MaxDropDownItems at 8, eight or more vendors and a widest name of 180 pixels give
            // 195; seven vendors give 180.
            if (ComboVendorList.Items.Count < ComboVendorList.MaxDropDownItems)
            {
                ComboVendorList.DropDownWidth = maxSize.Width;
            }
            else
            {                
                // reserve width for scroll bar
                ComboVendorList.DropDownWidth = maxSize.Width + 15;
            }
        }

        /// <summary>
        /// This function retrieves the connection devices for the vendor.
        /// </summary>
        public void PopulateAdapterList()
        {
            // in order to adjust droplist width on resolution change during runtime
            Size maxSize = new Size(0, 0);

            // Items are appended, so callers clear the list first when the vendor changes; at
            // start-up it is still empty. The first device becomes the selection, the same default
            // GetDefaultDeviceId uses.
            String[] vendorDeviceList = GetVendorDevices(ComboVendorList.SelectedItem.ToString());
            if (vendorDeviceList.Length > 0)
            {
                ComboConnectSetting.Items.AddRange(vendorDeviceList);
                ComboConnectSetting.SelectedIndex = 0;
                // All vendor names and adapter names come from vendor side, so we need to calculate dynamically : SPR#86486
                for (int i = 0; i < vendorDeviceList.Length; i++)
                {
                    if (maxSize.Width < TextRenderer.MeasureText(vendorDeviceList[i], ComboConnectSetting.Font).Width)
                    {
                        maxSize.Width = TextRenderer.MeasureText(vendorDeviceList[i], ComboConnectSetting.Font).Width;
                    }
                }
            }
            else
            {
                throw new ValidateDriverInfoException("No any device name found for installed vendor.");
            }

            if (ComboConnectSetting.Items.Count < ComboConnectSetting.MaxDropDownItems)
            {
                ComboConnectSetting.DropDownWidth = maxSize.Width;
            }
            else
            {                
                //reserve width for scroll bar
                ComboConnectSetting.DropDownWidth = maxSize.Width + 15;
            }
        }

        /// <summary>
        /// Initialize the Vendor and Device ComboBoxes with the previous settings of the user.
        /// </summary>
        public void SetUserConnectionSettings()
        {
            Boolean bShowMessage = false; 
            
            PopulateVendorsList();

            String vendorName = ConfigurationManager.AppSettings.Get(AppConfigConstants.VendorName.ToString());

            // A missing vendor key or an unknown vendor falls back to the first vendor and first
            // adapter and shows the invalid-config notice. An empty vendor value falls back
            // silently.
            if (vendorName == null)
            {
                PopulateAdapterList();
                bShowMessage = true;
            }
            else if (vendorName.Length == 0)
            {
                PopulateAdapterList();
            }
            else
            {
                if (isValidVendor(vendorName) == false)
                {
                    bShowMessage = true;
                    PopulateAdapterList();
                }
                else
                {
                    String deviceID = ConfigurationManager.AppSettings.Get(AppConfigConstants.DeviceID.ToString());

                    // Null and empty are checked first so isValidDeviceID only parses real text.
                    // When the saved device is rejected, the vendor combo stays on the first
                    // vendor, not the saved one, and that vendor's first adapter is used.
                    if ((deviceID == null) || (deviceID.Length == 0) || (isValidDeviceID(deviceID, vendorName) == false))
                    {
                        PopulateAdapterList();
                        bShowMessage = true;
                    }
                    else
                    {
                        // This raises SelectedIndexChanged while useSettingInitialized is still
                        // false, so the adapter list for the saved vendor is filled by the next
                        // line, not by the handler.
                        ComboVendorList.SelectedIndex = ComboVendorList.FindStringExact(vendorName);

                        PopulateAdapterList();

                        String[] vendorDevices = GetVendorDevices(vendorName);
                        for (int i = 0; i < vendorDevices.Length; i++)
                        {
                            // deviceID was already converted the same way in isValidDeviceID, so
                            // this conversion succeeds. The loop selects the adapter whose ID
                            // matches it.
                            if (GetDeviceID(vendorName, vendorDevices[i]) == Convert.ToInt32(deviceID, System.Threading.Thread.CurrentThread.CurrentCulture))
                            {
                                ComboConnectSetting.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                }
            }

            if (bShowMessage)
            {
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FvInvalidConfigError),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Check to see if the vendor value specified in the configuration file exists in the vendor list.
        /// </summary>
        /// <param name="vendor">Vendor name in the configuration file.</param>
        /// <returns>true, if the vendor exists, otherwise false.</returns>
        private Boolean isValidVendor(String vendor)
        {
            // Compares against the combo items, so PopulateVendorsList must have run first.
            Boolean foundVendor = false;

            foreach (String vendorItem in ComboVendorList.Items)
            {
                if (vendor.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture).ToString().CompareTo(vendorItem.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture)) == 0)
                {
                    foundVendor = true;
                    break;
                }
            }

            return foundVendor;
        }

        /// <summary>
        /// Check to see if the device ID specified in the configuration file exists in the device list.
        /// </summary>
        /// <param name="deviceID">Device ID in the configuration file.</param>
        /// <param name="vendor">Vendor name where we look for the device ID from the device list.</param>
        /// <returns>true, if the device ID exists, otherwise false.</returns>
        private bool isValidDeviceID(string deviceID, string vendor)
        {
            bool foundDevice = false;
            int deviceIDNumber;

            // device ID in configuration file is always a number, so we check if the configuration file
            // has the device ID which is of improper format (for ex. not an integer), then we know
            // it is invlaid device ID
            try
            {
                // Text that is not a number or is out of range, such as "12a", throws here and is
                // caught below. Bad text therefore counts as not found instead of stopping
                // start-up. Errors from the device lookups land in the same catch.
                deviceIDNumber = Convert.ToInt32(deviceID);
                String[] vendorDevices = GetVendorDevices(vendor);

                foreach (String vendorDevice in vendorDevices)
                {
                    if (GetDeviceID(vendor, vendorDevice) == deviceIDNumber)
                    {
                        foundDevice = true;
                        break;
                    }
                }
            }
            catch
            {
                foundDevice = false;
            }

            return foundDevice;
        }

        /// <summary>
        /// Invoked after choose changed for ComboBox of vendor list.
        /// </summary>
        private void ComboVendorList_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (useSettingInitialized)
            {
                // Cleared first because PopulateAdapterList appends. Changing vendor does not
                // start a read; the new adapter is used by the next one.
                ComboConnectSetting.Items.Clear();
                PopulateAdapterList();

                // Fix GPA issue SPR 119362
                SetFocusToGrid();
            }
        }
        #endregion

        #region Configuration

        /// <summary>
        /// accessed from different threads, use delegates to update it.
        /// </summary>
        private void UpdateAppConfiguration()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateAppConfigurationDelegate(UpdateAppConfiguration));
            }
            else
            {
                // The save runs later on the UI thread, so it writes whatever the combo boxes hold
                // at that moment. If the selected description matches no device, -1 is written,
                // and isValidDeviceID rejects it at the next start unless a device really has ID
                // -1.
                int selectedDeviceID = GetDeviceID(ComboVendorList.SelectedItem.ToString(), ComboConnectSetting.SelectedItem.ToString());
                String selectedVendor = ComboVendorList.SelectedItem.ToString();

                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                // Removing before adding makes each key hold only the new value.
                config.AppSettings.Settings.Remove(AppConfigConstants.VendorName.ToString());
                config.AppSettings.Settings.Remove(AppConfigConstants.DeviceID.ToString());
                config.AppSettings.Settings.Add(AppConfigConstants.VendorName.ToString(), selectedVendor);
                config.AppSettings.Settings.Add(AppConfigConstants.DeviceID.ToString(), selectedDeviceID.ToString());
                // ConfigurationSaveMode.Full writes every setting, not only changed ones, to the
                // application's own .config file opened with ConfigurationUserLevel.None.
                config.Save(ConfigurationSaveMode.Full);
            }
        }

        /// <summary>
        /// Gets the number corresponding to the device selected from the adapter list.
        /// </summary>
        private IVendorDevice GetCurrentAdapterSelection()
        {
            if (this.InvokeRequired)
            {
                // Uses Invoke rather than BeginInvoke because the caller needs the result. A
                // worker thread waits here until the UI thread has read the combos.
                return (IVendorDevice)this.Invoke(new GetCurrentAdapterSelectionDelegate(GetCurrentAdapterSelection));
            }
            else
            {
                // Valid only while both combos are filled in the same order as vendors.Vendors and
                // its Devices. With nothing selected the index is -1 and the lookup throws.
                return this.vendors.Vendors[ComboVendorList.SelectedIndex].Devices[ComboConnectSetting.SelectedIndex];
            }
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Display a message instead of grid content (grid is not visible above) when cannot read fault or reset inactive faults.
        /// </summary>
        /// <param name="protocol">read or reset fault error.</param>
        /// <param name="message">error message.</param>
        private void DisplayErrorMessageOnGrid(NetworkProtocol protocol, String message)
        {
            // Protocols other than J1708 and J1939 are ignored. The grid stays hidden behind the
            // message until StartFaultReading shows it again on the next read.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DisplayErrorMessageOnGridDelegate(DisplayErrorMessageOnGrid), new object[] { protocol, message });
            }
            else
            {
                if (protocol == NetworkProtocol.J1708)
                {
                    J1708Grid.Visible = false;
                    j1708ErrorText.Visible = true;
                    j1708ErrorText.Text = message;
                }
                else if (protocol == NetworkProtocol.J1939)
                {
                    J1939Grid.Visible = false;
                    j1939ErrorText.Text = message;
                    j1939ErrorText.Visible = true;
                }
            }
        }

        /// <summary>
        /// Set focus to the active grid so user can use shift+tab to move to their preferably combo box.
        /// Also used for bug 136325 to give focus to the grid
        /// </summary>
        private void SetFocusToGrid()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SetFocusToGridDelegate(SetFocusToGrid));
            }
            else
            {
                // Tab 0 is J1939, because tabJ1939 is added to tabCtlDevices first. With no rows,
                // the tab page takes focus instead of the empty grid.
                if(tabCtlDevices.SelectedIndex == 0)
                {
                    if (J1939Grid.DataRows.Count != 0)
                    {
                        // Needed to enable keyboard shortcuts like ctrl+c
                        J1939Grid.Select();
                    }
                    else
                    {
                        // Needed to enable keyboard shortcuts like ctrl+c
                        tabJ1939.Select();                        
                    }
                }
                else
                {
                    if (J1708Grid.DataRows.Count != 0)
                    {
                        // Needed to enable keyboard shortcuts like ctrl+c
                        J1708Grid.Select();
                    }
                    else
                    {
                        // Needed to enable keyboard shortcuts like ctrl+c
                        tabJ1708.Select();                        
                    }                    
                }                
            }
        }
        #endregion

        #region Event Handling Code

        /// <summary>
        /// Handle the load event of main form.
        /// </summary>
        /// <param name="sender">Main form.</param>
        /// <param name="e">form load event arguments.</param>
        private void FaultViewerUI_Load(object sender, EventArgs e)
        {
            // Minimum width is the form's width at load less 104 pixels, and minimum height is
            // half the primary screen height. A 1024-wide form on a 1080-high screen gives 920 by
            // 540.
            this.MinimumSize = new Size(this.Size.Width - 104, Screen.PrimaryScreen.Bounds.Height / 2);
            // The error labels fill their tab page less 5 pixels each way. FaultViewerUI_Activated
            // later shifts these sizes by any change in screen size.
            j1939ErrorText.Size = new Size(tabJ1939.ClientSize.Width - 5, tabJ1939.ClientSize.Height - 5);
            j1708ErrorText.Size = new Size(tabJ1708.ClientSize.Width - 5, tabJ1708.ClientSize.Height - 5);

            // Kept for comparison in FaultViewerUI_Activated, which reacts when PrimaryScreen no
            // longer returns this same object.
            screenResolution = Screen.PrimaryScreen;
            // The view helpers must exist before StartFaultReading or any toolbar update, because
            // both use them.
            this.J1939View = new FaultViewHelper(J1939Grid, toolTip1, NetworkProtocol.J1939);
            this.J1939View.ResetClick += new ResetEvent(J1939View_ResetClick);
            this.J1708View = new FaultViewHelper(J1708Grid, toolTip1, NetworkProtocol.J1708);
            this.J1708View.ResetClick += new ResetEvent(J1708View_ResetClick);

            try
            {
                ShowProgressBar(false);

                // Initialize communication layer handler
                if (vendorsStub != null)
                {
                    vendors = vendorsStub;
                }
                else
                {
                    vendors = new VendorsClass();
                }

                // Without an existing config file, the first vendor and adapter are used and no
                // saved settings are consulted.
                if (!ConfigFileExisted)
                {
                    // Config File was not present, and a new file was created using default settings.
                    // Hence the connection settings are also the default ones.
                    PopulateVendorsList();
                    PopulateAdapterList();

                    MessageBox.Show(LocaleManager.GetString(ResourceKey.FvConfigFileNotFound),
                        LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    //Get and store previous vendor and device ID saved in app.config
                    SetUserConnectionSettings();
                }

                // Set only after both combos are filled, so the selection changes raised while
                // filling them are ignored. The first read follows immediately.
                useSettingInitialized = true;

                StartFaultReading();
            }
            catch (ValidateDriverInfoException driverInfoException)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, driverInfoException);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FvDriverNotFound),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Without a driver or device list, the application exits after the message.
                Application.Exit();
            }
            catch (Exception ex)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.ErrReadUnknownNoProtocol),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }
        }

        /// <summary>
        /// Handle closed event of main form.
        /// </summary>
        /// <param name="sender">Main form (fault view).</param>
        /// <param name="e">event arguments.</param>
        private void FaultViewerUI_FormClosed(object sender, FormClosedEventArgs e)
        {
            HelpWindow.Close();
            FVTraining.Close();
        }

        /// <summary>
        /// Update the triplet state of :
        /// progress bar, tool bar, cursor.
        /// </summary>
        /// <param name="toolbarControlState"></param>
        /// <param name="progressBarVisible"></param>
        /// <param name="currentCursor"></param>
        private void UpdateUIControlsState(Boolean toolbarControlState, Boolean progressBarVisible, Cursor currentCursor, Boolean checkInactive)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateUIControlsStateDelegate(UpdateUIControlsState), new object[] { toolbarControlState, progressBarVisible, currentCursor, checkInactive });
            }
            else
            {
                SetToolbarControlState(toolbarControlState, checkInactive);
                this.statusProgressBar.ProgressBar.Visible = progressBarVisible;
                Cursor.Current = currentCursor;
            }
        }

        /// <summary>
        /// Show the last fault reading time
        /// </summary>
        /// <param name="faultReadingTime"></param>
        private void UpdateLastFaultReadingTime(Boolean faultReadingTime)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new UpdateControlsStateDelegate(UpdateLastFaultReadingTime), new object[] {faultReadingTime});
            }
            else
            {
                // While another protocol is still reading, any time already shown is kept, and N/A
                // is written only if the label is still empty. The text is the label, a space, the
                // long time, then four spaces of padding.
                if (faultModel.State != FaultModelState.ReadingFaults)
                {
                    StatusLabelFaultReadingTime.Visible = faultReadingTime;
                    StatusLabelFaultReadingTime.Text = LocaleManager.GetString(ResourceKey.fvLastRetrievalDataTime);
                    StatusLabelFaultReadingTime.Text += " " + faultModel.LastRetrievalDateTime.ToLongTimeString() + "    ";
                }
                else
                {
                    if (StatusLabelFaultReadingTime.Text.Length == 0)
                    {
                        StatusLabelFaultReadingTime.Visible = faultReadingTime;
                        StatusLabelFaultReadingTime.Text = LocaleManager.GetString(ResourceKey.fvLastRetrievalDataTime);
                        StatusLabelFaultReadingTime.Text += " " + LocaleManager.GetString(ResourceKey.FvNA) + "    ";
                    }
                }
            }
        }

        /// <summary>
        /// Handler to show a message together with its exception.
        /// </summary>
        private void ShowMessage(string message, Exception ex)
        {
            // Uses Invoke, not BeginInvoke, so a worker thread waits here until the message is
            // closed.
            if (this.InvokeRequired)
            {
                ShowMessageDelegate showMessage = new ShowMessageDelegate(ShowMessage);
                this.Invoke(showMessage, new object[] { message, ex });
            }
            else
            {
                MsgBox.Show(message, ex);
            }
        }

        /// <summary>
        /// Overloaded method to show message when pass in 4 arguments
        /// Will pop up a window to show the real time message to users.
        /// </summary>
        private void ShowMessage(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            if (this.InvokeRequired)
            {
                ShowMessageWithCaptionDelegate showMessage = new ShowMessageWithCaptionDelegate(ShowMessage);
                this.Invoke(showMessage, new object[] { message, caption, buttons, icon });
            }
            else
            {
                MessageBox.Show(this, message, caption, buttons, icon);
            }
        }

        /// <summary>
        /// Register for events from the fault model.
        /// </summary>
        private void RegisterFaultReadingEvents()
        {
            this.faultModel.FaultReadingStartedEvent += new EventHandler<FaultReadEventArgs>(this.faultModel_FaultReadingStartedEvent);
            this.faultModel.FaultReadingCompleteEvent += new EventHandler<FaultReadEventArgs>(this.faultModel_FaultReadingCompleteEvent);
            this.faultModel.FaultUpdateEvent += new EventHandler<FaultUpdateEventArgs>(this.faultModel_FaultUpdateEvent);
            // RegisterFaultResetEvents also attaches faultModel_ResetErrorEvent to ErrorEvent. If
            // both pairs were attached at once, each error would reach both handlers. Registering
            // a pair twice would call its handlers twice.
            this.faultModel.ErrorEvent += new EventHandler<ErrorEventArgs>(this.faultModel_FaultReadingErrorEvent);
        }

        /// <summary>
        /// Unregister events from the fault model.
        /// </summary>
        private void UnregisterFaultReadingEvents()
        {
            // A fresh delegate removes the one added earlier, because delegates compare equal by
            // target and method.
            this.faultModel.FaultReadingStartedEvent -= new EventHandler<FaultReadEventArgs>(this.faultModel_FaultReadingStartedEvent);
            this.faultModel.FaultReadingCompleteEvent -= new EventHandler<FaultReadEventArgs>(this.faultModel_FaultReadingCompleteEvent);
            this.faultModel.FaultUpdateEvent -= new EventHandler<FaultUpdateEventArgs>(this.faultModel_FaultUpdateEvent);
            this.faultModel.ErrorEvent -= new EventHandler<ErrorEventArgs>(this.faultModel_FaultReadingErrorEvent);
        }

        /// <summary>
        /// Register events from the fault model.
        /// </summary>
        private void RegisterFaultResetEvents()
        {
            this.faultModel.FaultResetCompleteEvent += new EventHandler<FaultResetCompleteEventArgs>(this.faultModel_FaultResetCompleteEvent);
            this.faultModel.FaultResetUpdateEvent += new EventHandler<FaultResetUpdateEventArgs>(this.faultModel_FaultResetUpdateEvent);
            this.faultModel.ErrorEvent += new EventHandler<ErrorEventArgs>(this.faultModel_ResetErrorEvent);
        }

        /// <summary>
        /// Unregister events from the fault model.
        /// </summary>
        private void UnregisterFaultResetEvents()
        {
            this.faultModel.FaultResetCompleteEvent -= new EventHandler<FaultResetCompleteEventArgs>(this.faultModel_FaultResetCompleteEvent);
            this.faultModel.FaultResetUpdateEvent -= new EventHandler<FaultResetUpdateEventArgs>(this.faultModel_FaultResetUpdateEvent);
            this.faultModel.ErrorEvent -= new EventHandler<ErrorEventArgs>(this.faultModel_ResetErrorEvent);
        }

        /// <summary>
        /// This will execute whenever the form is activated, but the code will only run
        /// if the user has moved the fault viewer to a different monitor with a 
        /// different resolution during runtime.
        /// </summary>
        private void FaultViewerUI_Activated(object sender, EventArgs e)
        {
            if (this.useSettingInitialized)
            {
                // Changes are measured against the primary screen recorded last time. Going from
                // 1920 to 1280 wide gives -640, which shrinks both grids, the minimum width and
                // the error labels by 640 pixels.
                if (screenResolution != Screen.PrimaryScreen)
                {
                    // calculate the changes between the screen resolutions
                    int screenWidth = Screen.PrimaryScreen.Bounds.Width - screenResolution.Bounds.Width;
                    int screenHeight = Screen.PrimaryScreen.Bounds.Height - screenResolution.Bounds.Height;

                    // set the new screen resolution
                    screenResolution = Screen.PrimaryScreen;

                    if (screenWidth != 0)
                    {
                        J1708View.AdjustGridToNewResolution(screenWidth);
                        J1939View.AdjustGridToNewResolution(screenWidth);

                        // Minimum height is recomputed as half the new primary screen height, not
                        // shifted.
                        this.MinimumSize = new Size(this.MinimumSize.Width + screenWidth, Screen.PrimaryScreen.Bounds.Height / 2);
                    }

                    // The labels follow height changes too, even when the width did not change.
                    j1708ErrorText.Size = new Size(j1708ErrorText.Size.Width + screenWidth,
                        j1708ErrorText.Size.Height + screenHeight);
                    j1939ErrorText.Size = new Size(j1939ErrorText.Size.Width + screenWidth,
                        j1939ErrorText.Size.Height + screenHeight);
                }
            }
        }

        /// <summary>
        /// Event handler to set the focus on active grid when fault viewer is opened to be in shape to shift+tab 
        /// to more main window query fields
        /// </summary>
        private void tabCtlDevices_SelectedIndexChanged(Object sender, EventArgs e)
        {
            this.SetFocusToGrid();
        }

        /// <summary>
        /// To check when user changes the device target afterwards
        /// </summary>
        private void ComboConnectSetting_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetFocusToGrid();
        }

        /// <summary>
        /// Show the training window.
        /// </summary>
        private void toolStripBtnTraining_Click(object sender, EventArgs e)
        {
            try
            {
                FVTraining.Show();
            }
            catch (Exception ex)
            {
                NetworkCommunicationUtils.Log(LogCategory.Error, ex);
                MessageBox.Show(LocaleManager.GetString(ResourceKey.FvFailedToShowTraining),
                    LocaleManager.GetString(ResourceKey.FvApplicationName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region FaultViewerUI delegate

        /// <summary>
        /// Delegate for start fault reading
        /// </summary>
        private delegate void StartFaultReadingDelegate();

        /// <summary>
        /// Delegate to show a message together with its exception.
        /// </summary>
        private delegate void ShowMessageDelegate(string message, Exception ex);

        /// <summary>
        /// Delegate to show any message pop up.
        /// Overloaded method when pass in four parameters
        /// </summary>
        private delegate void ShowMessageWithCaptionDelegate(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>
        /// Updates configuration with the currently selected vendor and device.
        /// </summary>
        private delegate void UpdateAppConfigurationDelegate();

        /// <summary>
        /// Used to handle updating state of progress bar and tool bar.
        /// </summary>
        /// <param name="toolbarControlState"></param>
        /// <param name="progressBarVisible"></param>
        /// <param name="currentCursor"></param>
        private delegate void UpdateUIControlsStateDelegate(Boolean toolbarControlState, Boolean progressBarVisible, 
            Cursor currentCursor, Boolean checkInactive);

        /// <summary>
        /// Show J1708 or J1939 error message on grid.
        /// </summary>
        /// <param name="protocol">SAE communication protocol.</param>
        /// <param name="message">The error description in J1939/J1708 grid.</param>
        private delegate void DisplayErrorMessageOnGridDelegate(NetworkProtocol protocol, String message);

        /// <summary>
        /// Transaction class to cross the multi threads for UI update.
        /// </summary>
        private delegate void StatusBarUpdateDelegate(ProgressUpdate progressUpdate);

        /// <summary>
        /// Used for cross thread calls that take a single flag.
        /// </summary>
        private delegate void UpdateControlsStateDelegate(Boolean enable);

        /// <summary>
        /// Thread safe method to get the adapter selection outside of the main thread.
        /// </summary>
        /// <returns></returns>
        private delegate IVendorDevice GetCurrentAdapterSelectionDelegate();

        /// <summary>
        /// Sets focus to active grid J1939/J1708 so user can see selection cue upfront
        /// and be able to press CTRL-C to copy and SHIFT-TAB to move back to the combobox list.
        /// </summary>
        private delegate void SetFocusToGridDelegate();
       
        #endregion

        #region FaultViewerUI Enum

        /// <summary>
        /// Progress activities
        /// </summary>
        private enum ProgressUpdate
        {
            /// <summary>
            /// J1939 fault reading started
            /// </summary>
            J1939_Fault_Reading_Started,
            /// <summary>
            /// J1708 fault reading started
            /// </summary>
            J1708_Fault_Reading_Started,
            /// <summary>
            /// Reading
            /// </summary>
            Fault_Reading_InProgress,
            /// <summary>
            /// fault reading complete.
            /// </summary>
            Fault_Reading_Completed,
            /// <summary>
            /// data engineer finished digging all fault reading and resetting.
            /// </summary>
            Ready,
            /// <summary>
            /// Meaning starting resetting.
            /// </summary>
            Resetting_Inactive_Faults,
            /// <summary>
            /// data engineer finished digging all faults "INACTIVE" in the status.
            /// </summary>
            Resetting_Inactive_Faults_Completed
        }

        #endregion Enums
    }
}
