using System;
using System.Collections.Generic;
using System.Threading;

namespace Torlalor.ServiceEngineering.NetworkCommunication {
    /// <summary>
    /// Represents the J1708 network
    /// </summary>
    public class J1708Network : IJ1708Network, INetwork {

        #region Internals
        /// <summary>
        /// Timeout handed to the detector on each DetectDevices call; its unit is whatever
        /// J1708DeviceDetection.DetectDevices expects.
        /// </summary>
        private const uint detectionTimeout = 10000;
        public const uint pidRequest = 0x00;
        public const uint pidComponentIdentification = 0xF3;
        public const uint pidPage1Extension = 0xFF;
        public const uint DefaultPriority = 7;
        public const uint addressOffboardDiagnosticsOne = 0xAC;
        /// <summary>
        /// Client IDs above this are treated as "not connected"; uint.MaxValue is the sentinel
        /// stored whenever no client is open, so cleanUpOpenCall skips the disconnect.
        /// </summary>
        private const uint maxClientID = 127;
        private RP1210A _communicator;
        private J1708DeviceDetection _detector;
        private J1708AsyncReader _reader;
        private J1708Filter _filter;
        private string dllName;

        private uint clientId;
        private IVendorDevice vendorDevice;
        private uint txBufferSize;
        private uint rxBufferSize;

        /// <summary>
        /// The State type represents the state of the Network
        /// </summary>
        enum State {
            /// <summary>
            /// The Network is not initialized
            /// </summary>
            Uninitialized,
            /// <summary>
            /// The Network is open
            /// </summary>
            Opened,
            /// <summary>
            /// The Network is closed
            /// </summary>
            Closed,
            /// <summary>
            /// The Network is in a bad state
            /// </summary>
            Bad
        }
        /// <summary>
        /// The state of this network
        /// </summary>
        private State state;

        /// <summary>
        /// Kept as a field but status queries build their own struct in internalGetHardwareStatus.
        /// </summary>
        private RP1210A.HardwareStatus hardwareStatus = new RP1210A.HardwareStatus();
        /// <summary>
        /// True from setDeviceDetectionFilters until detection ends, errors or is cancelled; while
        /// set, filter edits are refused because the hardware is temporarily accept-all.
        /// </summary>
        private bool detectionInProgress;
        private uint sourceAddress;

        /// <summary>
        ///  Represents the fields of a J1708 packet
        /// </summary>
        enum Offset {
            Priority = 0,
            /// <summary>
            /// Field offsets derive from sizes: Priority at 0, Mid at 1, Data at 2.
            /// </summary>
            Mid = Priority + Size.Priority,
            Data = Mid + Size.Mid
        }
        /// <summary>
        /// Represents the sizes of fields in a J1708 Packet
        /// </summary>
        enum Size {
            Priority = 1,
            Mid = 1
        }
        #endregion Internals

        /// <summary>
        /// Creates an empty J1708Network
        /// </summary>
        public J1708Network() {
            _communicator = null;
            _detector = null;
            _reader = null;
            _filter = null;
            // uint.MaxValue marks "no client"; it is above maxClientID, so no disconnect is
            // attempted before a connect succeeds.
            this.clientId = uint.MaxValue;
            state = State.Uninitialized;
            detectionInProgress = false;
            dllName = null;
            // Every instance starts on the off-board diagnostics address; subclasses may change it
            // through the protected setter.
            this.SourceAddress = addressOffboardDiagnosticsOne;
        }

        /// <summary>
        /// Opens the J1708Network
        /// </summary>
        /// <param name="device">
        /// A IVendorDevice that was discovered using the IVendorDiscovery interface.
        /// </param>
        /// <param name="txBufferSize">
        /// Size of the transmit buffer
        /// </param>
        /// <param name="rxBufferSize">
        /// Size of the receive buffer.
        /// </param>
        /// <exception  cref="T:System.InvalidOperationException">If this instance is in a bad state.
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">If the argument is null
        /// </exception>
        public void Open(IVendorDevice device, uint txBufferSize, uint rxBufferSize) {
            // Open is allowed only from Uninitialized or Closed; a Bad instance can never be
            // reopened.
            if (state != State.Uninitialized && state != State.Closed) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }

            if (device == null) {
                throw new ArgumentNullException("Argument null (device).");
            }

            // The static list is shared by all instances; the check keeps two networks from
            // transmitting with the same MID.
            if (sourceAddressesInUse.Contains(sourceAddress)) {
                throw new SourceAddressInUseException("Source address:" + sourceAddress + " is already in use.");
            }
                       
            this.vendorDevice = device;
            this.txBufferSize = txBufferSize;
            this.rxBufferSize = rxBufferSize;

            // Must be set before the first use of communicator, which loads the DLL by this name
            // lazily.
            dllName = device.Vendor.DLLFileName;

            try {
                // This first touch of communicator creates the RP1210A instance; filter, reader
                // and detector are built later and capture this clientId.
                uint clientId = communicator.ClientConnect(vendorDevice.DeviceID, RP1210A.Protocol.J1708, txBufferSize, rxBufferSize, false);
                this.clientId = clientId;
                // The filter may already exist from an earlier open with an old client ID and
                // communicator, so it is pointed at the new ones explicitly.
                filter.ClientID = this.clientId;
                filter.Communicator = this.communicator;
                // State must be Opened before setFilter, which only acts in Opened or Closed.
                this.state = State.Opened;
                setFilter();
                registerEvents();
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "Open, Client ID = {0}", clientId);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                // Undoes a partial connect so the next Open does not leak a client or stay Opened.
                cleanUpOpenCall();
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.Open().", nex);
            }
            catch (Exception e)
            {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, e);
                cleanUpOpenCall();
                throw;
            }
        }

        /// <summary>
        /// Set the filters on the hardware.
        /// </summary>
        private void setFilter() {
            // With listeners present the hardware filter is reloaded in the enabled form; with
            // none, or once closed, in the disabled form.
            if (state == State.Opened && this.PacketReceivedEventHolder != null) {
                this.filter.reloadHardwareFilter(true);
            }

            if (state == State.Closed || (state == State.Opened && this.PacketReceivedEventHolder == null)) {
                this.filter.reloadHardwareFilter(false);
            }
        }

        /// <summary>
        /// recover from open failure
        /// </summary>
        private void cleanUpOpenCall() {
            // Only a connected client ID (0..maxClientID) is disconnected; the sentinel
            // uint.MaxValue is skipped.
            if (this.clientId <= J1708Network.maxClientID) {
                this.communicator.ClientDisconnect(this.clientId);
                this.clientId = uint.MaxValue;
            }
            if (this.state == State.Opened) {
                this.state = State.Closed;
            }
        }

        /// <summary>
        /// Closes a J1708Network
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException"> If an exceptional situation occurs while trying to close. Implementations specific exception.</exception>
        public void Close() {

            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }

            try {
                // The reader is stopped before the disconnect so it does not read from a client
                // that is going away.
                this.reader.Stop();
                this.state = State.Closed;
                // Runs after state becomes Closed so the filter is reloaded in its disabled form.
                setFilter();
                this.communicator.ClientDisconnect(this.clientId);
                // Must precede nulling _reader and _detector; otherwise the getters would build
                // fresh objects just to unsubscribe.
                unregisterEvents();
                this.clientId = uint.MaxValue;
                this._reader = null;
                // Dropping the communicator and detector makes the next Open rebuild them; _filter
                // is kept and given the new client ID and communicator.
                this._communicator = null;
                this._detector = null;
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                // Any adapter failure leaves the instance Bad, after which Open refuses it.
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.Close().", nex);
            }
        }

        /// <summary>
        /// Device detection
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while trying to detect devices. Implementations specific exception.</exception>
        public void DetectDevices() {
            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }
            try {
                // Filters are cleared to accept-all before detection starts; detection end, error
                // or cancel restores them.
                setDeviceDetectionFilters();
                detector.DetectDevices(detectionTimeout);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.DetectDevices().", nex);
            }
        }

        /// <summary>
        /// Cancel detect
        /// </summary>
        public void CancelDetect() {
            if (this._detector != null) {
                this.detector.CancelDetect();
            }
            // Runs even with no detector or no detection; resetDeviceDetectionFilters does nothing
            // unless detection was in progress.
            resetDeviceDetectionFilters();
        }

        /// <summary>
        /// Returns current network status
        /// </summary>
        /// <returns>IHardwareStatus
        /// </returns>
        /// <exception cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception cref="NetworkException">If an exceptional situation occurs while trying to get the hardware status. Implementations specific exception.</exception>
        public IHardwareStatus GetHardwareStatus() {
            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }
            try {

                return this.internalGetHardwareStatus();
            }
            catch (RP1210A.NetworkException nex) {
                throw ExceptionConverter.ToNetworkException("Exceptpion caught while querying adapter version.", nex);
            }
        }

        /// <summary>
        /// Returns current network status
        /// </summary>
        /// <returns>IHardwareStatus</returns>
        private IHardwareStatus internalGetHardwareStatus() {
            RP1210A.HardwareStatus status = new RP1210A.HardwareStatus();
            // Non-blocking query; only the J1708 part of the status is reported, and the last flag
            // is always false.
            communicator.GetHardwareStatus(this.clientId, ref status, RP1210A.BlockingCall.No);
            return new HardwareStatus(status.DeviceLocated, (DeviceLocationEnum)status.DeviceLocation, status.J1708.NumClients, status.J1708.LinkActive, status.J1708.TrafficDetected, false);
        }

        /// <summary>
        /// Gets the device associated with this network
        /// </summary>
        public IVendorDevice VendorDevice {
            get { return vendorDevice; }
        }

        /// <summary>
        /// Gets the configured transmit buffer size
        /// </summary>
        public uint TxBufferSize {
            get { return txBufferSize; }
        }

        /// <summary>
        /// Gets the configured receive buffer size
        /// </summary>
        public uint RxBufferSize {
            get { return rxBufferSize; }
        }

        /// <summary>
        /// Gets the source address to be used for transmitting J1708 packets
        /// </summary>
        public uint SourceAddress {
            get { return sourceAddress; }
            protected set { sourceAddress = value; }
        }

        /// <summary>
        /// Gets the network that is associated with this network
        /// </summary>
        public NetworkProtocol Network {
            get { return NetworkProtocol.J1708; }
        }

        /// <summary>
        /// Raised when the detection has started
        /// </summary>
        public event EventHandler DetectionStartEvent;

        /// <summary>
        /// Raised when device detection is detected
        /// </summary>
        public event DeviceDetected DeviceDetectedEvent;

        /// <summary>
        /// Raised when the detection has ended
        /// </summary>
        public event EventHandler DetectionEndEvent;

        /// <summary>
        /// Raised on Error
        /// </summary>
        public event System.Threading.ThreadExceptionEventHandler ErrorEvent;

        /// <summary>
        /// Private backing store behind PacketReceivedEvent; its null state decides whether the
        /// hardware filter is enabled.
        /// </summary>
        private event J1708PacketReceived PacketReceivedEventHolder;

        /// <summary>
        /// Transmits a J1708 packet
        /// </summary>
        /// <param name="packet">
        /// J1708 packet to be sent
        /// </param>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while transmiting. Implementations specific exception.</exception>
        public void Write(IJ1708Packet packet) {
            if (packet == null) {
                throw new ArgumentNullException("Argument null (packet).");
            }

            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }

            internalWrite(packet);
        }

        /// <summary>
        /// Add a filter
        /// </summary>
        /// <param name="mask">mask</param>
        /// <param name="match">match</param>
        /// <exception cref="InvalidOperationException">If the network is not opened, or if device detection is in progress.</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while validating packet. Implementations specific exception.</exception>
        public void AddFilter(IJ1708Packet mask, IJ1708Packet match) {
            if (mask == null)
                throw new ArgumentNullException("Argument null (mask).");

            if (match == null)
                throw new ArgumentNullException("Argument null (match).");

            if (state != State.Opened)
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");

            if (detectionInProgress)
                throw new InvalidOperationException("Device detection is in progress on the J1708 Network. Filters cannot be changed.");

            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "J1708Network: Adding filter: mask:{0} match:{1}", mask, match);

            try {
                filter.AddFilter(mask, match);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.AddFilter().", nex);
            }
        }

        /// <summary>
        /// Remove a filter
        /// </summary>
        /// <param name="mask">mask</param>
        /// <param name="match">match</param>
        /// <returns>true if removed, else false</returns>
        /// <exception cref="InvalidOperationException">If the network is not opened, if AddFilter() was not called, or if device detection is in progress.</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while removing the filter. Implementations specific exception.</exception>
        /// <exception  cref="ArgumentNullException">If an argument is null</exception>
        public bool RemoveFilter(IJ1708Packet mask, IJ1708Packet match) {
            if (mask == null)
                throw new ArgumentNullException("Argument null (mask).");

            if (match == null)
                throw new ArgumentNullException("Argument null (match).");

            if (state != State.Opened)
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");

            // filter is a lazily built property, so it is never null here and this check never
            // throws.
            if (filter == null)
                throw new InvalidOperationException("AddFilter() not called");

            if (detectionInProgress)
                throw new InvalidOperationException("Device detection is in progress on the J1708 Network. Filters cannot be changed.");

            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "Removing filter: mask:{0} match:{1}", mask, match);

            try {
                return filter.RemoveFilter(mask, match);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.RemoveFilter().", nex);
            }
        }

        /// <summary>
        /// Get the currently loaded filters
        /// </summary>
        /// <param name="mask">mask</param>
        /// <param name="match">match</param>
        /// <exception cref="InvalidOperationException">If the network is not opened, if AddFilter() was not called, or if device detection is in progress.</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while getting the filters. Implementations specific exception.</exception>
        public void GetFilters(out IJ1708Packet[] mask, out IJ1708Packet[] match)
        {
            if (state != State.Opened)
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");

            if (filter == null)
                throw new InvalidOperationException("AddFilter() not called");

            try
            {
                filter.GetFilters(out mask, out match);
            }
            catch (RP1210A.NetworkException nex)
            {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.GetFilters().", nex);
            }
        }

        /// <summary>
        /// Test if the filter is loaded on the hardware
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while testing the filter. Implementations specific exception.</exception>
        public bool FilterExists(IJ1708Packet mask, IJ1708Packet match) {
            if (mask == null)
                throw new ArgumentNullException("Argument null (mask).");

            if (match == null)
                throw new ArgumentNullException("Argument null (match).");

            if (state != State.Opened)
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");

            // Unlike the other filter edits, this query is allowed during device detection.
            try {
                return filter.FilterExists(mask, match);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.FilterExists().", nex);
            }
        }

        /// <summary>
        /// Clear all filters
        /// </summary>
        /// <exception cref="InvalidOperationException">If the network is not opened or if device detection is in progress</exception>
        /// <exception cref="NetworkException">If an exceptional situation occurs while clearing the filters. Implementations specific exception.</exception>
        public void ClearFilters() {
            if (state != State.Opened)
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");

            if (detectionInProgress) {
                throw new InvalidOperationException("Device detection is in progress on the J1708 Network. Filters cannot be changed.");
            }

            // The property always builds a filter, so this branch always runs.
            if (filter != null) {
                try {
                    filter.ClearFilters();
                }
                catch (RP1210A.NetworkException nex) {
                    Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                    this.state = State.Bad;
                    throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.ClearFilters().", nex);
                }
            }
        }

        /// <summary>
        /// Locks the hardware level filter - locks out filter made through AddFilter.
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while locking the hardware filter. Implementations specific exception.</exception>
        public void LockHardwareFilter() {
            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }

            try {
                filter.LockHardwareFilter();
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.LockHardwareFilter().", nex);
            }
        }
        /// <summary>
        /// Unlocks the hardware level filter.
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while unlocking the hardware filter. Implementations specific exception.</exception>
        public void UnlockHardwareFilter() {
            if (state != State.Opened) {
                throw new InvalidOperationException("J1708 Network is in the \"" + state + "\" state.");
            }

            try {
                filter.UnlockHardwareFilter();
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.UnlockHardwareFilter().", nex);
            }
        }

        /// <summary>
        /// Occurs when the network receives a packet
        /// </summary>
        /// <exception  cref="InvalidOperationException">If the network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while receiving a packet. Implementations specific exception.</exception>
        public event J1708PacketReceived PacketReceivedEvent
        {
            add
            {
                // Each change of subscribers reloads the hardware filter, since the first
                // subscriber enables it and the last removal disables it.
                PacketReceivedEventHolder += value;
                setFilter();
            }
            remove
            {
                PacketReceivedEventHolder -= value;
                setFilter();
            }
        }

        /// <summary>
        /// Sends a PID request on the bus
        /// </summary>
        /// <param name="pid">The PID to send a request for</param>
        internal void sendPidRequest(uint pid) {
            J1708Packet request = new J1708Packet();
            request.Priority = DefaultPriority;
            // PIDs below 255 are requested with PID 0 and the PID byte; 255 and above use the
            // page-1 extension byte 0xFF first, and only the low byte of pid is sent, e.g. 0x1F3
            // becomes { 0, 0xFF, 0xF3 }.
            if (pid < pidPage1Extension) {
                request.Data = new byte[] { (byte)pidRequest, (byte)pid };
            }
            else
            {
                request.Data = new byte[] { (byte)pidRequest, (byte)pidPage1Extension, (byte)pid };
            }
            this.Write(request);
        }

        /// <summary>
        /// Same encoding as sendPidRequest but skips Write's null and state checks, for internal
        /// callers such as detection.
        /// </summary>
        internal void internalSendPidRequest(uint pid)
        {
            J1708Packet request = new J1708Packet();
            request.Priority = DefaultPriority;
            if (pid < pidPage1Extension)
            {
                request.Data = new byte[] { (byte)pidRequest, (byte)pid };
            }
            else
            {
                request.Data = new byte[] { (byte)pidRequest, (byte)pidPage1Extension, (byte)pid };
            }
            this.internalWrite(request);
        }

        /// <summary>
        /// Transmits a J1708 packet
        /// </summary>
        /// <param name="packet">
        /// J1708 packet to be sent
        /// </param>
        /// <exception  cref="InvalidOperationException">If the Network is not opened</exception>
        /// <exception  cref="NetworkException">If an exceptional situation occurs while transmiting. Implementations specific exception.</exception>
        private void internalWrite(IJ1708Packet packet) {

            byte[] myMessage = ToTxStream(packet);

            try {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "Sending request: " + packet.ToString());
                communicator.SendMessage(this.clientId, myMessage, RP1210A.BlockingCall.Yes);
            }
            catch (RP1210A.NetworkException nex) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, nex);
                this.state = State.Bad;
                throw ExceptionConverter.ToNetworkException("Exception caught in J1708Network.Write().", nex);
            }
        }

        /// <summary>
        /// Register with delegates
        /// </summary>
        private void registerEvents() {
            this.detector.DetectionStartEvent += new EventHandler(detector_DetectionStartEvent);
            this.detector.DeviceDetectedEvent += new DeviceDetected(detector_DeviceDetectedEvent);
            this.detector.DetectionEndEvent += new EventHandler(detector_DetectionEndEvent);
            this.detector.ErrorEvent += new System.Threading.ThreadExceptionEventHandler(detector_ErrorEvent);
            this.reader.J1708PacketReceivedEvent += new J1708PacketReceived(reader_J1708PacketReceivedEvent);
            reader.ErrorEvent += new System.Threading.ThreadExceptionEventHandler(reader_ErrorEvent);
        }

        /// <summary>
        /// Unregister delegates
        /// </summary>
        private void unregisterEvents() {
            this.detector.DetectionStartEvent -= new EventHandler(detector_DetectionStartEvent);
            this.detector.DeviceDetectedEvent -= new DeviceDetected(detector_DeviceDetectedEvent);
            this.detector.DetectionEndEvent -= new EventHandler(detector_DetectionEndEvent);
            this.detector.ErrorEvent -= new System.Threading.ThreadExceptionEventHandler(detector_ErrorEvent);
            this.reader.J1708PacketReceivedEvent -= new J1708PacketReceived(reader_J1708PacketReceivedEvent);
            this.reader.ErrorEvent -= new System.Threading.ThreadExceptionEventHandler(reader_ErrorEvent);
        }

        /// <summary>
        /// Packets are forwarded only if they pass the software filter and someone listens; the
        /// copy passes the outside listener a fresh EventArgs with this network as sender.
        /// </summary>
        private void reader_J1708PacketReceivedEvent(object sender, J1708PacketReceivedEventArgs eventArgs) {
            J1708PacketReceived packetReceived = this.PacketReceivedEventHolder;
            if (this.filter.TestPacket(eventArgs.Packet) && packetReceived != null) {
                packetReceived(this, new J1708PacketReceivedEventArgs(eventArgs.Packet));
            }
        }

        private void reader_ErrorEvent(object sender, System.Threading.ThreadExceptionEventArgs e) {
            if (ErrorEvent != null) {
                ErrorEvent(sender, e);
            }
        }

        private void detector_ErrorEvent(object sender, System.Threading.ThreadExceptionEventArgs e) {
            // Clears the flag without reloading filters, so after a detector error the accept-all
            // hardware filter stays until filters are reloaded elsewhere.
            this.detectionInProgress = false;
            if (ErrorEvent != null) {
                ErrorEvent(sender, e);
            }

        }

        /// <summary>
        /// Raises the DetectionEndEvent.
        /// </summary>
        private void detector_DetectionEndEvent(object sender, EventArgs e) {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "detector_DetectionEndEvent");
            // Filters are restored before listeners hear that detection ended, so they can edit
            // filters in the handler.
            this.resetDeviceDetectionFilters();
            if (this.DetectionEndEvent != null) {
                this.DetectionEndEvent(sender, e);
            }
        }

        /// <summary>
        /// Raises the DeviceDetectedEvent.
        /// </summary>
        private void detector_DeviceDetectedEvent(object sender, DeviceDetectedEventArgs e) {
            if (this.DeviceDetectedEvent != null) {
                this.DeviceDetectedEvent(sender, e);
            }
        }

        /// <summary>
        /// Raises the DetectionStartEvent.
        /// </summary>
        private void detector_DetectionStartEvent(object sender, EventArgs e) {
            if (this.DetectionStartEvent != null) {
                this.DetectionStartEvent(sender, e);
            }
        }

        /// <summary>
        /// J1708Packet to RP1210 byte[] conversion
        /// </summary>
        /// <param name="packet">
        /// J1708Packet
        /// </param>
        /// <returns>byte[] to be sent to the RP1210 API</returns>
        private byte[] ToTxStream(IJ1708Packet packet) {
            // Layout is priority, MID, data; e.g. priority 7 with data {0, 0xF3} gives {8, MID, 0,
            // 0xF3}.
            uint size = (uint)(2 + packet.Data.Length);
            byte[] stream = new byte[size];
            // The RP1210 stream stores priority one higher than the packet's value.
            stream[(int)Offset.Priority] = (byte)(packet.Priority + 1);
            // Only the low byte of the source address is sent as the MID.
            stream[(int)Offset.Mid] = (byte)this.sourceAddress;
            Array.Copy(packet.Data, 0, stream, (int)Offset.Data, packet.Data.Length);
            return stream;
        }

        /// <summary>
        /// Sets up filters needed to detect devices. Clears existing filters.
        /// </summary>
        private void setDeviceDetectionFilters() {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "setDeviceDetectionFilters called");
            this.detectionInProgress = true;
            communicator.ClearFilters(clientId, RP1210A.ClearFilter.AcceptAll);
        }

        /// <summary>
        /// Resets filters needed for device detection. Reloads original filters.
        /// </summary>
        private void resetDeviceDetectionFilters() {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "resetDeviceDetectionFilters called");
            // The reload happens only once per detection, so repeated end and cancel calls are
            // harmless.
            if (this.detectionInProgress) {
                filter.reloadHardwareFilter();
                this.detectionInProgress = false;
            }
        }

        #region Private  attributes
        /// <summary>
        /// Shared across all instances; Open only checks it and nothing shown adds to it.
        /// </summary>
        private static List<uint> sourceAddressesInUse = new List<uint>();
        /// <summary>
        /// Gets the DeviceDetection object for the currently processing device detection or builds a new one
        /// </summary>
        private J1708DeviceDetection detector {
            get
            {
                if (_detector == null) {
                    // The detector shares the reader, so detection sees the same incoming stream.
                    _detector = new J1708DeviceDetection(this, this.reader);
                }
                return _detector;
            }
        }

        /// <summary>
        /// Gets the reader object or builds one
        /// </summary>
        private J1708AsyncReader reader {
            get
            {

                if (_reader == null) {
                    // The reader captures the clientId current at creation; Close nulls it so a
                    // reopen gets the new ID.
                    _reader = new J1708AsyncReader(this.communicator, this.clientId, this);
                }
                return _reader;
            }
        }

        /// <summary>
        /// Gets access to the RP1210A instance or builds it
        /// </summary>
        private RP1210A communicator {
            get {
                if (_communicator == null) {
                    try {
                        _communicator = RP1210A.GetInstance(this.dllName);
                    }
                    catch (RP1210A.NetworkException nex) {
                        throw ExceptionConverter.ToNetworkException("Exception caught while getting an instance of RP1210A class", nex);
                    }
                }
                return _communicator;
            }
        }

        /// <summary>
        /// Gets the filter object to be applied to the network incoming messages or builds one
        /// </summary>
        private J1708Filter filter {
            get
            {
                if (_filter == null) {
                    // Built once and kept across Close; Open updates its ClientID and communicator.
                    _filter = new J1708Filter(this.communicator, this.clientId);
                }
                return _filter;
            }
        }

        #endregion Private attributes
    }
}
