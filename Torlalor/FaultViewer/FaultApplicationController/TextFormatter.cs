/*
 * Builds a plain-text fault report from an IFaultModel. GetData creates a fresh StringWriter in
 * the shared streamData field and writes into it the header from GetHeaderInfo, then one section
 * for J1939 and one for J1708 from StreamFaultsInformation. Each section lists every device with
 * its address, name, make, model and serial number, then its lit lamps (WriteLampInformation), a
 * fault summary and the active and inactive fault tables (WriteFaults). Columns are lined up by
 * padding with spaces to the lengths of localized label strings, and long texts are word-wrapped
 * to an 80-character width. Errors from the model are caught per protocol and written into that
 * section as a wrapped localized message.
 */
namespace Torlalor.FaultViewer.FaultApplicationController
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using Torlalor.FaultViewer.LocaleService;
    using Torlalor.ServiceEngineering.FaultProcessing;
    using Torlalor.ServiceEngineering.NetworkCommunication;

    /// <summary>
    /// Represents a class for formatting the Device information.
    /// </summary>
    internal partial class TextFormatter : IDisposable
    {
        /// <summary>
        /// Chooses which list of a device's faults WriteFaults reads: Active selects ActiveFaults
        /// and InActive selects InactiveFaults.
        /// </summary>
        private enum FaultType
        {        
            Active,
            InActive
        }

        #region Constants

        /// <summary>
        /// Column gap and indent. Its length feeds the padding sums in MoveNextColumn and the
        /// description start column, so changing it moves every aligned column.
        /// </summary>
        private const string tabSeparator = "    "; // 4 blank spaces
        /// <summary>
        /// Report width in characters: the length of the underscore and dash rule lines and the
        /// wrap limit for error messages and fault descriptions.
        /// </summary>
        private const short fileWidth = 80;
        private const char blankSpace = ' ';

        /// <summary>
        /// Day, abbreviated month and four-digit year. GetHeaderInfo formats it with the current
        /// culture and then upper-cases the result, so the month name appears in capitals.
        /// </summary>
        private const string dateFormat = "{0:dd-MMM-yyyy}";
        /// <summary>
        /// 12-hour time with the AM/PM designator, followed by the second format argument, which is
        /// the local time zone name.
        /// </summary>
        private const string timeFormat = "{0:hh:mm:ss tt} {1}";

        #endregion

        #region Private Variables

        /// <summary>
        /// Holds an instance of FaultModel.
        /// </summary>
        private IFaultModel faultModel;
        
        /// <summary>
        /// Holds the Information about Device.
        /// </summary>
        private StringWriter streamData;

        /// <summary>
        /// Indicates whether the resources are disposed.
        /// </summary>
        private bool isDisposed;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="TextFormatter"/> class.
        /// </summary>
        /// <param name="faultModel">
        /// An instance of Fault model.
        /// </param>
        public TextFormatter(IFaultModel faultModel)
        {
            // Rejects a null model here so the failure shows at construction rather than later in
            // GetHeaderInfo or GetData.
            if (faultModel == null)
            {
                throw new ArgumentNullException("faultModel");
            }

            // The model is read on every GetData call, so each call reports the model's state at
            // that moment.
            this.faultModel = faultModel;
        }
        
        #endregion

        /// <summary>
        /// Formats and writes the column space.
        /// </summary>
        /// <param name="key">The resourceKey.</param>
        private void WriteColumnSpace(ResourceKey key)
        {
            // Pads a device label so that every label ends in the same column as the serial-number
            // label, which is the reference width. For example, a 13-character serial label and a
            // 4-character make label give 9 spaces. A label longer than the reference gives a
            // negative count, so nothing is written.
            int stringLength = LocaleManager.GetString(ResourceKey.FrSerialNo).Length - LocaleManager.GetString(key).Length;

            for (int count = 0; count < stringLength; count++)
            {
                this.streamData.Write(blankSpace);
            }
        }

        /// <summary>
        /// Formats and append the column space.
        /// </summary>
        /// <param name="rowInfo">rowInformation</param>
        /// <param name="key">The resourceKey</param>
        /// <param name="data">The data</param>
        private void MoveNextColumn(StringBuilder rowInfo, ResourceKey key, string data)
        {
            // Resource string length + tab string - data length 
            int stringLength = LocaleManager.GetString(key).Length + tabSeparator.Length;

            // Pads a table cell so that the value plus its padding is as wide as the column
            // heading plus one tabSeparator, which keeps the next value under the next heading.
            // For example, a 3-character heading allows 7 characters, so the value "12" gets 5
            // spaces. A value wider than that gets no padding, and the rest of that row shifts
            // right.
            for (int count = 0; count < stringLength - data.Length; count++)
            {
                rowInfo.Append(blankSpace);
            }
        }

        #region Header Information

        /// <summary>
        /// Assembles the header information and return it as string.
        /// </summary>
        /// <returns>
        /// Returns the Header information as string.
        /// </returns>
        public string GetHeaderInfo()
        {
            // Builds into a local StringBuilder and returns a string, so this method does not
            // touch streamData and can be called before GetData has created it.
            StringBuilder headerInfo = new StringBuilder();

            headerInfo.AppendLine();

            // Application Version
            headerInfo.Append(LocaleManager.GetString(ResourceKey.FrApplicationVersion));
            headerInfo.Append(tabSeparator);
            // The version value is appended straight after the localized version prefix, with no
            // separator added here.
            headerInfo.AppendLine(LocaleManager.GetString(ResourceKey.FvVersion) + this.ApplicationVersion.ToString());
            
            // Date
            headerInfo.Append(LocaleManager.GetString(ResourceKey.FrDate));

            // Pads the Date label to the length of the Application Version label, so the date
            // starts in the same column as the version.
            for (int count = 0; count < LocaleManager.GetString(ResourceKey.FrApplicationVersion).Length - LocaleManager.GetString(ResourceKey.FrDate).Length; count++)
            {
                headerInfo.Append(blankSpace);    
            }

            headerInfo.Append(tabSeparator);

            // Last retrieval Date.
            headerInfo.AppendLine(string.Format(Thread.CurrentThread.CurrentCulture, dateFormat, this.faultModel.LastRetrievalDateTime).ToUpper());

            // Time
            headerInfo.Append(LocaleManager.GetString(ResourceKey.FrTime));

            // Same alignment as for the Date row, padding the Time label to the Application
            // Version label's length.
            for (int count = 0; count < LocaleManager.GetString(ResourceKey.FrApplicationVersion).Length - LocaleManager.GetString(ResourceKey.FrTime).Length; count++)
            {
                headerInfo.Append(blankSpace);
            }

            headerInfo.Append(tabSeparator);

            // Last retrieval Time.
            headerInfo.AppendLine(string.Format(Thread.CurrentThread.CurrentCulture, timeFormat, this.faultModel.LastRetrievalDateTime, TimeZone.CurrentTimeZone.StandardName));

            // The trailing blank line separates the header from the first protocol section that
            // GetData writes after it.
            headerInfo.AppendLine();

            return headerInfo.ToString();
        }

        #endregion

        #region Lamps Information

        /// <summary>
        /// Writes the lamp Information.
        /// </summary>
        /// <param name="deviceFaults">Device Faults</param>
        private void WriteLampInformation(IFaults deviceFaults)
        {
            // Enum.GetValues yields the lamp types in the order of their numeric values, and that
            // is the order in which lit lamps are listed.
            var lamps = Enum.GetValues(typeof(LampType));
            
            // Counts lit lamps, so that the Lamps heading is written only once, before the first
            // lit lamp, and the closing blank line is written only if some lamp was listed.
            short lampCount = 0;

            // get the lamps status.
            foreach (LampType lampType in lamps)
            {
                // A lamp counts as lit when it is on or flashing slowly or fast. Any
                // other status leaves it out of the report.
                if (deviceFaults.GetLampStatus(lampType) == LampStatus.On
                    || deviceFaults.GetLampStatus(lampType) == LampStatus.SlowFlash
                    || deviceFaults.GetLampStatus(lampType) == LampStatus.FastFlash)
                {
                    lampCount++;

                    if (lampCount == 1)
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrLamps));
                    }

                    // Two separators indent each lamp name by eight spaces under the heading.
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);

                    // Amber Warning Lamp
                    if (lampType == LampType.AmberWarningLamp)
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvAmberWarningLamp));
                    }

                    // Red Stop Lamp
                    if (lampType == LampType.RedStopLamp)
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvRedStopLamp));
                    }

                    // Malfunction Indicator Lamp
                    if (lampType == LampType.MalfunctionIndicatorLamp)
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvMalfunctionIndicatorLamp));
                    }

                    // Protect Lamp
                    if (lampType == LampType.ProtectLamp)
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvProtectLamp));
                    }
                }
            }

            // A device with no lit lamp gets neither the heading nor this blank line, so its
            // Faults label follows directly.
            if (lampCount > 0)
            {
                this.streamData.WriteLine();
            }
        }

        #endregion

        #region Faults Information

        /// <summary>
        /// Get the Information about the Device and it's faults.
        /// </summary>
        /// <param name="protocol">Protocol</param>
        private void StreamFaultsInformation(NetworkProtocol protocol)
        {   
            // Stays empty unless the catch block below picks a message.
            string message = string.Empty;

            // Protocol Devices
            if (protocol == NetworkProtocol.J1939)
            {
                // Any protocol other than J1939 gets the J1708 heading.
                this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrJ1939NetworkDevices));
            }
            else
            {
                this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrJ1708NetworkDevices));
            }

            // Rule of 80 underscores with no line break; the first WriteLine for a device, or the
            // catch block, ends this line.
            for (short count = 0; count < fileWidth; count++)
            {
                this.streamData.Write("_");
            }

            // One try covers every device of this protocol. An exception stops the remaining
            // devices, the text already written for earlier devices stays in streamData, and the
            // error message follows it.
            try
            {
                // Devices collection.
                IDevice[] devices = this.faultModel.GetDevices(protocol);

                // An empty device array writes nothing between the two rules.
                for (int deviceCount = 0; deviceCount < devices.Length; deviceCount++)
                {
                    // Fetched once for the lamp and count summary; WriteFaults fetches the faults
                    // again for the tables.
                    IFaults faults = this.faultModel.GetFaults(devices[deviceCount]);

                    // Device.
                    this.streamData.WriteLine();
                    // The first WriteLine ends the previous line (the rule or a dashed separator
                    // line), so this one leaves a blank line before the Device label.
                    this.streamData.WriteLine();
                    this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrDevice));
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);                    

                    // Device Address
                    if (protocol == NetworkProtocol.J1939)
                    {
                        this.streamData.Write(LocaleManager.GetString(ResourceKey.FrJ1939Address));
                        // Each device label is padded to the serial-number label width, so all
                        // device values start in one column.
                        this.WriteColumnSpace(ResourceKey.FrJ1939Address);
                    }
                    else
                    {
                        this.streamData.Write(LocaleManager.GetString(ResourceKey.FrJ1708MID));
                        this.WriteColumnSpace(ResourceKey.FrJ1708MID);
                    }

                    this.streamData.Write(tabSeparator);
                    this.streamData.WriteLine(devices[deviceCount].Address);                    
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);
                    
                    // Device Name
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrDeviceName));
                    this.WriteColumnSpace(ResourceKey.FrDeviceName);
                    this.streamData.Write(tabSeparator);

                    if (protocol == NetworkProtocol.J1939)
                    {
                        // The device's address is turned into a name by a different lookup per
                        // protocol: an address name for J1939 and an MID description for J1708.
                        this.streamData.WriteLine(LocaleManager.GetAddressName(devices[deviceCount].Address));
                    }
                    else
                    {
                        this.streamData.WriteLine(LocaleManager.GetMIDDescription(devices[deviceCount].Address));
                    }

                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);
                    
                    // Make
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrMake));
                    this.WriteColumnSpace(ResourceKey.FrMake);
                    this.streamData.Write(tabSeparator);

                    // A make that is null, or only whitespace after trimming, is shown as the
                    // localized unknown-make text; otherwise the trimmed value is written. Model
                    // and serial number below follow the same rule.
                    if (devices[deviceCount].Make != null)
                    {
                        string make = devices[deviceCount].Make.Trim();

                        if (make.Length == 0)
                        {
                            this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownMake));
                        }
                        else
                        {
                            this.streamData.WriteLine(make);
                        }
                    }
                    else
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownMake));
                    }

                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);

                    // Model
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrModel));
                    this.WriteColumnSpace(ResourceKey.FrModel);
                    this.streamData.Write(tabSeparator);

                    if (devices[deviceCount].Model != null)
                    {
                        string model = devices[deviceCount].Model.Trim();

                        if (model.Length == 0)
                        {
                            this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownModel));
                        }
                        else
                        {
                            this.streamData.WriteLine(model);
                        }
                    }
                    else
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownModel));
                    }

                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);

                    // Serialnumber
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrSerialNo));
                    this.WriteColumnSpace(ResourceKey.FrSerialNo);
                    this.streamData.Write(tabSeparator);

                    if (devices[deviceCount].SerialNumber != null)
                    {
                        string serialNumber = devices[deviceCount].SerialNumber.Trim();

                        if (serialNumber.Length == 0)
                        {
                            this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownSerialNo));
                        }
                        else
                        {
                            this.streamData.WriteLine(serialNumber);
                        }
                    }
                    else
                    {
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvUnknownSerialNo));
                    }

                    // Blank line between the device details and the lamps or faults block.
                    this.streamData.WriteLine();
                    
                    // Get lamps information of device.
                    this.WriteLampInformation(faults);

                    // Faults
                    this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrFaultsLabel1));
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(tabSeparator);
                    
                    // Number of faults.
                    if (faults.Count > 0)
                    {
                        // Writes "N Faults" and "M Active" on one line without ending it; the
                        // WriteLine after the if/else ends the line.
                        this.streamData.Write(faults.Count.ToString(CultureInfo.CurrentCulture) + blankSpace + LocaleManager.GetString(ResourceKey.FvFaults));
                        this.streamData.Write(tabSeparator);
                        this.streamData.Write(faults.ActiveFaults.Length.ToString(CultureInfo.CurrentCulture) + blankSpace + LocaleManager.GetString(ResourceKey.FrActive));
                    }
                    else
                    {
                        // With no faults this WriteLine plus the one after the if/else leave a
                        // blank line.
                        this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FvNoFaults));
                    }

                    this.streamData.WriteLine();

                    // Faults Information.
                    if (faults.Count > 0)
                    {
                        // Active faults
                        this.WriteFaults(protocol, devices[deviceCount], FaultType.Active);

                        // In Active faults
                        this.WriteFaults(protocol, devices[deviceCount], FaultType.InActive);
                    }
                    else
                    {
                        this.streamData.WriteLine();
                    }

                    // If there are more than one device then write dotted lines after each device.
                    if (devices.Length > 1 && deviceCount + 1 != devices.Length)
                    {
                        for (short dashCount = 0; dashCount < fileWidth; dashCount++)
                        {
                            this.streamData.Write("-");
                        }

                        this.streamData.WriteLine();
                    }
                }
            }
            catch (Exception exception)
            {
                // Fatal network exception.
                if (exception is FatalNetworkException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadFatalError), protocol);
                }

                // Data link adapter not found.
                else if (exception is InvalidAdapterException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrReadNoDatalinkAdapter);
                }

                // Protocol not connected.
                else if (exception is InvalidNetworkException)
                {
                    // The protocol is passed twice to fill two placeholders in the localized text.
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadNoProtocolConnected), protocol, protocol);
                }

                // Driver not installed.
                else if (exception is InvalidDriverException)
                {
                    message = LocaleManager.GetString(ResourceKey.ErrReadDriverNotFound);
                }

                // Detection aborted.
                else if (exception is DetectionAbortedException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrDetectionAborted), protocol);
                }

                // Detection timeout
                else if (exception is DetectionTimedOutException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrDetectionTimeout), protocol);
                }

                // Client area is full.
                else if (exception is ConnectionNotAllowedException)
                {
                    // As above, this localized text takes the protocol twice.
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadClientAreaFull), protocol, protocol);
                }
                    
                // Network exception.
                else if (exception is NetworkException)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadUnknown), protocol);
                }

                // Unknown exception.
                else if (exception != null)
                {
                    message = string.Format(LocaleManager.GetString(ResourceKey.ErrReadUnknown), protocol);
                }

                // not supported
                if (!this.faultModel.IsProtocolSupported(protocol))
                {
                    message = LocaleManager.GetString(ResourceKey.FvProtocolNotSupported);
                }

                // Prints the response messages on the text buffer.
                this.streamData.WriteLine();
                this.streamData.WriteLine();

                // Greedy word wrap. tabCount is the current column, counting each word plus its
                // trailing space. Before a word is written, a line break is started if the word
                // would pass column 80. For example, at column 75 a 6-character word gives 81, so
                // the word goes on a new line.
                string[] responseMessage = message.Split(' ');
                int tabCount = 0;

                for (int count = 0; count < responseMessage.Length; count++)
                {
                    if (tabCount + responseMessage[count].Length > fileWidth)
                    {
                        this.streamData.WriteLine();
                        tabCount = 0;
                    }

                    this.streamData.Write(responseMessage[count] + ' ');
                    tabCount = tabCount + responseMessage[count].Length + 1;
                }

                this.streamData.WriteLine();
            }

            // Closing rule of 80 underscores, always written whether or not an exception occurred.
            for (short count = 0; count < fileWidth; count++)
            {
                this.streamData.Write("_");
            }

            this.streamData.WriteLine();
        }

        /// <summary>
        /// This method writes the faults to text file.
        /// </summary>
        /// <param name="protocol">Network Protocol.</param>
        /// <param name="device">Network Device.</param>
        /// <param name="faultType">Faults Type.</param>
        private void WriteFaults(NetworkProtocol protocol, IDevice device, FaultType faultType)
        {
            // Blank line before each table, and the only output when the selected list is empty.
            this.streamData.WriteLine();

            IFault[] faults = null;

            if (faultType == FaultType.Active)
            {
                // The device's faults are read from the model again rather than taken from the
                // caller.
                faults = this.faultModel.GetFaults(device).ActiveFaults;
            }
            else if (faultType == FaultType.InActive)
            {
                faults = this.faultModel.GetFaults(device).InactiveFaults;
            }

            // Header and rows are written only for a non-empty list.
            if (faults.Length > 0)
            {
                if (faultType == FaultType.Active)
                {
                    this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrActiveFaults));
                }
                else
                {
                    this.streamData.WriteLine(LocaleManager.GetString(ResourceKey.FrInactiveFaults));
                }

                this.streamData.WriteLine();

                // SPN
                if (protocol == NetworkProtocol.J1939)
                {
                    // J1939 tables have one source column (SPN); J1708 tables have two (PID and
                    // SID). FMI, Count and description follow in both.
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrSpn));
                }

                // PID and SID
                else if (protocol == NetworkProtocol.J1708)
                {
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrPid));
                    this.streamData.Write(tabSeparator);
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrSid));
                }

                // FMI, Count and Description.
                this.streamData.Write(tabSeparator);
                this.streamData.Write(LocaleManager.GetString(ResourceKey.FrFmi));
                this.streamData.Write(tabSeparator);
                this.streamData.Write(LocaleManager.GetString(ResourceKey.FrCount));
                this.streamData.Write(tabSeparator);

                // The description heading depends on the protocol. A protocol that is neither
                // J1939 nor J1708 would get only the FMI and Count headings.
                if (protocol == NetworkProtocol.J1939)
                {
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrJ1939Description));
                }
                else if (protocol == NetworkProtocol.J1708)
                {
                    this.streamData.Write(LocaleManager.GetString(ResourceKey.FrJ1708Description));
                }

                this.streamData.WriteLine();

                // Process the faults.
                for (int faultCount = 0; faultCount < faults.Length; faultCount++)
                {
                    // Each row is built in its own StringBuilder that starts with a line break and
                    // the indent. The description wrap measures this builder, so these leading
                    // characters enter the startIndex calculation below.
                    StringBuilder faultInfo = new StringBuilder();
                    faultInfo.AppendLine();
                    faultInfo.Append(tabSeparator);

                    // J1939 Protocol.
                    if (protocol == NetworkProtocol.J1939)
                    {
                        // For J1939 the fault's Source is printed as the SPN, padded to the SPN
                        // heading width.
                        faultInfo.Append(faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                        this.MoveNextColumn(faultInfo, ResourceKey.FrSpn, faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                    }

                    // J1708 Protocol.
                    else
                    {
                        // PID information
                        if (faults[faultCount].SourceType != FaultSource.Pid)
                        {
                            faultInfo.Append(LocaleManager.GetString(ResourceKey.FvNA));
                            this.MoveNextColumn(faultInfo, ResourceKey.FrPid, LocaleManager.GetString(ResourceKey.FvNA));
                        }
                        else
                        {
                            faultInfo.Append(faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                            this.MoveNextColumn(faultInfo, ResourceKey.FrPid, faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                        }

                        // SID information.
                        if (faults[faultCount].SourceType != FaultSource.Sid)
                        {
                            faultInfo.Append(LocaleManager.GetString(ResourceKey.FvNA));
                            this.MoveNextColumn(faultInfo, ResourceKey.FrSid, LocaleManager.GetString(ResourceKey.FvNA));
                        }
                        else
                        {
                            faultInfo.Append(faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                            this.MoveNextColumn(faultInfo, ResourceKey.FrSid, faults[faultCount].Source.ToString(CultureInfo.CurrentCulture));
                        }
                    }

                    // FMI and Count.
                    faultInfo.Append(faults[faultCount].FailureMode.ToString(CultureInfo.CurrentCulture));
                    // FMI and occurrence count are padded to their headings, so the description
                    // starts at the column shown under the description heading.
                    this.MoveNextColumn(faultInfo, ResourceKey.FrFmi, faults[faultCount].FailureMode.ToString(CultureInfo.CurrentCulture));
                    faultInfo.Append(faults[faultCount].OccurrenceCount.ToString(CultureInfo.CurrentCulture));
                    this.MoveNextColumn(faultInfo, ResourceKey.FrCount, faults[faultCount].OccurrenceCount.ToString(CultureInfo.CurrentCulture));

                    // startIndex is two characters more than the indent of the description
                    // column, the length of the leading line break on Windows ("\r\n"), on every
                    // platform. With column labels of 3, 3 and 5 characters for SPN, FMI and
                    // Count, the visible width is 4 + 7 + 7 + 9 = 27, startIndex is 29 and
                    // wrapLength is 80 - 29 = 51.
                    int startIndex = faultInfo.Length - Environment.NewLine.Length + 2;

                    // After appending the Column info faultInfo.Length is engual to the tabCount here, So for the seceond line we will insert the tab with length 
                    // starting from 0 to startIndex(The total length of appended information initially).
                    string faultDescription = string.Empty;

                    // J1939
                    if (protocol == NetworkProtocol.J1939)
                    {
                        string sourceDescription = LocaleManager.GetSPNDescription(faults[faultCount].Source);

                        // Unknown Parameter
                        if (sourceDescription.Length == 0)
                        {
                            sourceDescription = LocaleManager.GetString(ResourceKey.FvUnknownParameter);
                        }

                        faultDescription = sourceDescription + " - ";

                        sourceDescription = LocaleManager.GetJ1939FMIDescription(faults[faultCount].FailureMode);

                        if (sourceDescription.Length == 0)
                        {
                            sourceDescription = LocaleManager.GetString(ResourceKey.FvUnknownFmi);
                        }

                        faultDescription = faultDescription + sourceDescription;
                    }
                    
                    // J1708
                    else
                    {
                        string sourceDescription = string.Empty;

                        // PID description
                        if (faults[faultCount].SourceType == FaultSource.Pid)
                        {
                            // The PID description needs only the source number, while the SID
                            // lookup also takes the device address. A source type that is neither
                            // PID nor SID leaves the text empty, so it becomes the
                            // unknown-parameter text.
                            sourceDescription = LocaleManager.GetPIDDescription(faults[faultCount].Source);
                        }
                        
                        // SID Description
                        else if (faults[faultCount].SourceType == FaultSource.Sid)
                        {
                            sourceDescription = LocaleManager.GetSIDDescription(device.Address, faults[faultCount].Source);
                        }

                        if (sourceDescription.Length == 0)
                        {
                            sourceDescription = LocaleManager.GetString(ResourceKey.FvUnknownParameter);
                        }

                        faultDescription = sourceDescription + " - ";

                        // The FMI text uses the J1708 table here and the J1939 table in the branch
                        // above.
                        sourceDescription = LocaleManager.Get1708FMIDescription(faults[faultCount].FailureMode);

                        if (sourceDescription.Length == 0)
                        {
                            sourceDescription = LocaleManager.GetString(ResourceKey.FvUnknownFmi);
                        }

                        faultDescription = faultDescription + sourceDescription;
                    }

                    // The Description could be more than 80 bits. If the description length is more then we should wrap the text to next line.
                    int wrapLength = fileWidth - startIndex;
                    // Only a description strictly shorter than the room is appended unwrapped; one
                    // of exactly wrapLength characters goes through the wrapping path.
                    if (faultDescription.Length < wrapLength)
                    {
                        faultInfo.Append(faultDescription);
                    }
                    else
                    {
                        string whiteSpace = " ";
                        string temp = string.Empty;
                        char[] whiteSpaceSep = whiteSpace.ToCharArray();
                        // Splitting on single spaces turns a run of spaces into empty words, and
                        // each of these still adds one space when packed.
                        string[] descriptionWords = faultDescription.Split(whiteSpaceSep);
                        uint index = 0;
                        while (index < descriptionWords.Length)
                        {
                            int descriptionCount = 0;
                            temp = string.Empty;
                            // Packs whole words into one line while the count plus the next word
                            // fits. A space follows each word unless the line is then exactly
                            // full. For example, with wrapLength 51, a count of 46 and a
                            // 5-character word reach exactly 51, so no space is added and the line
                            // closes.
                            while ((index < descriptionWords.Length) && ((descriptionCount + descriptionWords[index].Length) <= wrapLength))
                            {
                                temp = temp + descriptionWords[index];
                                descriptionCount = descriptionCount + descriptionWords[index].Length;
                                if (descriptionCount != wrapLength)
                                {
                                    temp = temp + " ";
                                    descriptionCount++;
                                }

                                index++;
                            }

                            // A word longer than a whole line goes on a line of its own.
                            if (descriptionCount == 0 && index < descriptionWords.Length)
                            {
                                temp = descriptionWords[index];
                                descriptionCount = temp.Length;
                                index++;
                            }

                            // Pads the line to exactly wrapLength so every wrapped line has the
                            // same width. A single overlong word gives a negative count and gets
                            // no padding.
                            for (int count = 0; count < wrapLength - descriptionCount; count++)
                            {
                                temp = temp + " ";
                            }

                            faultInfo.Append(temp);
                            // Continuation lines are started only while words remain. They are
                            // indented by startIndex - 2 spaces, the visible width of the columns
                            // (27 in the example above), so that the text continues under the
                            // description column.
                            if (index < descriptionWords.Length)
                            {
                                faultInfo.AppendLine();
                                for (int count = 0; count < startIndex - 2; count++)
                                {
                                    faultInfo.Append(' ');
                                }
                            }
                        }
                    }
                    
                    // The finished row, wrapped lines included, is written in one call; the
                    // WriteLine ends its last line.
                    this.streamData.Write(faultInfo);
                    this.streamData.WriteLine();
                }

                // Blank line after the last row of the table.
                this.streamData.WriteLine();
            }
        }
        
        #endregion

        /// <summary>
        /// Gets the text file data.
        /// </summary>
        /// <returns>
        /// Returns the Device information.
        /// </returns>
        public StringWriter GetData()
        {
            // The writer handed out by an earlier call is disposed here, so a caller must be done
            // with a previous result before calling GetData again.
            if (this.streamData != null)
            {
                this.streamData.Dispose();
            }

            // Every private writer method writes to this field, so they must run only after this
            // line; before the first GetData call the field is null.
            this.streamData = new StringWriter();

            // Assemble Header information
            this.streamData.Write(this.GetHeaderInfo());

            // J1939 faults
            this.streamData.WriteLine();
            // J1939 is always written first, then three line breaks, then J1708. An error in one
            // protocol does not stop the other section, because each StreamFaultsInformation call
            // catches its own exceptions.
            this.StreamFaultsInformation(NetworkProtocol.J1939);

            // J1708 faults
            this.streamData.WriteLine();
            this.streamData.WriteLine();
            this.streamData.WriteLine();
            this.StreamFaultsInformation(NetworkProtocol.J1708);

            // The returned writer is the one held in streamData, so disposing this formatter
            // closes it; the caller must not keep using it after Dispose.
            return this.streamData;
        }

        /// <summary>
        /// Disposes the resources.
        /// </summary>
        public void Dispose()
        {
            // Suppresses finalization because the explicit dispose has already released the
            // writer.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// It disposes the resources explicity.
        /// </summary>
        /// <param name="disposing">Disposing the resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The isDisposed flag makes repeated Dispose calls do nothing more.
            if (!this.isDisposed)
            {
                // The writer is closed only on the explicit path. The finalizer passes false and
                // leaves managed objects alone, since they may already have been finalized.
                if (disposing && this.streamData != null)
                {
                    this.streamData.Close();
                }
            }

            // Set on both paths, so a finalizer run after a partial dispose also does nothing
            // more.
            this.isDisposed = true;
        }

        /// <summary>
        /// Disposes the resources.
        /// </summary>
        ~TextFormatter()
        {
            // The finalizer passes false, so the writer is not touched.
            this.Dispose(false);
        }
    }     
}
