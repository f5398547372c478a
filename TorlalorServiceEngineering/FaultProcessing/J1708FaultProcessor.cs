/*
 * Reads diagnostic fault codes and lamp states from devices on a J1708 network, and resets
 * inactive faults on request. A read opens the network, registers the handlers and starts device
 * detection. Each detected device gets a fault request and its own timeout, and fault and lamp
 * packets are parsed into per-device caches, with every change pushed out through fault update
 * events. After detection ends, a one-second timer polls the per-device read statuses and, once
 * none is still Requested, closes the network and reports completion. A reset checks each device's
 * engine and vehicle speed, sends reset requests only to devices with no nonzero speed, and
 * finishes when the pending reset list empties or the reset timeout fires.
 */
namespace Torlalor.ServiceEngineering.FaultProcessing
{
    #region using directives

    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Threading;
    using Torlalor.ServiceEngineering.NetworkCommunication;

    #endregion

    /// <summary>
    /// Defines class which reads and resets J1708 faults
    /// </summary>
    internal class J1708FaultProcessor : FaultProcessor
	{
        /// <summary>
        /// Per-device progress of a fault read. A device is set to Requested when it is detected,
        /// and to Complete when maxSamples fault packets have arrived. OnMessageTimedout sets
        /// TimeOut if the device is still Requested when its timer fires. ReadStatusCheckCallback
        /// treats the read as finished once no device is Requested.
        /// </summary>
        private enum FaultReadStatus
        {
            Requested = 0,
            Complete = 1,
            TimeOut = 2,
        }

        /// <summary>
        /// Category chosen by GetPacketType from the first data byte. OnPacketReceived dispatches
        /// on it. Its member count also sets the length of each faultsReceived counter array.
        /// </summary>
        private enum PacketType
        {
            Fault = 0,
            LampStatus = 1,
            ResetACK = 2,
            EngineSpeed = 3,
            VehicleSpeed = 4,
            Other = 5,
        }

        #region Constants

        /// <summary>
        /// Configuration key names. The constructor reads these keys and falls back to the defaults
        /// further down when a key is missing, is not a number, or is not positive.
        /// </summary>
        private const string keyMaxSamples = "MaxSamples";
        private const string keyMessageTimeout = "J1708MessageTimeout";
        private const string hyphen = "-";
		private const uint sourceAddress = 0xAC;
		private const uint pidDiagnosticCode = 0xC2;
		private const uint pidRequest = 0x00;
        private const uint pidLampStatus = 0x2C;
		private const uint pidMultiSectionParameter = 0xC0;
        private const uint pidResetDiagnosticCode = 0xC3;
        private const uint pidResetACK = 0xC4;
        private const uint pidEngineSpeed = 0xBE;
        private const uint pidVehicleSpeed = 0x54;

		/// <summary>
		/// Offsets into packet data used by ParsePacket: byte 1 limits how far the fault pairs are
		/// read, and the pairs start at byte 2.
		/// </summary>
		private const int currentSectionMask = 0x0F;
		private const int lastSectionShift = 4;
		private const int totalDataSizeIndex = 4;
		private const int originalPidIndex = 2;
		private const int messageLengthIndex = 1;
		/// <summary>
		/// Lamp packet bit fields in data byte 1: bits 0-1 are the red stop lamp, bits 2-3 the
		/// amber warning lamp and bits 4-5 the protect lamp. Each two-bit value indexes the
		/// lampStatus array.
		/// </summary>
		private const uint redStopLampMask = 0x03;
		private const uint amberWarningLampMask = 0x0C;
		private const int amberWarningLampShift = 0x02;
		private const uint protectLampMask = 0x30;
		private const int protectLampShift = 0x04;
		/// <summary>
		/// Bits of the code byte that follows each identifier in a fault packet. The low nibble is
		/// the failure mode, 0x10 selects Sid over Pid, 0x40 clear means active, and 0x80 means an
		/// occurrence count byte follows.
		/// </summary>
		private const uint failureModeMask = 0x0F;
		private const uint faultStatusMask = 0x40;
		private const uint diagnosticCodeTypeMask = 0x10;
		private const uint occurrenceCountMask = 0x80;
		private const uint activeFault = 0x00;
		private const int requestPidPriority = 5;
		/// <summary>
		/// When the code byte lacks extendedPidMask, ParsePacket adds extendedPidIncrementer to the
		/// identifier byte, so a fault's Source can range from 0 to 511.
		/// </summary>
		private const uint extendedPidMask = 0x20;
		private const uint extendedPidIncrementer = 256;
        /// <summary>
        /// Upper bounds in milliseconds for waiting on the network close event and on the speed
        /// packet events. Each Reset call can block for up to the sum of the two speed waits.
        /// </summary>
        private const int networkCloseEventTimeout = 10000;
        private const int vehicleSpeedEventTimeout = 10000;
        private const int engineSpeedEventTimeout = 10000;
        /// <summary>
        /// Used when J1708MessageTimeout is absent or invalid. It is the delay given to each
        /// device's MessageTimer before its read is marked TimeOut.
        /// </summary>
        private const long defaultMessageTimeout = 4000; // in milliseconds

        /// <summary>
        /// Scale factors for raw speed values. A vehicle speed byte of 110 gives 55, and a raw
        /// engine speed of 8000 gives 2000.
        /// </summary>
        private const double mphBitResolutionVehicleSpeed = 0.5;
        private const double rpmBitResolutionEngineSpeed = 0.25;
        private const int defaultMaxSamples = 3;

        #endregion

        #region Fields

        #region private

        /// <summary>
        /// Indexed by a two-bit lamp field. Value 0 maps to Off, 1 to On, 2 to Error and 3 to
        /// NotAvailable, so every possible field value has an entry.
        /// </summary>
        private LampStatus[] lampStatus = { LampStatus.Off,LampStatus.On,LampStatus.Error, 
                      LampStatus.NotAvailable };
        /// <summary>
        /// networkCloseEvent is reset at the start of each read or reset and set after the network
        /// is closed. The speed events are set by the speed parsers and waited on by Reset.
        /// </summary>
        private ManualResetEvent networkCloseEvent = new ManualResetEvent(false);
        private ManualResetEvent vehicleSpeedPacketParsingEvent = new ManualResetEvent(false);
        private ManualResetEvent engineSpeedPacketParsingEvent = new ManualResetEvent(false);

        private IJ1708Network network;
        /// <summary>
        /// Set to a periodic status poller after detection ends, or to a one-shot timer during a
        /// reset. The completion paths dispose it and set it to null, and each of them checks for
        /// null first, so only one of them finishes a given operation.
        /// </summary>
        private Timer activityCompletionTimer;

		/// <summary>
		/// faultsReceived holds one counter array per detected device, and this class reads and
		/// writes only the Fault slot, which counts fault packets received. faultsCache stores each
		/// device's faults keyed by "Source-FailureMode". lampsCache keeps the latest lamp states
		/// per device.
		/// </summary>
		private Dictionary<uint, uint[]> faultsReceived;
        private Dictionary<uint, Dictionary<string, J1708Fault>> faultsCache;
        private Dictionary<uint, Dictionary<LampType, LampStatus>> lampsCache = new Dictionary<uint, Dictionary<LampType, LampStatus>>();
        private Dictionary<uint, FaultReadStatus> deviceFaultReadStatus;

        /// <summary>
        /// packetReceivedLock guards the caches and counters updated by packet and detection
        /// handlers. deviceFaultReadStatusLock is taken first, then packetReceivedLock, by the
        /// timeout handler and by the status poller.
        /// </summary>
        private object packetReceivedLock;
		private object deviceFaultReadStatusLock;
        
        /// <summary>
        /// Number of fault packets after which a device's read counts as Complete. Filled from
        /// configuration in the constructor and always positive afterwards.
        /// </summary>
        private int maxSamples;
        private long messageTimeout;

        /// <summary>
        /// Latest parsed speeds keyed by the sending device's MID. Reset reads them to decide
        /// whether a device may be reset.
        /// </summary>
        private Dictionary<uint, double> engineSpeed;
        private Dictionary<uint, double> vehicleSpeed;

        #endregion

        #region protected

		/// <summary>
		/// Backing field for CurrentState. It is read and written only under stateLock.
		/// </summary>
		protected FaultModelState state;
		protected object stateLock;
        
        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Stores the adapter and network, creates all locks and dictionaries, then sets the state
        /// to Initialized, which raises a state change event if the base class held a different
        /// value.
        /// </summary>
        internal J1708FaultProcessor(IVendorDevice rp1210Adapter, IJ1708Network network)
        {
            Utils.Log(LogCategory.FaultProcessor, "Constructing J1708FaultProcessor, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            adapter = rp1210Adapter;
            this.network = network;

            this.faultDataLock = new object();
            this.packetReceivedLock = new object();
			this.stateLock = new object();

			this.faultSystem = new Dictionary<uint, DeviceFaultPair>();
            this.faultsReceived = new Dictionary<uint, uint[]>();
            this.faultsCache = new Dictionary<uint, Dictionary<string, J1708Fault>>();

            this.resetDevices = new List<uint>();

            this.engineSpeed = new Dictionary<uint, double>();
            this.vehicleSpeed = new Dictionary<uint, double>();

			this.deviceFaultReadStatusLock = new object();
			this.deviceFaultReadStatus = new Dictionary<uint, FaultReadStatus>();
            
			this.CurrentState = FaultModelState.Initialized;

			try
			{
                // Convert.ToInt32 returns 0 for a missing key (null) and throws for text that is
                // not a number. Both cases end at the default below. For example, "5" gives 5,
                // while "-1" or "abc" gives 3.
                maxSamples = Convert.ToInt32(ConfigurationManager.AppSettings.Get(keyMaxSamples));
			}
			catch
			{
				maxSamples = 0;
			}
			if (maxSamples <= 0)
			{
				maxSamples = defaultMaxSamples;
			}

            try
            {
                // The same fallback applies to the timeout: a missing, unparsable, zero or
                // negative value becomes defaultMessageTimeout (4000 ms).
                messageTimeout = Convert.ToInt64(ConfigurationManager.AppSettings.Get(keyMessageTimeout));
            }
            catch
            {
                messageTimeout = 0;
            }
            if (messageTimeout <= 0)
            {
                messageTimeout = defaultMessageTimeout;
            }
		}

        #endregion

        #region Event Handlers

        /// <summary>
        /// Entry point for every received packet while handlers are registered. Any exception is
        /// logged and reported as a J1708 error event, so it does not propagate back into the
        /// network's raise call.
        /// </summary>
        private void OnPacketReceived(object sender, J1708PacketReceivedEventArgs eventArgs)
        {
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 OnPacketReceived, Thread ID = {0}, Packet = {1}",
                                            Thread.CurrentThread.ManagedThreadId.ToString(),
                                            eventArgs.Packet.ToString());

            try
            {
                IJ1708Packet packet;
                packet = eventArgs.Packet;
               
				PacketType type;
				type = GetPacketType(packet);
                
				switch (type)
				{
					case PacketType.Fault:
                		this.ProcessFaults(packet);
						break;

					case PacketType.LampStatus:
						this.ProcessLamps(packet);
						break;

					case PacketType.ResetACK:
						// Reset acknowledgements are acted on only while a reset is in progress.
						// In any other state they are dropped.
						if (CurrentState == FaultModelState.ResettingInactiveFaults)
						{
		                    this.ProcessResetAck(packet);
						}
						break;
                    
					case PacketType.EngineSpeed:
                        this.ParseEngineSpeedPacket(packet);
						break;
                    
					case PacketType.VehicleSpeed:
                        this.ParseVehicleSpeedPacket(packet);
						break;

					default:
						Utils.Log(LogCategory.FaultModel, "The packet type is not identified by FaultModel, packet = {0}", packet);
						break;

				}
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
                RaiseErrorEvent(NetworkProtocol.J1708, ex);
            }
            
            Utils.Log(LogCategory.FaultModel, "[End] - J1708 OnPacketReceived, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// For each device found during detection, this registers the device, sends it a fault
        /// request, sets up its sample counter and Requested status, starts its timeout timer, and
        /// publishes its current (usually empty) fault data.
        /// </summary>
        private void OnDeviceDetected(object sender, DeviceDetectedEventArgs eventArgs)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 OnDeviceDetected, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                IDevice device;
                device = eventArgs.Device;

                lock (faultDataLock)
                {
                    this.UpdateData(this.CreateDevice(device));

                    IFaults clonedFaults;
                    IDevice fMDevice;
                    lock (faultDataLock)
                    {
                        // faultDataLock is already held by the enclosing lock. Monitor locks are
                        // reentrant, so the inner lock does not block.
                        clonedFaults = (IFaults)faultSystem[device.Address].Faults.Clone();
                        fMDevice = faultSystem[device.Address].Device;
                    }

                    // The request is sent before the device is marked Requested. ProcessFaults
                    // discards a device's fault packets until its counter array exists and its
                    // status is Requested.
                    this.SendRequest(device.Address, pidDiagnosticCode);

                    lock (packetReceivedLock)
                    {
                        if (!faultsReceived.ContainsKey(device.Address))
                        {
                            // The counter array is created only the first time a device is seen,
                            // so a repeated detection keeps its existing sample count but resets
                            // the status to Requested.
                            faultsReceived[device.Address] = new uint[Enum.GetValues(typeof(PacketType)).Length];
                            faultsReceived[device.Address][(uint)PacketType.Fault] = 0;
                        }
                        deviceFaultReadStatus[device.Address] = FaultReadStatus.Requested;
                    }

					// The timer raises OnMessageTimedout after messageTimeout milliseconds. It is
					// not stopped when the read completes, and the handler ignores devices that
					// are no longer Requested.
					MessageTimer messageTimer = new MessageTimer(device.Address, pidDiagnosticCode, this.messageTimeout);
					messageTimer.MessageTimeout += new EventHandler<MessageTimeoutEventArgs>(this.OnMessageTimedout);
					messageTimer.StartTimer();

					this.RaiseFaultUpdateEvent(fMDevice, clonedFaults);
                }
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
            }
            
            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 OnDeviceDetected, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }
        
		/// <summary>
        /// Handles the timeout of a fault request sent to a device
		/// </summary>
		/// <param name="sender">Object which is sending this event</param>
		/// <param name="ea">The <see cref="MessageTimeoutEventArgs"/>instance containing the event data</param>
		private void OnMessageTimedout(object sender, MessageTimeoutEventArgs ea)
		{
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 OnMessageTimedout, Thread ID = {0}, Timedout for {1}",
                                            Thread.CurrentThread.ManagedThreadId.ToString(),
                                            ea.DeviceAddress.ToString());

			// A timeout matters only during a read, and only for a device still Requested. The
			// device then gets TimeOut status and an update with no faults, plus any lamp states
			// already cached.
			if (CurrentState == FaultModelState.ReadingFaults)
			{
				lock (deviceFaultReadStatusLock)
				{
					if (deviceFaultReadStatus[ea.DeviceAddress] == FaultReadStatus.Requested)
					{
						deviceFaultReadStatus[ea.DeviceAddress] = FaultReadStatus.TimeOut;
                		
						lock (packetReceivedLock)
                		{
                			if (lampsCache.ContainsKey(ea.DeviceAddress))
                			{
                				UpdateFaultInformation(ea.DeviceAddress, new IFault[0], lampsCache[ea.DeviceAddress]);
                			}
                			else
                			{
                				UpdateFaultInformation(ea.DeviceAddress, new IFault[0], new Dictionary<LampType, LampStatus>());
                			}
                		}
					}
  				}
			}
            
            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 OnMessageTimedout, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
		}

        /// <summary>
        /// Forwards the network's detection start as a J1708 detection started event.
        /// </summary>
        private void OnDeviceDetectionStarted(object sender, EventArgs args)
        {
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 OnDeviceDetectionStarted, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            RaiseDeviceDetectionStarted(NetworkProtocol.J1708);

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 OnDeviceDetectionStarted, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// After detection ends, this starts polling the read statuses every second, with the first
        /// check one second later. Devices detected earlier keep their Requested status until data
        /// or a timeout arrives.
        /// </summary>
        private void OnDeviceDetectionEnd(object sender, EventArgs args)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 OnDeviceDetectionEnd, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            RaiseDeviceDetectionEnd(NetworkProtocol.J1708);

            this.activityCompletionTimer = new Timer(new TimerCallback(this.ReadStatusCheckCallback), null, 1000, 1000);

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 OnDeviceDetectionEnd, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Timer callback that completes a read. It waits until no device is Requested, then stops
        /// the timer, unregisters the handlers, waits on networkCloseEvent for up to
        /// networkCloseEventTimeout, moves to Ready, raises the completion event, closes the
        /// network and sets both events. If no device was detected, the first tick completes at
        /// once.
        /// </summary>
        private void ReadStatusCheckCallback(object stateInfo)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 ReadStatusCheckCallback, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                bool isDeviceFaultReadingComplete;
                isDeviceFaultReadingComplete = true;

                lock (deviceFaultReadStatusLock)
                {
                    // Fault and detection handlers change the statuses under packetReceivedLock.
                    lock (packetReceivedLock)
                    {
                        foreach (KeyValuePair<uint, FaultReadStatus> readStatus in this.deviceFaultReadStatus)
                        {
                            // One Requested device is enough to keep polling. TimeOut counts as
                            // finished, just like Complete.
                            if (deviceFaultReadStatus[readStatus.Key] == FaultReadStatus.Requested)
                            {
                                isDeviceFaultReadingComplete = false;
                                break;
                            }
                        }
                    }
                }

                if (isDeviceFaultReadingComplete)
                {
                	// The null check lets only the first callback that finds the read finished run
                	// the shutdown, because the timer is set to null straight after it is
                	// disposed.
                	if (this.activityCompletionTimer != null)
                	{
		                this.activityCompletionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    	this.activityCompletionTimer.Dispose();
				        this.activityCompletionTimer = null;

                        this.UnregisterNetworkEvents();
                		// networkCloseEvent was reset when the read started and is set only after
                		// a close, so this wait normally lasts the full timeout.
                		this.networkCloseEvent.WaitOne(networkCloseEventTimeout, false);

                        this.CurrentState = FaultModelState.Ready;
                		this.RaiseFaultReadingCompleteEvent(NetworkProtocol.J1708);

                		network.Close();
                		this.networkCloseEvent.Set();
                    	FaultProcessor.faultReadingEvent.Set();
                	}
                }
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
                // On failure the state drops to Initialized rather than Ready, and the error is
                // reported.
                this.CurrentState = FaultModelState.Initialized;
                RaiseErrorEvent(NetworkProtocol.J1708, ex);
            }

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 ReadStatusCheckCallback, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Handles an error raised by the network. It unregisters the handlers, then cleans up
        /// according to the current state. During a read it stops the poller and clears the
        /// detected devices, faults and speeds; during a reset it drops the pending devices. It
        /// then waits on networkCloseEvent, reports the error, closes the network and sets the
        /// shared events.
        /// </summary>
        private void OnNetworkError(object sender, ThreadExceptionEventArgs ea)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 OnNetworkError, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            this.UnregisterNetworkEvents();

            if (CurrentState == FaultModelState.ReadingFaults)
            {
                if (this.activityCompletionTimer != null)
                {
                    this.activityCompletionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.activityCompletionTimer.Dispose();
                    this.activityCompletionTimer = null;
                }

                this.faultsReceived.Clear();
                this.faultSystem.Clear();
                this.engineSpeed.Clear();
                this.vehicleSpeed.Clear();

                // A detection timeout leaves the processor Ready so another operation can start.
                // Any other network error during a read returns it to Initialized.
                if (ea.Exception is DetectionTimedOutException)
                {
                    this.CurrentState = FaultModelState.Ready;                                       
                }
                else
                {
                    this.CurrentState = FaultModelState.Initialized;
                }
            }
            else if (CurrentState == FaultModelState.ResettingInactiveFaults)
            {
                this.CurrentState = FaultModelState.Ready;
                resetDevices.Clear();
            }

            this.networkCloseEvent.WaitOne(networkCloseEventTimeout, false);

            this.RaiseErrorEvent(NetworkProtocol.J1708, ea.Exception);

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 OnNetworkError, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                // Close failures are only logged, so networkCloseEvent and faultReadingEvent below
                // are still set.
                network.Close();
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
            }

            this.networkCloseEvent.Set();

            FaultProcessor.faultReadingEvent.Set();

        }

        /// <summary>
        /// Completes a reset. The one-shot timer calls it when the reset timeout expires, and
        /// RemoveResetDevice calls it when the last pending device acknowledges. Any device still
        /// in resetDevices is reported as failed with NoResponse before the completion event.
        /// </summary>
        private void OnFaultResetCompleteCallback(object stateInfo)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 OnFaultResetCompleteCallback, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                this.UnregisterNetworkEvents();

                // Only the first caller finds the timer non-null, so a late acknowledgement
                // arriving after the timeout does not report completion again.
                if (this.activityCompletionTimer != null)
                {
                    this.activityCompletionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    this.activityCompletionTimer.Dispose();
                    this.activityCompletionTimer = null;

                    // The list is drained from the front, so every remaining device gets exactly
                    // one NoResponse update.
                    while (resetDevices.Count != 0)
                    {
                        RaiseFaultResetUpdateEvent(NetworkProtocol.J1708, resetDevices[0], false, ResetErrorCode.NoResponse);
                        resetDevices.RemoveAt(0);
                    }

                    this.networkCloseEvent.WaitOne(networkCloseEventTimeout, false);
                    this.CurrentState = FaultModelState.Ready;
                	this.RaiseFaultResetCompleteEvent(NetworkProtocol.J1708);

                    network.Close();
                    this.networkCloseEvent.Set();
                    FaultProcessor.faultReadingEvent.Set();
                }
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
                resetDevices.Clear();
                this.CurrentState = FaultModelState.Ready;
                RaiseErrorEvent(NetworkProtocol.J1708, ex);
            }

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 OnFaultResetCompleteCallback, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        #endregion

        /// <summary>
        /// Starts a fault read: sets ReadingFaults, resets networkCloseEvent, clears all caches,
        /// announces the read, opens the network, registers handlers and starts detection. The rest
        /// happens in the event handlers. The handlers are registered before DetectDevices, so
        /// detection events raised from then on reach this class.
        /// </summary>
        protected override void InternalReadFaults(object o)
        {
            try
            {
                Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 InternalReadFaults, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            	CurrentState = FaultModelState.ReadingFaults;
    	       
			    this.networkCloseEvent.Reset();

                // The caches are cleared before the network opens, so packets from an earlier read
                // cannot mix with the new one.
                this.Clear();
                
				this.RaiseFaultReadingStartedEvent(NetworkProtocol.J1708);
               
				this.network.Open(this.adapter, 0, 0);

                // faultReadingEvent is set once the network is open, and the catch block sets it
                // too, so it is signalled whether or not opening succeeds.
                FaultProcessor.faultReadingEvent.Set();

				this.RegisterNetworkEvents();
                this.network.DetectDevices();
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
                this.UnregisterNetworkEvents();
                this.CurrentState = FaultModelState.Initialized;
                RaiseErrorEvent(NetworkProtocol.J1708, ex);

                FaultProcessor.faultReadingEvent.Set();
            }

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 InternalReadFaults, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Starts a reset of the given devices: sets ResettingInactiveFaults, opens the network and
        /// registers handlers. For each address it requests engine speed and calls Reset, which can
        /// block for up to 20 seconds per device. It then starts a one-shot timer that calls
        /// OnFaultResetCompleteCallback after timeout milliseconds.
        /// </summary>
        protected override void InternalResetFaults(uint[] deviceAddressList, long timeout)
        {
            Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 InternalResetFaults, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            try
            {
                CurrentState = FaultModelState.ResettingInactiveFaults;

                this.networkCloseEvent.Reset();
				this.network.Open(this.adapter, 0, 0);
                                
				this.RegisterNetworkEvents();

                foreach (uint deviceAddress in deviceAddressList)
                {
                    this.SendRequest(deviceAddress, pidEngineSpeed);
                    Reset(deviceAddress);
                }
                
                // The timeout runs from the moment all devices have been processed, not from the
                // start of the call.
                this.activityCompletionTimer = new Timer(new TimerCallback(this.OnFaultResetCompleteCallback), null, timeout, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                Utils.TryLog(LogCategory.FaultModel_FaultModel, ex);
            	this.UnregisterNetworkEvents();
                resetDevices.Clear();
                this.CurrentState = FaultModelState.Ready;
                RaiseErrorEvent(NetworkProtocol.J1708, ex);
            }

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 InternalResetFaults, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        #region private methods

        /// <summary>
        /// Classifies a packet by its first data byte, which is compared with the PID constants.
        /// Unknown PIDs give Other. Packet data is assumed to have at least one byte.
        /// </summary>
        private PacketType GetPacketType(IJ1708Packet packet)
		{
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 GetPacketType, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

			PacketType type;
			byte[] data;
			data = packet.Data;
            
			switch ((uint)data[0])
			{
				case pidDiagnosticCode:
					type = PacketType.Fault;
					break;

				case pidLampStatus:
					type = PacketType.LampStatus;
					break;
                    
                case pidResetACK:
                    type = PacketType.ResetACK;
                    break;
                    
                case pidEngineSpeed:
                    type = PacketType.EngineSpeed;
                    break;
                    
                case pidVehicleSpeed:
                    type = PacketType.VehicleSpeed;
                    break;
                    
				default :
					type = PacketType.Other;
					break;
			}

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 GetPacketType, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
			return type;
		}

		/// <summary>
		/// Splits a fault packet into faults. Each entry is an identifier byte and a code byte,
		/// plus an occurrence count byte when bit 0x80 of the code byte is set. Parsing stops once
		/// index passes endIndex, which is the smaller of data[1] and Length-2. Example: {0xC2, 4,
		/// 0x10, 0x85, 0x02, 0x11} gives endIndex 4 and one fault: Source 272, Pid, active, failure
		/// mode 5, count 2. The index then reaches 5 and the loop ends.
		/// </summary>
		private void ParsePacket(byte[] data, out J1708Fault[] faults)
		{
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 ParsePacket, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            List<J1708Fault> faultArrayList;
			faultArrayList = new List<J1708Fault>();

			int endIndex;
			// Data of one byte or less makes endIndex -1, so the loop does not run and no faults
			// are returned.
			endIndex = (data.Length > messageLengthIndex) ? Math.Min(data[messageLengthIndex], data.Length - 2) : -1;

			int index;
			index = originalPidIndex;
            
			while (endIndex - index >= 0)
			{
				// A code byte that announces a count byte missing from the packet ends parsing
				// instead of reading past the end of the array.
				if ((data[index + 1] & occurrenceCountMask) == occurrenceCountMask && index + 2 >= data.Length)
				{
					break;
				}

				J1708Fault fault;
				fault = new J1708Fault();
				
				fault.Source = ((data[index + 1] & extendedPidMask) == extendedPidMask) ? data[index] : data[index] + extendedPidIncrementer;
				fault.SourceType = ((data[index + 1] & diagnosticCodeTypeMask) == diagnosticCodeTypeMask) ? FaultSource.Sid : FaultSource.Pid;
				fault.IsActive = ((data[index + 1] & faultStatusMask) == activeFault);
				fault.FailureMode = (data[index + 1] & failureModeMask);

                if ((data[index + 1] & occurrenceCountMask) == occurrenceCountMask)
                {
                    fault.OccurrenceCount = data[index + 2];
                    index += 3;
                    fault.IsOCIncluded = true;
                }
                else
                {
                    // A fault sent without a count byte is recorded with a count of 1 and
                    // IsOCIncluded false. CacheFaults may later replace that count with a cached
                    // one.
                    fault.OccurrenceCount = 1;
                    fault.IsOCIncluded = false;
                    index += 2;
                }

				Utils.Log(LogCategory.FaultModel, "Fault --> {0}", fault.ToString());
                faultArrayList.Add(fault);
			}
            
            faults = faultArrayList.ToArray();
            
            Utils.Log(LogCategory.FaultModel, "[End] - J1708 ParsePacket, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
		}

        /// <summary>
        /// Parses lamp states from data byte 1. Example: 0x19 gives red = 1 (On), amber = 0x08
        /// &gt;&gt; 2 = 2 (Error) and protect = 0x10 &gt;&gt; 4 = 1 (On).
        /// </summary>
        private void ParsePacket(IJ1708Packet packet, out Dictionary<LampType, LampStatus> lampStatus)
		{
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 ParsePacket, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

			byte[] Data = packet.Data;
			lampStatus = new Dictionary<LampType, LampStatus>();
           
			lampStatus[LampType.RedStopLamp] = this.lampStatus[Data[1] & redStopLampMask];
			lampStatus[LampType.AmberWarningLamp] = this.lampStatus[(Data[1] & amberWarningLampMask) >> amberWarningLampShift];
			lampStatus[LampType.ProtectLamp] = this.lampStatus[(Data[1] & protectLampMask) >> protectLampShift];

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 ParsePacket, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
		}

        /// <summary>
        /// Stores the sender's vehicle speed (byte 1 times 0.5) and sets the event that Reset waits
        /// on.
        /// </summary>
        private void ParseVehicleSpeedPacket(IJ1708Packet packet)
        {
            byte[] Data = packet.Data;
            uint deviceAddress = packet.MID;
            double speed = Data[1] * mphBitResolutionVehicleSpeed;

            this.vehicleSpeed[deviceAddress] = speed;
            this.vehicleSpeedPacketParsingEvent.Set();
        }

        /// <summary>
        /// Builds a 16-bit value with byte 2 as the high byte and byte 1 as the low byte. highByte
        /// has its low bits forced to 1 and lowByte has its high bits forced to 1, so ANDing them
        /// keeps both. Example: byte 1 = 0x40 and byte 2 = 0x1F give 0x1FFF &amp; 0xFF40 = 0x1F40 =
        /// 8000, which becomes 2000 rpm.
        /// </summary>
        private void ParseEngineSpeedPacket(IJ1708Packet packet)
        {
            byte[] Data = packet.Data;
            uint deviceAddress = packet.MID;
            short lowByteMask = 0xFF;
            uint highByteMask = 0xFF00;
            short highByte = Data[2];
            byte byteShift = 0x08;
            
            highByte <<= byteShift;
            highByte |= lowByteMask;
            short lowByte = Data[1];
               
            uint lowByteWithMask = (uint)lowByte | highByteMask;

            ushort rawValue = (ushort)(highByte & lowByteWithMask);
            double rpm = rawValue * rpmBitResolutionEngineSpeed;

            this.engineSpeed[deviceAddress] = rpm;
            this.engineSpeedPacketParsingEvent.Set();
        }

        /// <summary>
        /// Reads the reset result from bit 0x80 of data byte 3: set means success, clear means
        /// failure with ResetErrorCode.Unknown. Either way the device leaves the pending list,
        /// which may complete the reset.
        /// </summary>
        private void ProcessResetAck(IJ1708Packet packet)
        {
            Utils.Log(LogCategory.FaultProcessor, "Reset ack Packet = {0}", packet);
            
            byte[] Data = packet.Data;
            if (Data != null)
            {
                bool resetSuccessful = ((Data[3] & 0x80) == 0x80) ? true : false;
                this.RaiseFaultResetUpdateEvent(NetworkProtocol.J1708,
                                            packet.MID,
                                            resetSuccessful,
                                            (resetSuccessful == true ? ResetErrorCode.None : ResetErrorCode.Unknown));
                RemoveResetDevice(packet.MID);
            }
        }

        /// <summary>
        /// Handles a fault packet for a device whose read is still Requested. The faults are merged
        /// into the cache and the sample counter is advanced. An update is published when the cache
        /// changed or the last sample arrived. Packets from undetected or finished devices are
        /// discarded.
        /// </summary>
        private void ProcessFaults(IJ1708Packet packet)
        {
			IFault[] fault;
			Dictionary<LampType, LampStatus> lampStatus; 
			byte[] Data;

			lock (packetReceivedLock)
			{
                bool allFaultRead = false;
				fault = new IFault[0];
				lampStatus = new Dictionary<LampType, LampStatus>();

				Data = packet.Data;

                if (faultsReceived.ContainsKey(packet.MID) && deviceFaultReadStatus[packet.MID] == FaultReadStatus.Requested)
                {
                    J1708Fault[] tempFaults;
                    ParsePacket(Data, out tempFaults);
                    allFaultRead = CacheFaults(tempFaults, packet.MID);

                    // One slot of the per-device counter array counts received fault samples. The
                    // read completes when the count reaches maxSamples. With the default of 3,
                    // that happens on the third fault packet.
                    faultsReceived[packet.MID][(uint)PacketType.Fault] = faultsReceived[packet.MID][(uint)PacketType.Fault] + 1;

                    if (faultsReceived[packet.MID][(uint)PacketType.Fault] == maxSamples)
                    {
                        deviceFaultReadStatus[packet.MID] = FaultReadStatus.Complete;
                        allFaultRead = true;
                    }

                    // An update carries all cached faults for the device, not just the ones in
                    // this packet, because listeners receive the whole set each time.
                    if (allFaultRead)
                    {
                        Dictionary<string, J1708Fault>.ValueCollection faults;
                        faults = faultsCache[packet.MID].Values;
                        fault = new IFault[faults.Count];
                        int count = 0;
                        foreach (J1708Fault fault1 in faults)
                        {
                            fault[count++] = fault1;
                        }

                        // Lamp states are attached only to the final, Complete update. Updates
                        // sent earlier in the read carry an empty lamp dictionary.
                        if (deviceFaultReadStatus[packet.MID] == FaultReadStatus.Complete && lampsCache.ContainsKey(packet.MID))
                        {
                            lampStatus = lampsCache[packet.MID];
                        }
                        else
                        {
                            lampStatus = new Dictionary<LampType, LampStatus>();
                        }

                        UpdateFaultInformation(packet.MID, fault, lampStatus);

                        foreach (IFault localFault in fault)
                        {
                            Utils.Log(LogCategory.FaultModel, "Fault --> {0}", localFault.ToString());
                        }
                    }
                }
				else
				{
					Utils.Log(LogCategory.FaultModel, "Discarded fault packet");
				}
			}
        }

        /// <summary>
        /// Caches lamp states and decides whether to publish them. While a device's read is
        /// pending, or before the device is detected, the states are only cached, to be attached to
        /// the final fault update. After the read has finished, the first lamp packet is cached and
        /// published with an empty fault list. Any later lamp packet is discarded.
        /// </summary>
        private void ProcessLamps(IJ1708Packet packet)
        {
            IFault[] fault = new IFault[0];
            Dictionary<LampType, LampStatus> lampStatus = new Dictionary<LampType, LampStatus>();

			lock (packetReceivedLock)
			{
				if ((faultsReceived.ContainsKey(packet.MID) && deviceFaultReadStatus[packet.MID] == FaultReadStatus.Requested) ||
				    !faultsReceived.ContainsKey(packet.MID))
				{
					ParsePacket(packet, out lampStatus);
					lampsCache[packet.MID] = lampStatus;
				}
				else if (faultsReceived.ContainsKey(packet.MID) && deviceFaultReadStatus[packet.MID] != FaultReadStatus.Requested && !lampsCache.ContainsKey(packet.MID))
				{
					ParsePacket(packet, out lampStatus);
					lampsCache[packet.MID] = lampStatus;
					UpdateFaultInformation(packet.MID, fault, lampStatus);
				}
				else
				{
					Utils.Log(LogCategory.FaultModel, "Discarded lamp packet");
				}			
			}
        }

        /// <summary>
        /// Drops the device from the pending reset list and checks the remaining count while
        /// holding faultDataLock. When the list is empty, the reset is finished straight away
        /// instead of waiting for the timer.
        /// </summary>
        private void RemoveResetDevice(uint deviceAddress)
        {
            int count = 0;
            lock (faultDataLock)
            {
                resetDevices.Remove(deviceAddress);
                count = this.resetDevices.Count;
            }
            if (count == 0)
            {
                OnFaultResetCompleteCallback(null);
            }
        }

        #region Network Events

        /// <summary>
        /// Empties every per-read cache, including the read statuses, so a new read starts with no
        /// devices.
        /// </summary>
        private void Clear()
        {
            Utils.Log(LogCategory.FaultModel, "[Begin] - J1708 Clear, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

			this.faultSystem.Clear();
            this.faultsReceived.Clear();
            this.faultsCache.Clear();
            this.lampsCache.Clear();
            this.engineSpeed.Clear();
            this.vehicleSpeed.Clear();
            this.deviceFaultReadStatus.Clear();

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 Clear, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Subscribes the handlers to the network's events. Each read or reset calls this once, and
        /// the completion and error paths call UnregisterNetworkEvents.
        /// </summary>
        private void RegisterNetworkEvents()
        {
            Utils.Log(LogCategory.FaultModel, "[Start] - J1708 RegisterNetworkEvents, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            network.PacketReceivedEvent += new J1708PacketReceived(this.OnPacketReceived);
            network.DeviceDetectedEvent += new DeviceDetected(this.OnDeviceDetected);
            network.DetectionEndEvent += new EventHandler(this.OnDeviceDetectionEnd);
            network.DetectionStartEvent += new EventHandler(this.OnDeviceDetectionStarted);
            network.ErrorEvent += new ThreadExceptionEventHandler(this.OnNetworkError);

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 RegisterNetworkEvents, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }

        /// <summary>
        /// Removes the same five handlers. Removing a delegate that is not subscribed leaves the
        /// event unchanged, so this can run on paths where registration may not have happened.
        /// </summary>
        private void UnregisterNetworkEvents()
        {
            Utils.Log(LogCategory.FaultModel, "[Start] - J1708 UnregisterNetworkEvents, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());

            network.PacketReceivedEvent -= new J1708PacketReceived(this.OnPacketReceived);
            network.DeviceDetectedEvent -= new DeviceDetected(this.OnDeviceDetected);
            network.DetectionEndEvent -= new EventHandler(this.OnDeviceDetectionEnd);
            network.DetectionStartEvent -= new EventHandler(this.OnDeviceDetectionStarted);
            network.ErrorEvent -= new ThreadExceptionEventHandler(this.OnNetworkError);

            Utils.Log(LogCategory.FaultModel, "[End] - J1708 UnregisterNetworkEvents, Thread ID = {0}",
                                            Thread.CurrentThread.ManagedThreadId.ToString());
        }
        #endregion



        /// <summary>
        /// Merges parsed faults into the device cache under the key "Source-FailureMode", for
        /// example "272-5", and returns true if any fault was new or differed from its cached
        /// entry. The caller holds packetReceivedLock.
        /// </summary>
        private bool CacheFaults(J1708Fault[] faults, uint deviceAddress)
        {
			bool newFaultPresent;
			newFaultPresent = false;
            if (!faultsCache.ContainsKey(deviceAddress))
            {
                faultsCache[deviceAddress] = new Dictionary<string, J1708Fault>();
            }

            foreach (J1708Fault fault in faults)
            {
                string key;
                key = fault.Source + hyphen + fault.FailureMode;

                if (faultsCache[deviceAddress].ContainsKey(key))
                {
                    // A packet without a count byte inherits the cached count, so a fault first
                    // seen with a count does not lose it on a later sample.
                    if (faultsCache[deviceAddress][key].IsOCIncluded && (!fault.IsOCIncluded))
                    {
                        fault.OccurrenceCount = faultsCache[deviceAddress][key].OccurrenceCount;
                        fault.IsOCIncluded = true;
                    }

                   Fault tempFault;
                   tempFault = faultsCache[deviceAddress][key];
                   // Only a changed fault replaces the cached one and marks the cache as changed.
                   // An identical repeat leaves newFaultPresent false, so no update is published
                   // for it.
                   if (tempFault.Equals(fault) == false)
                   {
                       faultsCache[deviceAddress][key] = fault;
                       newFaultPresent = true;
                   }
                }
                else
                {
                    faultsCache[deviceAddress][key] = fault;
                    newFaultPresent = true;
                }
            }

            // The logged count is read before ProcessFaults increments it, so it is one less than
            // the number of samples including this one.
            Utils.Log(LogCategory.FaultProcessor, "Count of sample = {0}", faultsReceived[deviceAddress][(uint)PacketType.Fault]);

            return newFaultPresent;
        }

        /// <summary>
        /// Decides whether a device may be reset. It waits for vehicle and engine speed packets,
        /// and each event is reset before its wait, so only a packet parsed during the wait
        /// releases it early. A nonzero stored speed for this address blocks the reset with
        /// SpeedDetected. Otherwise a reset request is written.
        /// </summary>
        private void Reset(uint deviceAddress)
        {
            vehicleSpeedPacketParsingEvent.Reset();
            vehicleSpeedPacketParsingEvent.WaitOne(vehicleSpeedEventTimeout, false);

            engineSpeedPacketParsingEvent.Reset();
            engineSpeedPacketParsingEvent.WaitOne(engineSpeedEventTimeout, false);

            bool isEngineSpeedPresent = false;
            bool isVehicleSpeedPresent = false;

            if (vehicleSpeed.ContainsKey(deviceAddress))
            {
                if (vehicleSpeed[deviceAddress] != 0)
                {
                    isVehicleSpeedPresent = true;
                }
            }

            if (engineSpeed.ContainsKey(deviceAddress))
            {
                if (engineSpeed[deviceAddress] != 0)
                {
                    isEngineSpeedPresent = true;
                }
            }

            // A device with no stored speed entry is treated like one reporting zero, so the reset
            // request is still sent.
            if (!isEngineSpeedPresent && !isVehicleSpeedPresent)
            {
                // The request carries pidResetDiagnosticCode, the value 3, the device address and
                // two fixed bytes. It is sent with the same priority as ordinary requests.
                network.Write(new J1708Packet()
                {
                    MID = deviceAddress,
                    Priority = requestPidPriority,
                    Data = new byte[] { (byte)pidResetDiagnosticCode, 3, (byte)deviceAddress, 0x00, 0x80 }
                });
            }
            else
            {
                RaiseFaultResetUpdateEvent(NetworkProtocol.J1708,
                                            deviceAddress,
                                            false,
                                            ResetErrorCode.SpeedDetected);
                // A device rejected for speed is removed here without calling RemoveResetDevice,
                // so this path does not trigger reset completion by itself.
                resetDevices.Remove(deviceAddress);
            }
        }

        /// <summary>
        /// Sends a request packet to one device. The data is pidRequest followed by the PID being
        /// asked for, for example pidDiagnosticCode to ask for faults.
        /// </summary>
        private void SendRequest(uint destinationAddress, uint pid)
        {
           Utils.Log(LogCategory.FaultProcessor, "[Begin] - J1708 SendRequest, Thread ID = {0}",
                                           Thread.CurrentThread.ManagedThreadId.ToString());

			J1708Packet packet;
			packet = new J1708Packet();
			packet.MID = destinationAddress;
			packet.Priority = requestPidPriority;
			packet.Data = new byte[]{(byte)pidRequest, (byte)pid};
			network.Write(packet);

            Utils.Log(LogCategory.FaultProcessor, "[End] - J1708 SendRequest, Thread ID = {0} , packet send = {1}",
                                            Thread.CurrentThread.ManagedThreadId.ToString(), packet.ToString());
        }

		/// <summary>
		/// Pushes fault and lamp data into the shared device store, then clones that device's
		/// faults and device object under faultDataLock. The update event is raised after the lock
		/// is released, with the copies.
		/// </summary>
		private void UpdateFaultInformation(uint deviceAddress, IFault[] fault, Dictionary<LampType, LampStatus> lampStatus)
		{
			IDevice device;
			device = CreateDevice(NetworkProtocol.J1708, deviceAddress);

			this.UpdateData(device,
                            fault,
                            lampStatus);

			IFaults clonedFaults;
			IDevice fMDevice;
			lock (faultDataLock)
			{
				clonedFaults = (IFaults)faultSystem[deviceAddress].Faults.Clone();
				fMDevice = faultSystem[deviceAddress].Device;
			}
			this.RaiseFaultUpdateEvent(fMDevice, clonedFaults);
		}

        #endregion

        #region Properties

        /// <summary>
        /// Thread-safe processor state. The setter raises a state changed event only when the value
        /// actually changes, and raises it while still holding stateLock, so listeners see state
        /// changes in order.
        /// </summary>
        private FaultModelState CurrentState
        {
			get
			{
				FaultModelState localState;

				lock (stateLock)
				{
					localState = this.state;
				}

				return localState;
			}
            set
            {
				lock (stateLock)
				{
					if (value != this.state)
					{
						this.state = value;
						this.RaiseStateChangedEvent(NetworkProtocol.J1708, this.state);
					}
				}
            }
        }

        #endregion
    }
}
