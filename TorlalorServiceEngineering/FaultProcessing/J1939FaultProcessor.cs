/*
 * Reads and resets J1939 fault codes and lamp states for the devices on one adapter, and reports
 * them through the base processor's events. A full read finds device addresses through the device
 * detector and reads each device on its own thread-pool work item through the fault component. It
 * waits for every work item to signal before it raises completion and reopens the shared
 * faultReadingEvent gate. A reset walks a list of addresses, asks each device to clear its
 * inactive faults and reports a result per device. A second path driven by packets from an
 * IJ1939Network decodes DM1, DM2, speed and acknowledgement packets from raw bytes into faults,
 * lamp states and reset results. Several pieces of shared state have their own locks, and state
 * changes made here go through CurrentState so that each change raises a state event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Torlalor.ServiceEngineering.NetworkCommunication;
using NetComm = Torlalor.ServiceEngineering.NetworkCommunication;
using PclWrap = PCLConnectionWrapper;
using FCWrap = FaultComponentWrapper;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// J1939 form of FaultProcessor: it fills the inherited faultSystem, resetDevices and
    /// faultDataLock and raises the base events, and it keeps its own per-address DM1, DM2 and
    /// speed bookkeeping.
    /// </summary>
    internal class J1939FaultProcessor : FaultProcessor
    {
        #region Private Data

        #region Constants

        /// <summary>
        /// App-settings key read once in the constructor; its value becomes the timeout handed to
        /// each MessageTimer that RequestInactiveFaults starts.
        /// </summary>
        private const string keyMessageTimeout = "J1939MessageTimeout";
        /// <summary>
        /// Suffixes appended to the driver prefix to form per-driver settings keys; for a prefix
        /// "abc" the keys are "abc_Timeout", "abc_MessageTimeout" and "abc_MessageRetryCount".
        /// </summary>
        private const string keyTimeoutPostFix = "_Timeout";
        private const string keyMessageTimeoutPostFix = "_MessageTimeout";
        private const string keyRetryCountPostFix = "_MessageRetryCount";

        /// <summary>
        /// Parameter group numbers that OnPacketReceived switches on and that SendRequest places in
        /// the first three data bytes of a request packet.
        /// </summary>
        private const uint pgnDM1 = 0xFECA;
        /// <summary>
        /// PGN of the request packet itself; the PGN being asked for travels in that packet's data,
        /// not in its header.
        /// </summary>
        private const uint pgnRequest = 0xEA00;
        private const uint pgnDM3 = 0xFECC;
        private const uint pgnDM2 = 0xFECB;
        /// <summary>
        /// Acknowledgement PGN; ProcessACK only acts when the acknowledged PGN inside the data
        /// equals pgnDM3.
        /// </summary>
        private const uint pgnACK = 0xE800;
        /// <summary>
        /// Engine speed is decoded from this PGN by ParseEEC1Packet and vehicle speed from the next
        /// one by ParseCCVSPacket.
        /// </summary>
        private const uint pgnEngineSpeed = 0xF004;
        private const uint pgnVehicleSpeed = 0xFEF1;
        /// <summary>
        /// Scale factors applied to the raw 16-bit count: 0.125 rpm per bit, so 8000 counts give
        /// 1000 rpm, and 1/256 km/h per bit, so 0x5000 counts give 80 km/h.
        /// </summary>
        private const double rpmPerBitGainEngineSpeed = 0.125;
        private const double kphPerBitGainVehicleSpeed = 0.00390625;
        /// <summary>
        /// Keeps the top three bits of the third DTC byte; shifted left by shiftSpnMSB (11) they
        /// land in bits 16 to 18 of the SPN, so 0xE0 becomes 0x70000.
        /// </summary>
        private const uint spnMask = 0xE0;

        /// <summary>
        /// Shift amounts used to assemble the SPN and the acknowledged PGN from little-endian data
        /// bytes; shiftSpnSecondByte also moves the high speed byte and the middle request byte.
        /// </summary>
        private const int shiftSpnMSB = 0x0B;
        private const int shiftSpnSecondByte = 0x08;
        private const int shiftAckPgnMSB = 0x10;
        private const int shiftAckPgnSecondByte = 0x08;
        /// <summary>
        /// Filler for the five unused data bytes of a request packet.
        /// </summary>
        private const int reserved = 0xFF;

        private const int pgnLSBMask = 0xFF;
        /// <summary>
        /// Priority written into every request packet built by SendRequest.
        /// </summary>
        private const uint requestPGNPriority = 6;
        /// <summary>
        /// Bytes per DTC in DM1 and DM2 data: SPN low byte, SPN middle byte, SPN high bits with
        /// failure mode, and occurrence count.
        /// </summary>
        private const int faultLength = 4;
        private const int ack = 0;
        /// <summary>
        /// Lamp bit fields shared by data bytes 0 and 1 of DM1 and DM2: protect lamp in bits 0-1,
        /// amber in bits 2-3, red stop in bits 4-5 and malfunction indicator in bits 6-7.
        /// </summary>
        private const uint redStopLampMask = 0x30;
        private const uint amberWarningLampMask = 0xC;
        private const uint protectLampMask = 0x3;
        private const uint malfunctionIndicatorMask = 0xC0;
        /// <summary>
        /// The failure mode is the low five bits of the third DTC byte, and the occurrence count is
        /// the low seven bits of the fourth.
        /// </summary>
        private const uint failureModeMask = 0x1F;
        private const uint occurrenceCountMask = 0x7F;
        private const int malfunctionIndicatorShift = 0x06;
        private const int redStopLampShift = 0x04;
        private const int amberWarningLampShift = 0x02;
        /// <summary>
        /// Millisecond limits for the WaitOne calls in Reset and RequestInactiveFaults: ten seconds
        /// each.
        /// </summary>
        private const int networkCloseEventTimeout = 10000;
        private const int vehicleSpeedEventTimeout = 10000;
        private const int engineSpeedEventTimeout = 10000;

        /// <summary>
        /// Fallbacks used when a setting is zero or absent; defaultMessageTimeout also covers
        /// negative and unparsable values.
        /// </summary>
        private const long defaultMessageTimeout = 1500;
        private const ulong defaultPCLDetectDeviceTimeout = 5000;
        private const ulong defaultPCLReadMessageTimeout = 2000;
        private const ulong defaultPCLRetryCount = 1;
        /// <summary>
        /// Destination address that makes SendRequest mark a request as a broadcast.
        /// </summary>
        private const int broadcastAddress = 0xFF;
        private const uint sourceAddress = 0xF9;

        #endregion

        #region Private Structures And Enumerations

        /// <summary>
        /// ACK structure
        /// </summary>
        private struct Acknowledgement
        {
            /// <summary>
            /// Address
            /// </summary>
            public uint Address;

            /// <summary>
            /// Control byte
            /// </summary>
            public uint ControlByte;

            /// <summary>
            /// PGN
            /// </summary>
            public uint PGN;
      }

        /// <summary>
        /// DM2 read status enum
        /// </summary>
        private enum DM2ReadStatus
            {
            /// <summary>
            /// Device requested DM2
            /// </summary>
            Requested,

            /// <summary>
            /// DM2 Read complete for device
            /// </summary>
            Complete,

            /// <summary>
            /// DM2 read timedout.
            /// </summary>
            TimeOut
            }

        /// <summary>
        /// Thread status enum
        /// </summary>
        private enum ThreadStatus
        {
            /// <summary>
            /// Thread is running
            /// </summary>
            ThreadRunning,

            /// <summary>
            /// Thread had exception
            /// </summary>
            ThreadException,

            /// <summary>
            /// Thread is closed
            /// </summary>
            ThreadClosed
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Signature that matches the parameter list of J1939DeviceDetector.GetDeviceInfo: ECU
        /// address, device ID, driver prefix, read timeout and retry count.
        /// </summary>
        private delegate void PCLDetectDeviceDelegate(int ecuAddress, int deviceID, string driverPrefix,
                                                      int pclReadMessageTimeout, int pclRetryCount);

        #endregion

        #region Data Members

        /// <summary>
        /// Network
        /// </summary>
        private IJ1939Network network;

        /// <summary>
        /// PCL detect device wrapper instance
        /// </summary>
        private PclWrap.J1939DeviceDetector j1939DeviceDetector;

        /// <summary>
        /// Fault component wrapper instance
        /// </summary>
        private FCWrap.IFaultComponent faultComponent;

        /// <summary>
        /// List of devices from which DM1 is received
        /// </summary>
        private List<uint> receivedDM1;

        /// <summary>
        /// List of detected engine speeds.
        /// </summary>
        private Dictionary<uint, double> engineSpeed;

        /// <summary>
        /// List of detected vehicle speeds.
        /// </summary>
        private Dictionary<uint, double> vehicleSpeed;

        /// <summary>
        /// Callback timer for checking read completion.
        /// </summary>
        private Timer activityStatusCheckTimer;

        /// <summary>
        /// DM2 read status of the device.
        /// </summary>
        private Dictionary<uint, DM2ReadStatus> deviceDM2ReadStatus;

        /// <summary>
        /// DM2 read status lock
        /// </summary>
        private object deviceDM2ReadStatusLock;

        /// <summary>
        /// DM1 status check lock
        /// </summary>
        private object dm1StatusCheckLock;

        /// <summary>
        /// Manual event for network closed.
        /// </summary>
        private ManualResetEvent networkCloseEvent;

        /// <summary>
        /// Manual event for vehicle speed packet parsing.
        /// </summary>
        private ManualResetEvent vehicleSpeedPacketParsingEvent;

        /// <summary>
        /// Manual event for Engine speed packet parsing.
        /// </summary>
        private ManualResetEvent engineSpeedPacketParsingEvent;


        /// <summary>
        /// Current Model State
        /// </summary>
        protected FaultModelState state;

        /// <summary>
        /// State lock
        /// </summary>
        protected object stateLock;

        /// <summary>
        /// Message timeout
        /// </summary>
        private long messageTimeout;

        /// <summary>
        /// PCL Connection lock
        /// </summary>
        private object pclConnectionLock;

        /// <summary>
        /// Update status lock
        /// </summary>
        private object updateStatusLock;

        /// <summary>
        /// Manual reset events
        /// </summary>
        private ManualResetEvent[] pclManualEvents;

        /// <summary>
        /// Status of MIL
        /// </summary>
        LampStatus[,] MILStatus = { { LampStatus.Off,       LampStatus.Off,         LampStatus.ClassCDTC,   LampStatus.Off },
                                     { LampStatus.SlowFlash, LampStatus.FastFlash,   LampStatus.ClassCDTC,   LampStatus.On },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved }};

        /// <summary>
        /// Status of RSL
        /// </summary>
        LampStatus[,] RSLStatus = { { LampStatus.Off,       LampStatus.Off,         LampStatus.Reserved,    LampStatus.Off },
                                     { LampStatus.SlowFlash, LampStatus.FastFlash,   LampStatus.Reserved,    LampStatus.On },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved }};

        /// <summary>
        /// Status of AWL
        /// </summary>
        LampStatus[,] AWLStatus = { { LampStatus.Off,       LampStatus.Off,         LampStatus.Reserved,    LampStatus.Off },
                                     { LampStatus.SlowFlash, LampStatus.FastFlash,   LampStatus.Reserved,    LampStatus.On },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved }};

        /// <summary>
        /// Status of PL
        /// </summary>
        LampStatus[,] PLStatus = { { LampStatus.Off,       LampStatus.Off,         LampStatus.Reserved,    LampStatus.Off },
                                     { LampStatus.SlowFlash, LampStatus.FastFlash,   LampStatus.Reserved,    LampStatus.On },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved },
                                     { LampStatus.Reserved,  LampStatus.Reserved,    LampStatus.Reserved,    LampStatus.Reserved }};
        #endregion

        #endregion

        #region Construction And Initialization

        /// <summary>
        /// Builds the locks, collections and unsignaled events and leaves the processor in the
        /// Initialized state; network is not assigned here, so the packet-driven methods need it
        /// set before they run.
        /// </summary>
        internal J1939FaultProcessor(IVendorDevice adapter, PclWrap.J1939DeviceDetector j1939DeviceDetector,
                                     FCWrap.IFaultComponent faultComponent)
            : base()
        {
            // All three events start unsignaled, so the first WaitOne on each blocks until a
            // packet or its timeout.
            networkCloseEvent = new ManualResetEvent(false);
            vehicleSpeedPacketParsingEvent = new ManualResetEvent(false);
            engineSpeedPacketParsingEvent = new ManualResetEvent(false);

            Utils.Log(LogCategory.FaultModel_FaultModel,
                      "[Begin] - Constructing J1939FaultProcessor, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            this.adapter = adapter;
            this.j1939DeviceDetector = j1939DeviceDetector;
            this.faultComponent = faultComponent;
            this.faultSystem = new Dictionary<uint, DeviceFaultPair>();
            this.faultDataLock = new object();
            deviceDM2ReadStatusLock = new object();
            dm1StatusCheckLock = new object();
            // stateLock has to exist before the CurrentState assignment below, because the setter
            // locks on it and raises a state event.
            stateLock = new object();
            deviceDM2ReadStatus = new Dictionary<uint, DM2ReadStatus>();
            receivedDM1 = new List<uint>();
            this.resetDevices = new List<uint>();
            this.engineSpeed = new Dictionary<uint, double>();
            this.vehicleSpeed = new Dictionary<uint, double>();

            // The inherited state starts at its default, so this assignment raises a state-changed
            // event only if that default differs from Initialized.
            this.CurrentState = FaultModelState.Initialized;
            pclConnectionLock = new object();
            updateStatusLock = new object();

            try
            {
                // A missing key makes Get return null and Convert.ToInt64 of a null string return
                // 0; a non-numeric value throws and the catch turns it into 0 as well.
                messageTimeout = Convert.ToInt64(System.Configuration.ConfigurationManager.AppSettings.Get(keyMessageTimeout));
            }
            catch
            {
                messageTimeout = 0;
            }

            // Zero and negative values both select the 1500 default, so messageTimeout is always
            // positive after construction.
            if ( 0 >= messageTimeout )
            {
                messageTimeout = defaultMessageTimeout;
            }
        }
        #endregion

        #region Event Handling

        /// <summary>
        /// Method to get PCL response paramters
        /// </summary>
        /// <param name="pclReadMessageTimeout">Read message timeout</param>
        /// <param name="pclRetryCount">Retry count</param>
        /// <param name="driverPrefix">Driver name</param>
        private void GetPCLResponseParameters(ref ulong pclReadMessageTimeout, ref ulong pclRetryCount,
                                              string driverPrefix)
        {
            // Fills both ref parameters from settings keyed by driver prefix; a missing key
            // converts to 0 and is replaced by a default, while a non-numeric or negative value
            // throws a FormatException or OverflowException to the caller.
            pclReadMessageTimeout = Convert.ToUInt64(System.Configuration.ConfigurationManager.AppSettings.Get(driverPrefix+keyMessageTimeoutPostFix));

            // For example, with "abc_MessageTimeout" absent the read timeout becomes 2000, and
            // with "abc_MessageRetryCount" set to 0 or absent the retry count becomes 1.
            if (0 == pclReadMessageTimeout)
            {
                pclReadMessageTimeout = defaultPCLReadMessageTimeout;
            }

            pclRetryCount = Convert.ToUInt64(System.Configuration.ConfigurationManager.AppSettings.Get(driverPrefix+keyRetryCountPostFix));

            if (0 == pclRetryCount)
            {
                pclRetryCount = defaultPCLRetryCount;
            }
        }


        /// <summary>
        /// Event handler for packet received
        /// </summary>
        /// <param name="sender">The object raised the event</param>
        /// <param name="eventArgs">Event argument that holds the packet received </param>
        private void OnPacketReceived(object sender, J1939PacketReceivedEventArgs eventArgs)
        {
            // Runs on whatever thread the network raises PacketReceivedEvent on, so every handler
            // reached from here may run at the same time as the read and reset methods.
            Utils.Log(LogCategory.FaultModel_Read, "[Begin] - J1939 OnPacketReceived, Thread ID = {0}, {1}",
                      Thread.CurrentThread.ManagedThreadId.ToString(), eventArgs.Packet);

            try
            {
                NetComm.IJ1939Packet packet = eventArgs.Packet;

                // Packets with any PGN not listed fall through the switch and are ignored.
                switch ( packet.Pgn )
                {
                    case pgnDM1:
                        ProcessDM1(packet);
                        break;

                    case pgnDM2:
                        ProcessDM2(packet);
                        break;

                    case pgnEngineSpeed:
                        ParseEEC1Packet(packet);
                        break;

                    case pgnVehicleSpeed:
                        ParseCCVSPacket(packet);
                        break;

                    case pgnACK:
                        ProcessACK(packet);
                        break;
                }
             }
            catch ( Exception e )
            {
                // Decode errors, such as data shorter than the indexes the parsers read, are
                // logged here and go no further, so one bad packet does not stop later packets
                // from being handled.
                Utils.TryLog(LogCategory.FaultModel_FaultModel, e);
            }

            Utils.Log(LogCategory.FaultModel_Read, "[End] - J1939 OnPacketReceived, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Event handler for device detection started
        /// </summary>
        /// <param name="sender">The object raised the event</param>
        /// <param name="args">Event argument raised</param>
        private void OnDeviceDetectionStarted(object sender, EventArgs args)
        {
            Utils.Log(LogCategory.FaultModel_Read, "[Begin] - J1939 OnDeviceDetectionStarted, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            // Forwards the network's detection-start notification as the base event, tagged with
            // the J1939 protocol.
            RaiseDeviceDetectionStarted(NetworkProtocol.J1939);

            Utils.Log(LogCategory.FaultModel_Read, "[End] - J1939 OnDeviceDetectionStarted, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Event handler for device dtection ended
        /// </summary>
        /// <param name="sender">The object raised the event</param>
        /// <param name="args">Event argument raised</param>
        private void OnDeviceDetectionEnd(object sender, EventArgs args)
        {
            Utils.Log(LogCategory.FaultModel_Read, "[Begin] - J1939 OnDeviceDetectionEnd, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            RaiseDeviceDetectionEnd(NetworkProtocol.J1939);

            Utils.Log(LogCategory.FaultModel_Read, "[End] - J1939 OnDeviceDetectionEnd, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Event handler for device detected
        /// </summary>
        /// <param name="sender">The object raised the event</param>
        /// <param name="eventArgs">Event argument raised</param>
        private void OnDeviceDetected(object sender, DeviceDetectedEventArgs eventArgs)
        {
            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 OnDeviceDetected, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            // Registers the detected device, publishes its current faults and then asks it for its
            // inactive faults, in that order, so the first DM2 update finds an entry already
            // present.
            NetComm.IDevice device = eventArgs.Device;

            // UpdateData is relied on to store an entry for device.Address, because the indexer
            // below needs that entry.
            UpdateData(CreateDevice(device));
            IFaults deviceFaults = null;
            NetComm.IDevice deviceDetails = null;
            // The fault set is cloned under faultDataLock so the event subscribers receive a
            // snapshot that later updates on other threads cannot change.
            lock ( faultDataLock )
            {
                deviceFaults = (IFaults)faultSystem[device.Address].Faults.Clone();
                deviceDetails = faultSystem[device.Address].Device;
            }
            RaiseFaultUpdateEvent(deviceDetails, deviceFaults);

            // Sends the DM2 request and starts that device's response timer; a network failure
            // there is handled inside RequestInactiveFaults.
            RequestInactiveFaults(device.Address);
            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 OnDeviceDetected, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Event handler for network error
        /// </summary>
        /// <param name="sender">The object raised the event</param>
        /// <param name="ea">Thread exception event argument</param>
        private void OnNetworkError(object sender, ThreadExceptionEventArgs ea)
        {
            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 OnNetworkError, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            // Stops and drops the activity timer first, so ReadStatusCheckCallback and
            // OnFaultResetCompleteCallback find it null and skip their completion work.
            if(this.activityStatusCheckTimer != null)
            {
                activityStatusCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                activityStatusCheckTimer.Dispose();
                activityStatusCheckTimer = null;
            }

            // Cleanup depends on the operation in progress: a read loses its partial results, and
            // a reset loses its pending devices and cached speeds.
            if(FaultModelState.ReadingFaults == CurrentState)
            {
                // A detection timeout still leaves the processor Ready for another read, while any
                // other network error sends it back to Initialized.
                if(ea.Exception is DetectionTimedOutException)
                {
                CurrentState = FaultModelState.Ready;
                    }
                else
                {
                      CurrentState = FaultModelState.Initialized;
                }

                this.faultSystem.Clear();
                this.deviceDM2ReadStatus.Clear();
                this.receivedDM1.Clear();
            }
            else if(FaultModelState.ResettingInactiveFaults == CurrentState)
            {
                CurrentState = FaultModelState.Ready;
                this.resetDevices.Clear();
                this.engineSpeed.Clear();
                this.vehicleSpeed.Clear();
            }

            // The error is reported in every state, including when no read or reset was in
            // progress.
            RaiseErrorEvent(NetworkProtocol.J1939, ea.Exception);

            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 OnNetworkError, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }


        /// <summary>
        /// Closes the PCL connection of the given device on the network.
        /// </summary>
        /// <param name="j1939DeviceInfo">device info corresponding to the device </param>
        private void closePCLConnection (PclWrap.J1939DeviceInfo j1939DeviceInfo)
        {
            try
            {
                // Called after each per-device read, including reads that failed partway, so that
                // connection is released either way.
                this.j1939DeviceDetector.ClosePCLConnection(j1939DeviceInfo.GetPCLConnection());
            }
            catch(Exception)
            {
                //Any exception at this point should be silently discarded
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Serializes calls into the device detector on pclConnectionLock and passes the connection
        /// settings through unchanged; the result can be null and callers must check.
        /// </summary>
        private PclWrap.J1939DeviceInfo GetDeviceInfo(ConnectionInfo connectionInfo)
        {
            PclWrap.J1939DeviceInfo devInfo = null;

            lock(this.pclConnectionLock)
            {
                // The read timeout and retry count here come from the driver settings through
                // GetPCLResponseParameters, not from the DM2 messageTimeout.
                devInfo = this.j1939DeviceDetector.GetDeviceInfo(connectionInfo.EcuAddress, connectionInfo.DeviceID, connectionInfo.DriverPrefix, connectionInfo.PclReadMessageTimeout,
                                                                 connectionInfo.PclRetryCount);
            }

            return devInfo;
        }

        /// <summary>
        /// Method to execute fault reading for a device
        /// </summary>
        /// <param name="connectionInfoObj">Connection info object</param>
        private void ExecuteFaultReading(Object connectionInfoObj)
        {
            // Thread-pool body for one device in a full read: it connects, reads faults and lamps,
            // publishes them, closes the connection and signals its event; InternalReadFaults is
            // blocked in WaitAll until each of these runs its final Set.
            ConnectionInfo connectionInfo = connectionInfoObj as ConnectionInfo;
            IFaults deviceFaults = null;
            List<IFault> activeFaultModelList = null;
            List<IFault> totalFaultModelList = null;
            List<IFault> inActiveFaultModelList = null;
            NetComm.Device device = null;
            Dictionary<LampType, LampStatus> lampStatusDictionary = null;
            PclWrap.J1939DeviceInfo j1939DeviceInfo = null;
            try
            {
                deviceFaults = new Faults();
                activeFaultModelList = new List<IFault>();
                inActiveFaultModelList = new List<IFault>();
                totalFaultModelList = new List<IFault>();
                device = new NetComm.Device(NetworkProtocol.J1939);
                lampStatusDictionary = new Dictionary<LampType,LampStatus>();

                // The address is set before anything can fail, so even a failed read publishes a
                // device with the right address.
                device.Address = (uint)connectionInfo.EcuAddress;

                // Monitor locks are reentrant, so taking pclConnectionLock here and again inside
                // GetDeviceInfo on the same thread does not block.
                lock(this.pclConnectionLock)
                {
                    j1939DeviceInfo = this.GetDeviceInfo(connectionInfo);

                }
                device.Make = ReplaceInvalidChars(j1939DeviceInfo.GetMake());
                device.Model = ReplaceInvalidChars(j1939DeviceInfo.GetModel());
                device.SerialNumber = ReplaceInvalidChars(j1939DeviceInfo.GetSerialNumber());
                device.Network = NetworkProtocol.J1939;

                // Each of the nested null checks below skips the rest of the read, leaving empty
                // fault lists and no lamp entries for this device.
                if(null != this.faultComponent)
                {
                    FCWrap.IFaultServices faultServices = this.faultComponent.CreateFaultServices(j1939DeviceInfo.GetPCLConnection(), FCWrap.FCProtocolType.PROTOCOL_TYPE_J1939);

                    if(null != faultServices)
                    {
                        // The retry count and read timeout apply to this one fault request.
                        FCWrap.IFaultInfo deviceFault = faultServices.RetrieveFaultsInfo(connectionInfo.PclReadMessageTimeout, connectionInfo.PclRetryCount);

                        if(null != deviceFault)
                        {
                            FCWrap.IFaultList faultList = deviceFault.GetFaultList();
                            if(null != faultList)
                            {
                                // ParseFaultList adds every fault to the total list and also to
                                // exactly one of the active or inactive lists.
                                ParseFaultList(faultList, activeFaultModelList, inActiveFaultModelList, totalFaultModelList);

                                // Lamps are set only when a fault list came back; a device that
                                // returns fault info without a list keeps the default lamp values.
                                deviceFaults.SetLampStatus(LampType.AmberWarningLamp, ConvertFCLampStatusToLampStatus(deviceFault.GetLampStatus(FCWrap.FCLampType.FC_LAMP_TYPE_AWL)));
                                deviceFaults.SetLampStatus(LampType.MalfunctionIndicatorLamp, ConvertFCLampStatusToLampStatus(deviceFault.GetLampStatus(FCWrap.FCLampType.FC_LAMP_TYPE_MIL)));
                                deviceFaults.SetLampStatus(LampType.ProtectLamp, ConvertFCLampStatusToLampStatus(deviceFault.GetLampStatus(FCWrap.FCLampType.FC_LAMP_TYPE_PL)));
                                deviceFaults.SetLampStatus(LampType.RedStopLamp, ConvertFCLampStatusToLampStatus(deviceFault.GetLampStatus(FCWrap.FCLampType.FC_LAMP_TYPE_RSL)));

                                // The same four lamp values are copied into a dictionary because
                                // UpdateData takes lamps in that form, separate from the Faults
                                // object sent in the event.
                                lampStatusDictionary[LampType.AmberWarningLamp] = deviceFaults.GetLampStatus(LampType.AmberWarningLamp);
                                lampStatusDictionary[LampType.MalfunctionIndicatorLamp] = deviceFaults.GetLampStatus(LampType.MalfunctionIndicatorLamp);
                                lampStatusDictionary[LampType.ProtectLamp] = deviceFaults.GetLampStatus(LampType.ProtectLamp);
                                lampStatusDictionary[LampType.RedStopLamp] = deviceFaults.GetLampStatus(LampType.RedStopLamp);

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Runs after the try as well as after a swallowed exception, so each device from
            // detection gets an UpdateData and a fault update event.
            UpdateData(device, totalFaultModelList.ToArray(), lampStatusDictionary);
            deviceFaults.ActiveFaults = activeFaultModelList.ToArray();
            deviceFaults.InactiveFaults = inActiveFaultModelList.ToArray();

            RaiseFaultUpdateEvent(device, deviceFaults);

            // j1939DeviceInfo stays null when GetDeviceInfo failed or returned null, and then
            // there is no connection to close.
            if(null != j1939DeviceInfo)
            {
                this.closePCLConnection(j1939DeviceInfo);
            }

            // This Set is what WaitAll in InternalReadFaults waits for; every path through this
            // method has to reach it, or the read never finishes.
            connectionInfo.ManualEvent.Set();
        }


        /// <summary>
        /// Internal method to read faults
        /// </summary>
        /// <param name="data">Not used</param>
        protected override void InternalReadFaults(object data)
        {
            // The shared faultReadingEvent works as a gate across readers. A read of all networks
            // closes it before the reads start, and WaitOne blocks until another path calls Set.
            ulong pclReadMessageTimeout = 0;
            // Both values are filled by GetPCLResponseParameters before any device is read.
            ulong pclRetryCount = 0;
            // The gate stays closed for the whole read; every path that finishes the read
            // normally, and the outer catch below, calls Set to reopen it.
            FaultProcessor.faultReadingEvent.WaitOne();
            // The driver prefix is the DLL file name up to its first '.', so "abc.dll" gives
            // "abc"; the name must contain a '.', since IndexOf returns -1 otherwise and Substring
            // rejects a negative length.
            string driverPrefix = adapter.Vendor.DLLFileName.Substring(0,adapter.Vendor.DLLFileName.IndexOf('.'));

            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 InternalReadFaults, Thread ID = {0}", Thread.CurrentThread.ManagedThreadId.ToString());
            try
            {
                // State and start events are raised before detection, so listeners see
                // ReadingFaults while the detector scans.
                CurrentState = FaultModelState.ReadingFaults;

                RaiseFaultReadingStartedEvent(NetworkProtocol.J1939);
                RaiseDeviceDetectionStarted(NetworkProtocol.J1939);

                try
                {
                    // Absent or zero detection timeout falls back to 5000; a non-numeric value
                    // throws FormatException, which the inner catches do not handle, so the outer
                    // catch ends the read with Initialized.
                    ulong pclDetectDeviceTimeout = Convert.ToUInt64(System.Configuration.ConfigurationManager.AppSettings.Get(driverPrefix + keyTimeoutPostFix));

                    if(0 == pclDetectDeviceTimeout)
                    {
                        pclDetectDeviceTimeout = defaultPCLDetectDeviceTimeout;
                    }

                    GetPCLResponseParameters(ref pclReadMessageTimeout, ref pclRetryCount, driverPrefix);

                    List<int> deviceList = null;

                    // The detector is loaded for each read and disposed at the end of it, on
                    // success and in both wrapper catches.
                    this.j1939DeviceDetector.Load();

                    // Returns the ECU addresses that answered within the detection timeout; each
                    // address becomes one parallel fault read below.
                    deviceList = this.j1939DeviceDetector.DetectDevice((int)this.adapter.DeviceID, driverPrefix, (int)pclDetectDeviceTimeout);


                    // The events array is created, and waited on, only when devices were found.
                    if(0 < deviceList.Count)
                    {
                        this.pclManualEvents = new ManualResetEvent[deviceList.Count];
                    }

                    // Each device gets its own unsignaled event inside its ConnectionInfo, and its
                    // ExecuteFaultReading call sets that event when done.
                    for(int index=0; index < deviceList.Count; index++)
                    {
                        this.pclManualEvents[index] = new ManualResetEvent(false);

                        ConnectionInfo connectionInfo = new ConnectionInfo(deviceList[index], (int)this.adapter.DeviceID, driverPrefix, (int)pclReadMessageTimeout, (int)pclRetryCount, this.pclManualEvents[index]);

                        // Reads run at the same time on pool threads; the shared detector calls
                        // inside them are serialized by pclConnectionLock.
                        ThreadPool.QueueUserWorkItem(ExecuteFaultReading, connectionInfo);
                    }

                    if(0 < deviceList.Count)
                    {
                        // Blocks until every device read has signaled; the events are then closed,
                        // since this read no longer needs them.
                        WaitHandle.WaitAll(this.pclManualEvents);
                        foreach(ManualResetEvent pclManualEvent in this.pclManualEvents)
                        {
                            pclManualEvent.Close();
                        }
                    }

                    // Ready is set before the end events, so handlers of those events already see
                    // the finished state.
                    CurrentState = FaultModelState.Ready;

                    RaiseDeviceDetectionEnd(NetworkProtocol.J1939);
                    RaiseFaultReadingCompleteEvent(NetworkProtocol.J1939);

                    // Both wrappers are released only after every device read has returned and
                    // closed its connection.
                    faultComponent.DisposeFaultComponent();
                    this.j1939DeviceDetector.DisposeDeviceDetector();

                    FaultProcessor.faultReadingEvent.Set();
                }
                catch (PclWrap.PCLWrapperException wrapperException)
                {
                    // The detector is disposed before the error code is examined, because both
                    // methods called below may throw.
                    this.j1939DeviceDetector.DisposeDeviceDetector();
                    // IsReadingFaultsTimedOut either throws or returns false, so a timeout code
                    // never reaches ProcessWrapperExceptionErrorCode; an exception thrown from
                    // this catch block goes on to the outer catch.
                    if (!IsReadingFaultsTimedOut(wrapperException.getErrorCode()))
                    {
                        // Address 0 is passed because a read has no single target device.
                        ProcessWrapperExceptionErrorCode(wrapperException.getErrorCode(), 0);
                    }
                }
                catch (FCWrap.FCException fcException) 
                {
                    this.j1939DeviceDetector.DisposeDeviceDetector();
                    if (!IsReadingFaultsTimedOut(fcException.getErrorCode()))
                    {
                        ProcessWrapperExceptionErrorCode(fcException.getErrorCode(), 0);
                    }
                }

            }
            catch(Exception e)
            {
                // Any failure that reaches here, including the translated wrapper exceptions,
                // leaves the processor Initialized, reopens the gate for other readers and reports
                // the error.
                Utils.TryLog(LogCategory.FaultModel_FaultModel, e);
                CurrentState = FaultModelState.Initialized;
                FaultProcessor.faultReadingEvent.Set();
                RaiseErrorEvent(NetworkProtocol.J1939, e);
            }

            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 InternalReadFaults, Thread ID = {0}", Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Maps each wrapper lamp value to the matching LampStatus one to one; any value not
        /// listed, such as a new wrapper member, becomes Off.
        /// </summary>
        private LampStatus ConvertFCLampStatusToLampStatus(FCWrap.FCLampStatus fclampStatus)
        {
            LampStatus lampStatus = LampStatus.Off;
            switch(fclampStatus)
            {
                case FCWrap.FCLampStatus.FC_LAMP_CDT:
                {
                    lampStatus = LampStatus.ClassCDTC;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_ERROR:
                {
                    lampStatus = LampStatus.Error;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_FAST_FLASH:
                {
                    lampStatus = LampStatus.FastFlash;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_NOT_AVAILABLE:
                {
                    lampStatus = LampStatus.NotAvailable;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_OFF:
                {
                    lampStatus = LampStatus.Off;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_ON:
                {
                    lampStatus = LampStatus.On;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_RESERVED:
                {
                    lampStatus = LampStatus.Reserved;
                    break;
                }

                case FCWrap.FCLampStatus.FC_LAMP_SLOW_FLASH:
                {
                    lampStatus = LampStatus.SlowFlash;
                    break;
                }

                // This branch keeps the initial Off value.
                default :
                {
                  break;
                }

            }
            return lampStatus;
        }
        /// <summary>
        /// Internal method to reset inactive faults
        /// </summary>
        /// <param name="deviceAddressList">List of device whose faults are to be reset</param>
        protected override void InternalResetFaults(uint[] deviceAddressList, long timeout)
        {
            // Resets the inactive faults of each listed device in turn on this thread, through a
            // fresh fault component per device; results come back per device through
            // RaiseFaultResetUpdateEvent, then one completion event follows.
            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 InternalResetFaults, Thread ID = {0}", Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                ulong pclReadMessageTimeout = 0;
                ulong pclRetryCount = 0;

                // ResettingInactiveFaults is what OnNetworkError checks to drop reset bookkeeping
                // if the network fails during this loop.
                CurrentState = FaultModelState.ResettingInactiveFaults;

                // Same prefix rule as in InternalReadFaults: the DLL name must contain a '.'.
                string driverPrefix = adapter.Vendor.DLLFileName.Substring(0,adapter.Vendor.DLLFileName.IndexOf('.'));

                this.j1939DeviceDetector.Load();

                // Unlike the read path, these values are read inside the outer try, so a bad
                // setting ends the whole reset through the outer catch.
                GetPCLResponseParameters(ref pclReadMessageTimeout, ref pclRetryCount, driverPrefix);

                // A device that throws a code which ProcessWrapperExceptionErrorCode turns into an
                // exception ends the loop, and the addresses after it are not attempted.
                foreach(uint deviceAddress in deviceAddressList)
                {
                    PclWrap.J1939DeviceInfo j1939DeviceInfo = null;
                    bool resetCompleted = false;

                    try
                    {
                        // A null result skips this device without raising any per-device event.
                        j1939DeviceInfo = this.j1939DeviceDetector.GetDeviceInfo((int)deviceAddress, (int)adapter.DeviceID, driverPrefix, (int)pclReadMessageTimeout, (int)pclRetryCount);

                        if ( null != j1939DeviceInfo )
                        {
                            // This replaces the faultComponent field; the instance handed to the
                            // constructor is no longer reachable through it after a reset.
                            this.faultComponent = new FCWrap.FaultComponent();

                            FCWrap.IFaultServices faultServices = this.faultComponent.CreateFaultServices(j1939DeviceInfo.GetPCLConnection(), FCWrap.FCProtocolType.PROTOCOL_TYPE_J1939);
                           
                            if(null != faultServices)
                            {
                                // A false return, or no fault services at all, raises no event
                                // here and leaves the address in resetDevices.
                                resetCompleted = faultServices.ResetAllInactiveFaults();
                            }

                            if(resetCompleted)
                            {
                                RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, true, ResetErrorCode.None);
                                // Removing the address marks this device as answered, so later
                                // bookkeeping does not report it again.
                                this.resetDevices.Remove(deviceAddress);
                            }
                            // The fault component is disposed and the connection closed before
                            // moving on, so each device uses its own connection.
                            this.faultComponent.DisposeFaultComponent();
                            this.j1939DeviceDetector.ClosePCLConnection(j1939DeviceInfo.GetPCLConnection());
                        }
                    }
                    catch (PclWrap.PCLWrapperException wrapperException)
                    {
                        // The same cleanup as on success runs before the error code is classified,
                        // since classification may throw.
                        if(null != this.faultComponent)
                        {
                           this.faultComponent.DisposeFaultComponent();
                        }
                        if(null != j1939DeviceInfo)
                        {
                            this.j1939DeviceDetector.ClosePCLConnection(j1939DeviceInfo.GetPCLConnection());
                        }

                        // Timeout codes are reported as NoResponse for this device and the loop
                        // continues; other codes go to the shared classifier.
                        if(!IsResetFaultTimedOut(wrapperException.getErrorCode(), deviceAddress))
                        {
                            ProcessWrapperExceptionErrorCode(wrapperException.getErrorCode(), deviceAddress);
                        }
                    }
                    catch (FCWrap.FCException fcException)
                    {
                        if(null != this.faultComponent)
                        {
                           this.faultComponent.DisposeFaultComponent();
                        }
                        if(null != j1939DeviceInfo)
                        {
                            this.j1939DeviceDetector.ClosePCLConnection(j1939DeviceInfo.GetPCLConnection());
                        }

                        if(!IsResetFaultTimedOut(fcException.getErrorCode(), deviceAddress))
                        {
                            ProcessWrapperExceptionErrorCode(fcException.getErrorCode(), deviceAddress);
                        }
                    }
                }

                // Reached only when no device threw a classified exception; Ready is set before
                // the completion event.
                this.CurrentState = FaultModelState.Ready;
                RaiseFaultResetCompleteEvent(NetworkProtocol.J1939);
                this.j1939DeviceDetector.DisposeDeviceDetector();
            }
            catch(Exception e)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, e);
                // Pending devices are dropped without per-device events, and the error event
                // stands in for their results.
                this.resetDevices.Clear();
                CurrentState = FaultModelState.Ready;
                this.j1939DeviceDetector.DisposeDeviceDetector();
                RaiseErrorEvent(NetworkProtocol.J1939, e);
            }

            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 InternalResetFaults, Thread ID = {0}", Thread.CurrentThread.ManagedThreadId.ToString()); 
        }

        /// <summary>
        /// Parse the fault list from the fault list object.
        /// </summary>
        /// <param name="faultList">fault list object.</param>
        private void ParseFaultList (FCWrap.IFaultList faultList,
                                     List<IFault> activefaultList,
                                     List<IFault> inActivefaultList,
                                     List<IFault> totalfaultList)
        {
            // Walks the wrapper's fault list by index and builds one SPN fault per entry; each
            // kept fault goes into the total list and into the active or inactive list by its
            // status.
            int faultCount = faultList.GetFaultCount();


            for(int index=0; index<faultCount; index++)
            {
                // Entries are cast to the J1939 DTC interface; a null entry is skipped and does
                // not count as a fault.
                FCWrap.IJ1939DTC j1939DTC = (FCWrap.IJ1939DTC)faultList.GetFault(index);

                if(null != j1939DTC)
                {
                    IFault fault = new Fault();

                    fault.Source = (uint)j1939DTC.GetSource();
                    fault.OccurrenceCount = (uint)j1939DTC.GetOccurenceCount();
                    // Only the explicit active status counts as active; any other wrapper status
                    // makes the fault inactive.
                    fault.IsActive = (FCWrap.FCFaultStatus.FC_FAULT_STATUS_ACTIVE == j1939DTC.GetFaultStatus()) ? true : false;
                    fault.FailureMode = (uint)j1939DTC.GetFailureMode();
                    fault.SourceType = FaultSource.Spn;

                    if(fault.IsActive)
                    {
                        activefaultList.Add(fault);
                    }
                    else
                    {
                        inActivefaultList.Add(fault);
                    }

                    totalfaultList.Add(fault);
                }
            }
        }

        /// <summary>
        /// Method to check how fault reading ended.
        /// </summary>
        /// <param name="errorCode">error code</param>
        private bool IsReadingFaultsTimedOut(int errorCode)
        {
            // Three connection timeouts mean no adapter answered, and a scan timeout means
            // detection timed out; both become exceptions, so a true value is never returned.
            if((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_DETECT_DEVICE_TIMEOUT == errorCode ||
               (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_REQUEST_CONNECT_TIMEOUT == errorCode ||
               (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_REQUEST_RESPONSE_TIMEOUT == errorCode)
            {
                throw new InvalidAdapterException("No adapter found");
            }
            else if((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_SCAN_DEVICE_TIMEOUT == errorCode)
            {
                throw new DetectionTimedOutException();
            }
            // Any other code returns false so the caller passes it on to
            // ProcessWrapperExceptionErrorCode.
            return false;
        }

        /// <summary>
        /// Method to check if the error code returned indicates that the reset of faults timed out
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <param name="deviceAddress">device address for which the error code is applicable</param>
        /// <returns>true if the error code indicates a timeout. false otherwise</returns>
        private bool IsResetFaultTimedOut(int errorCode, uint deviceAddress)
        {
            bool resetTimedOut = false;
            // A reset treats all four timeout codes alike, including the scan timeout that a read
            // turns into DetectionTimedOutException.
            if ((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_DETECT_DEVICE_TIMEOUT == errorCode ||
                (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_SCAN_DEVICE_TIMEOUT == errorCode ||
                (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_REQUEST_CONNECT_TIMEOUT == errorCode ||
                (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_REQUEST_RESPONSE_TIMEOUT == errorCode)
            {
                // The device is reported as not answering and removed from the pending list; the
                // return value tells the caller not to classify the code further.
                RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.NoResponse);
                this.resetDevices.Remove(deviceAddress);
                resetTimedOut = true;
            }
            return resetTimedOut;
        }

        /// <summary>
        /// Method to check the error code returned by the wrappers and act accordingly.
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <param name="deviceAddress">device address for which the error code is applicable</param>
        private void ProcessWrapperExceptionErrorCode(int errorCode, uint deviceAddress)
        {
            // Classifies a wrapper or fault-component error code: some codes become specific
            // exceptions, reset refusals become per-device NoResponse, NotSupported, AccessDenied
            // or similar results, and a code in none of the checked enums returns with no effect.
            if ((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_REQUEST_DENIED == errorCode)
            {
                throw new ConnectionNotAllowedException();
            }
            else if ((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_UNSUCCESS_CONNECTION_LOST == errorCode)
            {
                throw new InvalidNetworkException();
            }
            else if(Enum.IsDefined(typeof(WrapperInternalErrorException.ErrorCodeType), (WrapperInternalErrorException.ErrorCodeType)errorCode))
            {
                //If wrapper internal exception do not kill application
                if ((int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_ERROR_SET_ACCEPT_HEADER == errorCode
                    || (int)PCLConnectionWrapper.PCLWrapperErrorCodes_t.PCL_ERROR_SET_FILTER == errorCode)
                {
                    // Within the internal-error set, the accept-header and filter codes become
                    // WrapperDLExceptions, while every other internal code becomes
                    // FatalNetworkException.
                    throw new WrapperDLExceptions("Can not set priority");
                }
                else
                {
                    throw new FatalNetworkException();
                }
            }
            else if(Enum.IsDefined(typeof(WrapperDLExceptions.ErrorCodeType), (WrapperDLExceptions.ErrorCodeType)errorCode))
            {
                throw new WrapperDLExceptions("Data link exception");
            }
            else if(Enum.IsDefined(typeof(FCWrap.FCErrorCodes_t), (FCWrap.FCErrorCodes_t)errorCode))
            {
                // Fault-component codes that describe why a device refused or could not reset
                // become per-device reset results instead of exceptions, so InternalResetFaults
                // keeps going with the next address.
                if ((int)FCWrap.FCErrorCodes_t.FC_REQUEST_NOT_SUPPORTED == errorCode)
                {
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.NotSupported);
                    this.resetDevices.Remove(deviceAddress);
                }
                else if ((int)FCWrap.FCErrorCodes_t.FC_ACCESS_DENIED_SECURITY == errorCode)
                {
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.AccessDenied);
                    this.resetDevices.Remove(deviceAddress);
                }
                else if ((int)FCWrap.FCErrorCodes_t.FC_DEVICE_BUSY == errorCode)
                {
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.DeviceBusy);
                    this.resetDevices.Remove(deviceAddress);
                }
                else if ((int)FCWrap.FCErrorCodes_t.FC_RESET_NO_ERROR == errorCode)
                {
                    // A no-error code still reports the reset as unsuccessful, since it arrives
                    // through an exception rather than a true return from ResetAllInactiveFaults.
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.None);
                    this.resetDevices.Remove(deviceAddress);
                }
                else if ((int)FCWrap.FCErrorCodes_t.FC_RESPONSE_PENDING == errorCode)
                {
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.NoResponse);
                    this.resetDevices.Remove(deviceAddress);
                }
                else if ((int)FCWrap.FCErrorCodes_t.FC_SPEED_DETECTED == errorCode)
                {
                    RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.SpeedDetected);
                    this.resetDevices.Remove(deviceAddress);
                }
                else
                {
                    throw new FaultComponentException("Fault Component exception raised");
                }
            }
            else if(Enum.IsDefined(typeof(PCLConnectionWrapper.PCLWrapperErrorCodes_t), (PCLConnectionWrapper.PCLWrapperErrorCodes_t)errorCode))
            {
                // A code reaches this check only when none of the earlier enum checks matched it.
                throw new PCLExceptions("PCL exception raised");
            }
        }

        /// <summary>
        /// Publishes the first DM1 from each source address and ignores later ones until
        /// receivedDM1 is cleared by Clear or by a network error during a read.
        /// </summary>
        private void ProcessDM1(IJ1939Packet packet)
        {
            IFault[] faults;
            Dictionary<LampType, LampStatus> lampStatus;

            lock(this.dm1StatusCheckLock)
            {
                // The check and the Add sit under one lock, so two DM1 packets from the same
                // address arriving at once cannot both be processed.
                if(!this.receivedDM1.Contains(packet.SourceAddress))
                {
                    ParsePacket(packet, out faults, out lampStatus);

                    NetComm.IDevice device = CreateDevice(NetworkProtocol.J1939, packet.SourceAddress);
                    // The address is recorded before UpdateData runs, so if UpdateData throws,
                    // this address's later DM1 packets are still ignored.
                    this.receivedDM1.Add(packet.SourceAddress);
                    UpdateData(device, faults, lampStatus);
                    IFaults deviceFaults = null;
                    NetComm.IDevice deviceDetails = null;
                    // faultDataLock is taken inside dm1StatusCheckLock; code that takes both locks
                    // has to take them in that order.
                    lock ( faultDataLock )
                    {
                        deviceFaults = (IFaults)faultSystem[packet.SourceAddress].Faults.Clone();
                        deviceDetails = faultSystem[packet.SourceAddress].Device;
                    }
                    RaiseFaultUpdateEvent(deviceDetails, deviceFaults);
                }
            }
        }

        /// <summary>
        /// Unlike DM1, every DM2 packet is decoded and published, and each one marks its source
        /// address Complete.
        /// </summary>
        private void ProcessDM2(IJ1939Packet packet)
        {
            IFault[] faults;
            Dictionary<LampType, LampStatus> lampStatus;

            ParsePacket(packet, out faults, out lampStatus);
            // Marking Complete before publishing means a MessageTimer that fires afterwards finds
            // Complete and leaves it alone.
            lock(this.deviceDM2ReadStatusLock)
            {
                this.deviceDM2ReadStatus[packet.SourceAddress] = DM2ReadStatus.Complete;
            }

            NetComm.IDevice device = CreateDevice(NetworkProtocol.J1939, packet.SourceAddress);
            UpdateData(device, faults, lampStatus);
            IFaults deviceFaults = null;
            NetComm.IDevice deviceDetails = null;
            lock ( faultDataLock )
            {
                deviceFaults = (IFaults)faultSystem[packet.SourceAddress].Faults.Clone();
                deviceDetails = faultSystem[packet.SourceAddress].Device;
            }
            RaiseFaultUpdateEvent(deviceDetails, deviceFaults);
        }

        /// <summary>
        /// Decodes engine speed from the packet, caches it per source address and wakes a Reset
        /// call waiting on the engine speed event.
        /// </summary>
        private void ParseEEC1Packet(IJ1939Packet packet)
        {
            byte[] data = packet.Data;

            short lowByteMask = 0xFF;
            uint highByteMask = 0xFF00;
            // This takes engine speed from little-endian data bytes 3..4. The OR with 0xFF and the
            // AND with 0xFF00|low byte together rebuild (high<<8)|low, an unsigned value.
            short highByte = data[4];
            byte byteShift = shiftSpnSecondByte;
            short lowByte = data[3];
            // Worked example: data[3]=0x20 and data[4]=0x1F give highByte 0x1FFF and
            // lowByteWithMask 0xFF20; their AND is 0x1F20 = 7968, and 7968 * 0.125 = 996 rpm.
            highByte <<= byteShift;
            highByte |= lowByteMask;
            uint lowByteWithMask = (uint)lowByte | highByteMask;
            // The short operand widens to a 64-bit long for the AND with a uint, so a high byte of
            // 0x80 or more, which makes highByte negative, still yields the right low 16 bits once
            // cast to ushort.
            ushort rawValue = (ushort)(highByte & lowByteWithMask);
            double engSpeed = rawValue * rpmPerBitGainEngineSpeed;
            // The dictionary is written without a lock; Reset reads it after its wait on
            // engineSpeedPacketParsingEvent.
            this.engineSpeed[packet.SourceAddress] = engSpeed;
            this.engineSpeedPacketParsingEvent.Set();
        }

        /// <summary>
        /// Same decoding as ParseEEC1Packet, but from data bytes 1 and 2; for example data[1]=0x00
        /// and data[2]=0x50 give 0x5000 = 20480, which times 1/256 is 80 km/h.
        /// </summary>
        private void ParseCCVSPacket(IJ1939Packet packet)
        {
            byte[] data = packet.Data;

            short lowByteMask = 0xFF;
            uint highByteMask = 0xFF00;
            short highByte = data[2];
            byte byteShift = shiftSpnSecondByte;
            short lowByte = data[1];
            highByte <<= byteShift;
            highByte |= lowByteMask;
            uint lowByteWithMask = (uint)lowByte | highByteMask;
            ushort rawValue = (ushort)(highByte & lowByteWithMask);
            double vehicleSpd = rawValue * kphPerBitGainVehicleSpeed;
            this.vehicleSpeed[packet.SourceAddress] = vehicleSpd;
            // Setting this event wakes a Reset call waiting for a vehicle speed; the event stays
            // set until Reset calls Reset on it again.
            this.vehicleSpeedPacketParsingEvent.Set();
        }

        /// <summary>
        /// Turns an acknowledgement of a DM3 request into the per-device reset result and clears
        /// that device from the pending list; acknowledgements of any other PGN are ignored.
        /// </summary>
        private void ProcessACK(IJ1939Packet packet)
        {
            Acknowledgement ack;
            ParsePacket(packet, out ack);

            if(ack.PGN == pgnDM3)
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Received ack on {0}, Control byte value = {1}",
                          packet.SourceAddress, ack.ControlByte);

                // The reset counts as a success only when the control byte is 0, and the byte is
                // cast unchanged to ResetErrorCode for the reported reason.
                RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, packet.SourceAddress, ack.ControlByte == 0, (ResetErrorCode)ack.ControlByte);
                // Removing the last pending device triggers the reset-complete callback.
                RemoveResetDevice(packet.SourceAddress);
            }
        }

        /// <summary>
        /// Decodes a DM1 or DM2 payload: bytes 0 and 1 select each lamp's state from its table, and
        /// the bytes from index 2 on are read as four-byte DTCs.
        /// </summary>
        private void ParsePacket(IJ1939Packet packet, out IFault[] faults,
                                 out Dictionary<LampType, LampStatus> lampStatus)
        {
            byte[] outData = packet.Data;

            lampStatus = new Dictionary<LampType, LampStatus>();
            // Byte 0 supplies the row (the lamp's on/off bits) and byte 1 the column (its flash
            // bits); for example byte 0 = 0x40 and byte 1 = 0x00 give MILStatus[1, 0], which is
            // SlowFlash.
            lampStatus[LampType.MalfunctionIndicatorLamp] = MILStatus[(outData[0] & malfunctionIndicatorMask) >> malfunctionIndicatorShift, (outData[1] & malfunctionIndicatorMask) >> malfunctionIndicatorShift];
            lampStatus[LampType.RedStopLamp] = RSLStatus[(outData[0] & redStopLampMask) >> redStopLampShift, (outData[1] & redStopLampMask) >> redStopLampShift];
            lampStatus[LampType.AmberWarningLamp] = AWLStatus[(outData[0] & amberWarningLampMask) >> amberWarningLampShift, (outData[1] & amberWarningLampMask) >> amberWarningLampShift];
            // The protect lamp bits are already in bits 0-1, so no shift is needed; two-bit fields
            // keep every table index within 0 to 3.
            lampStatus[LampType.ProtectLamp] = PLStatus[(outData[0] & protectLampMask), (outData[1] & protectLampMask)];
            List<IFault> fault = new List<IFault>();
            // Fault count follows from payload length: an 8-byte payload yields one DTC
            // (startIndex 2, then 6 with only 2 bytes left), and a 14-byte payload yields three.
            int processed = outData.Length;
            int startIndex = 2;

            // The two placeholder patterns tested in IsFaultAvailable mean no DTC is present, and
            // an empty array is returned with the lamps still set.
            if(IsFaultAvailable(outData))
            {
                while(processed - startIndex >= faultLength)
                {
                IFault result = new Fault();
                // Example: DTC bytes 0x64, 0x00, 0xE5, 0x01 give SPN 0x70000 | 0x0000 | 0x64 =
                // 0x70064, failure mode 0xE5 & 0x1F = 5 and occurrence count 1.
                result.Source = ((outData[startIndex + 2] & spnMask) << shiftSpnMSB) |
                                (((uint)outData[startIndex + 1]) << shiftSpnSecondByte) |
                                outData[startIndex];
                result.SourceType = FaultSource.Spn;
                result.FailureMode = outData[startIndex + 2] & failureModeMask;
                result.OccurrenceCount = outData[startIndex + 3] & occurrenceCountMask;
                    // Activity comes from the packet type alone: every DTC in a DM1 is active and
                    // every DTC in a DM2 is inactive.
                    result.IsActive = packet.Pgn == (pgnDM1);
                startIndex += faultLength;
                fault.Add(result);
            }
            }
            faults = fault.ToArray();
        }

        /// <summary>
        /// Reports whether bytes 2 to 7 hold a real DTC, rather than all zeros ending in two 0xFF
        /// bytes, or all 0xFF; it reads indexes up to 7, so the data must be at least eight bytes
        /// long.
        /// </summary>
        private bool IsFaultAvailable (byte[] data)
        {
            bool isFaultAvailable = true;
            if(((data[2] == 0x0) && (data[3] == 0x0) && (data[4] == 0x0) && (data[5] == 0x0) && (data[6] == 0xFF) && (data[7] == 0xFF)) ||
               ((data[2] == 0xFF) && (data[3] == 0xFF) && (data[4] == 0xFF) && (data[5] == 0xFF) && (data[6] == 0xFF) && (data[7] == 0xFF)))
            {
                isFaultAvailable = false;
            }
            return isFaultAvailable;
        }

        /// <summary>
        /// Reads the acknowledgement layout: control byte in byte 0, address in byte 4 and the
        /// acknowledged PGN little-endian in bytes 5 to 7.
        /// </summary>
        private void ParsePacket(IJ1939Packet packet, out Acknowledgement ack)
        {
            byte[] outData = packet.Data;
            ack = new Acknowledgement();

            ack.ControlByte = outData[0];
            ack.Address = outData[4];
            // Example: bytes 5 to 7 of 0xCC, 0xFE, 0x00 give 0x00FECC, which equals pgnDM3 and so
            // is handled in ProcessACK.
            ack.PGN = (uint)(outData[7] << shiftAckPgnMSB) |
                      (uint)(outData[6] << shiftAckPgnSecondByte) |
                      outData[5];
        }

        #endregion

        #region Reset Fault

        /// <summary>
        /// Reset Inactive faults for device with the given address.
        /// </summary>
        /// <param name="deviceAddress">Address of device whose inactive faults are to be reset.</param>
        private void Reset(uint deviceAddress)
        {
            // Each event is cleared just before its wait, so only a speed packet that arrives
            // after this point ends the wait early; otherwise each wait gives up after ten
            // seconds, up to twenty seconds in all.
            this.vehicleSpeedPacketParsingEvent.Reset();
            this.vehicleSpeedPacketParsingEvent.WaitOne(vehicleSpeedEventTimeout, false);

            this.engineSpeedPacketParsingEvent.Reset();
            this.engineSpeedPacketParsingEvent.WaitOne(engineSpeedEventTimeout, false);

            bool engineStatus = false;
            bool vehicleStatus = false;

            // Speeds are looked up by this device's own address, so only a speed the device itself
            // broadcast counts; a missing entry is treated the same as zero.
            if(this.vehicleSpeed.ContainsKey(deviceAddress) && 0 != this.vehicleSpeed[deviceAddress])
            {
                vehicleStatus = true;
            }

            if(this.engineSpeed.ContainsKey(deviceAddress) && 0 != this.engineSpeed[deviceAddress])
            {
                engineStatus = true;
            }

            // A DM3 request goes out only when neither speed is known to be nonzero; its answer
            // comes back through ProcessACK.
            if(!engineStatus && !vehicleStatus)
            {
                SendRequest(deviceAddress, pgnDM3);
            }
            else
            {
                // A moving vehicle or turning engine blocks the reset, and the device is reported
                // as SpeedDetected and dropped from the pending list.
                RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, deviceAddress, false, ResetErrorCode.SpeedDetected);
                this.resetDevices.Remove(deviceAddress);
                engineStatus = false;
                vehicleStatus = false;
            }
        }

        /// <summary>
        /// Removes one answered device under faultDataLock and, when none remain pending, runs the
        /// reset-complete callback on the calling thread.
        /// </summary>
        private void RemoveResetDevice(uint deviceAddress)
        {
            int resetDeviceCount = 0;
            lock ( faultDataLock )
            {
                this.resetDevices.Remove(deviceAddress);
                resetDeviceCount = this.resetDevices.Count;
            }
            // The count is taken inside the lock, so only the caller that removed the last device
            // sees zero.
            if(0 == resetDeviceCount)
            {
                OnFaultResetCompleteCallback(null);
            }
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// Adds one PGN filter per entry while the hardware filter is locked, so the whole set is
        /// applied together.
        /// </summary>
        private void SetFilter(uint[] pgnList)
        {
            network.LockHardwareFilter();

            foreach ( uint pgn in pgnList )
            {
                J1939Packet mask, match;
                ConstructFilter(pgn, out mask, out match);
                network.AddFilter(mask, match);
            }

            network.UnlockHardwareFilter();
        }

        /// <summary>
        /// Removes the filters built the same way as in SetFilter; the mask and match have to be
        /// rebuilt identically for the network to find them.
        /// </summary>
        private void RemoveFilter(uint[] pgnList)
        {
            network.LockHardwareFilter();

            foreach ( uint pgn in pgnList )
            {
                J1939Packet mask, match;
                ConstructFilter(pgn, out mask, out match);
                network.RemoveFilter(mask, match);
            }

            network.UnlockHardwareFilter();
        }

        /// <summary>
        /// Builds a filter that matches on PGN alone: the mask has every PGN bit set and every
        /// other field 0, so destination, priority and timestamp are ignored.
        /// </summary>
        private void ConstructFilter(uint pgn, out J1939Packet mask, out J1939Packet match)
        {
            match = new J1939Packet();
            match.Pgn = pgn;
            match.DestinationAddress = 0;
            match.Priority = 0;
            match.Timestamp = 0;

            mask = new J1939Packet();
            mask.Pgn = uint.MaxValue;
            mask.DestinationAddress = 0;
            mask.Timestamp = 0;
            mask.Priority = 0;
        }

        /// <summary>
        /// Sends a request packet asking destinationAddress to transmit the given PGN.
        /// </summary>
        private void SendRequest(uint destinationAddress, uint pgn)
        {
            J1939Packet request = new J1939Packet();
            request.Priority = requestPGNPriority;
            request.Pgn = pgnRequest;
            request.DestinationAddress = destinationAddress;
            // Only the global address 0xFF makes the request a broadcast; any other address sends
            // it to that device alone.
            request.Broadcast = (destinationAddress == broadcastAddress);
            // The requested PGN goes in little-endian in bytes 0 to 2; for pgnDM2 (0xFECB) the
            // data is 0xCB, 0xFE, 0x00 followed by five 0xFF bytes.
            request.Data = new byte[]
                           {(byte)(pgnLSBMask & pgn), (byte)((pgn & 0xFF00) >> shiftSpnSecondByte), (byte)((pgn & 0xFF0000) >> shiftAckPgnMSB),
                            reserved, reserved, reserved, reserved, reserved};

            // Network exceptions from this write propagate to the caller, and
            // RequestInactiveFaults handles them by closing the network.
            network.Write(request);
        }

        #endregion

        #region Registering and Unregistering From Network

        /// <summary>
        /// Clear faults and busy device list.
        /// </summary>
        private void Clear()
        {
            // Empties every per-address collection at once, with no locks taken, so it has to run
            // while no packets are being handled.
            this.faultSystem.Clear();
            this.receivedDM1.Clear();
            this.resetDevices.Clear();
            this.deviceDM2ReadStatus.Clear();
            this.vehicleSpeed.Clear();
            this.engineSpeed.Clear();
        }


        /// <summary>
        /// Attaches all five handlers to the network; each one must be removed again in
        /// UnregisterNetworkEvents with the same method, or the network keeps calling this
        /// instance.
        /// </summary>
        private void RegisterNetworkEvents()
        {
            this.network.PacketReceivedEvent += OnPacketReceived;
            this.network.DeviceDetectedEvent += OnDeviceDetected;
            this.network.DetectionEndEvent += OnDeviceDetectionEnd;
            this.network.DetectionStartEvent += OnDeviceDetectionStarted;
            this.network.ErrorEvent += OnNetworkError;
        }

        private void UnregisterNetworkEvents()
        {
            this.network.PacketReceivedEvent -= OnPacketReceived;
            this.network.DeviceDetectedEvent -= OnDeviceDetected;
            this.network.DetectionEndEvent -= OnDeviceDetectionEnd;
            this.network.DetectionStartEvent -= OnDeviceDetectionStarted;
            this.network.ErrorEvent -= OnNetworkError;
        }

        #endregion

        #region Timer Callback and Functions

        /// <summary>
        /// Ends a packet-driven read when the activity timer fires: the timer is stopped and
        /// dropped, the state goes to Ready and completion is raised.
        /// </summary>
        private void ReadStatusCheckCallback(Object stateInfo)
        {
            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 ReadStatusCheckCallback, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
            try
            {
                // The timer field acts as a once-only flag: whichever of this callback or
                // OnNetworkError nulls it first does the completion work, and the other finds null
                // and skips it.
                if(null != this.activityStatusCheckTimer)
                {
                    activityStatusCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    activityStatusCheckTimer.Dispose();
                    activityStatusCheckTimer = null;
                    CurrentState = FaultModelState.Ready;
                    RaiseFaultReadingCompleteEvent(NetworkProtocol.J1939);
                }
            }
            catch(Exception e)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, e);
                // An exception while completing leaves the processor Initialized rather than
                // Ready.
                CurrentState = FaultModelState.Initialized;
                RaiseErrorEvent(NetworkProtocol.J1939, e);
            }
            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 ReadStatusCheckCallback, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Sends the DM2 request for one device, marks it Requested and starts a response timer; a
        /// network failure shuts the network down and ends the read.
        /// </summary>
        private void RequestInactiveFaults(uint deviceAddress)
        {
            try
            {
                SendRequest(deviceAddress, pgnDM2);
                lock(this.deviceDM2ReadStatusLock)
                {
                    this.deviceDM2ReadStatus[deviceAddress] = DM2ReadStatus.Requested;
                }

                // Each request gets its own MessageTimer keyed by address and PGN, and its
                // MessageTimeout event goes to OnMessageTimedout.
                MessageTimer timer = new MessageTimer(deviceAddress, pgnDM2, this.messageTimeout);

                timer.MessageTimeout += OnMessageTimedout;
                timer.StartTimer();
            }
            catch(NetComm.NetworkException networkException)
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, networkException);
                // Filters for both DM1 and DM2 are removed before the network is closed.
                uint[] pgnList = new uint[2];
                pgnList[0] = pgnDM1;
                pgnList[1] = pgnDM2;
                RemoveFilter(pgnList);
                // Closing the network may itself raise events on other threads, and the timer is
                // stopped next so its callbacks do nothing.
                network.Close();

                if(null != this.activityStatusCheckTimer)
                {
                    activityStatusCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    activityStatusCheckTimer.Dispose();
                    activityStatusCheckTimer = null;
                }
                // Initialized means the next read has to go through setup again.
                CurrentState = FaultModelState.Initialized;
                //wait for 10 secs, till network to close
                this.networkCloseEvent.WaitOne(networkCloseEventTimeout, false);
                // The wait gives the network up to ten seconds to signal that it closed; the event
                // is then left set either way.
                this.networkCloseEvent.Set();
                // Reopens the shared gate so a waiting reader on another processor can proceed
                // after this failed read.
                FaultProcessor.faultReadingEvent.Set();
                
            }
            catch(Exception e)
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, e);
            }
        }

        /// <summary>
        /// Marks a device's DM2 request as timed out, but only during a read and only if no DM2 has
        /// come back yet.
        /// </summary>
        private void OnMessageTimedout(object sender, MessageTimeoutEventArgs ea)
        {
            Utils.Log(LogCategory.FaultModel_FaultModel,
                      "[Begin] - J1939 OnMessageTimedout, Thread ID = {0}, Timedout for {1}",
                      Thread.CurrentThread.ManagedThreadId.ToString(), ea.DeviceAddress);

            // Indicate the timeout only if not already responded
                      if(CurrentState == FaultModelState.ReadingFaults )
                      {
                // The indexer needs an entry for this address, which RequestInactiveFaults stores
                // before it starts the timer.
                lock(this.deviceDM2ReadStatusLock)
                {
                    // A device already marked Complete by ProcessDM2 keeps that status, so a late
                    // timer cannot turn a received answer into a timeout.
                    if(DM2ReadStatus.Requested == this.deviceDM2ReadStatus[ea.DeviceAddress])
                    {
                        this.deviceDM2ReadStatus[ea.DeviceAddress] = DM2ReadStatus.TimeOut;
                    }
                }
            }

            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 OnMessageTimedout, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Finishes a packet-driven reset: devices still pending are reported as NoResponse in list
        /// order, then the state goes to Ready and reset completion is raised.
        /// </summary>
        private void OnFaultResetCompleteCallback(Object stateInfo)
        {
            Utils.Log(LogCategory.FaultModel_FaultModel, "[Begin] - J1939 OnFaultResetCompleteCallback, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                // As in ReadStatusCheckCallback, a null timer means another path already finished
                // or cancelled the reset, and nothing more happens.
                if(null != this.activityStatusCheckTimer)
                {
                    activityStatusCheckTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    activityStatusCheckTimer.Dispose();
                    activityStatusCheckTimer = null;
                    // Each remaining device gets exactly one NoResponse event, and the list is
                    // empty when the loop ends.
                    while(0 != this.resetDevices.Count)
                    {
                        RaiseFaultResetUpdateEvent(NetworkProtocol.J1939, this.resetDevices[0], false, ResetErrorCode.NoResponse);
                        this.resetDevices.RemoveAt(0);
                    }
                    this.CurrentState = FaultModelState.Ready;
                    RaiseFaultResetCompleteEvent(NetworkProtocol.J1939);
                }
            }
            catch(Exception e)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, e);
                // On failure the pending devices are dropped without their own events, and the
                // error event reports the failure instead.
                this.resetDevices.Clear();
                CurrentState = FaultModelState.Ready;
                RaiseErrorEvent(NetworkProtocol.J1939, e);
            }
            Utils.Log(LogCategory.FaultModel_FaultModel, "[End] - J1939 OnFaultResetCompleteCallback, Thread ID = {0}",
                      Thread.CurrentThread.ManagedThreadId.ToString());
        }

        #endregion

        #region State Handling

        /// <summary>
        /// Gives locked access to the inherited state field and raises a state-changed event only
        /// when the value actually changes.
        /// </summary>
        private FaultModelState CurrentState
        {
            get
            {
                lock ( stateLock )
                {
                    return state;
                }
            }
            set
            {
                lock ( stateLock )
                {
                    // Setting the current value again raises nothing; the event fires while
                    // stateLock is held, so handlers that read CurrentState on the same thread
                    // reenter the lock freely.
                    if(value != state)
                    {
                        state = value;
                        RaiseStateChangedEvent(NetworkProtocol.J1939, state);
                    }
                }
            }
        }
        #endregion
    }
}
