using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Base class for all fault processors.
    /// </summary>
    abstract class FaultProcessor
    {
        /// <summary>
        /// Static, so it is shared by every processor instance; it starts signaled, so a read of one
        /// network alone passes it.
        /// </summary>
        public static ManualResetEvent faultReadingEvent = new ManualResetEvent(true);

        /// <summary>
        /// delegate encapsulating reset faults method with multiple devices as argument.
        /// </summary>
        /// <param name="deviceAddressList">Array of device addresses.</param>
        protected delegate void ResetAllFaultsDelegate(uint[] deviceAddressList);

        /// <summary>
        /// delegate encapsulating reset faults method with a single device as argument.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        protected delegate void ResetSingleFaultsDelegate(uint deviceAddress);

        /// <summary>
        /// Event raised when the FaultModel finishes reading faults from a device.
        /// </summary>
        public event EventHandler<FaultUpdateEventArgs> FaultUpdateEvent;

        /// <summary>
        /// Event raised when the FaultModel finishes reading faults.
        /// </summary>
        public event EventHandler<FaultReadEventArgs> FaultReadingCompleteEvent;

        /// <summary>
        /// Event raised when the FaultModel starts reading faults.
        /// </summary>
        public event EventHandler<FaultReadEventArgs> FaultReadingStartedEvent;

        /// <summary>
        /// Event raised when the FaultModel updates reset dialog.
        /// </summary>
        public event EventHandler<FaultResetUpdateEventArgs> FaultResetUpdateEvent;

        /// <summary>
        /// Event raised when the FaultModel finishes resetting faults.
        /// </summary>
        public event EventHandler<FaultResetCompleteEventArgs> FaultResetCompleteEvent;

        /// <summary>
        /// Event raised when the FaultModel starts searching for devices.
        /// </summary>
        public event EventHandler<DeviceDetectEventArgs> DeviceDetectionStartedEvent;

        /// <summary>
        /// Event raised when the FaultModel finishes searching for devices.
        /// </summary>
        public event EventHandler<DeviceDetectEventArgs> DeviceDetectionEndEvent;

        /// <summary>
        /// Event raised when the network communication encountered an
        /// error while retrieving information.
        /// </summary>
        public event EventHandler<ErrorEventArgs> ErrorEvent;

        /// <summary>
        /// Event raised when the network communication reports
        /// its state change.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> StateChangedEvent;

        /// <summary>
        /// Char to replace invalid string.
        /// </summary>
        private const char replaceChar = '?';

        /// <summary>
        /// Timeout in aynchronous wait for CAN device reset complete, milliseconds.
        /// </summary>
        private const long resetAllDevicesTimeout = 5000;


        /// <summary>
        /// Timeout in aynchronous wait for single CAN device reset complete, milliseconds.
        /// </summary>
        private const long resetSingleDeviceTimeout = 3000;

        /// <summary>
        /// Network communication adapter.
        /// </summary>
        protected IVendorDevice adapter;

        /// <summary>
        /// The lock object guarding the fault data.
        /// </summary>
        protected object faultDataLock;

        /// <summary>
        /// The underlying fault data system with keys the address of the device.
        /// </summary>
        protected Dictionary<uint, DeviceFaultPair> faultSystem;

        /// <summary>
        /// Contains all the devices that need to be reset.
        /// </summary>
        protected List<uint> resetDevices;

        /// <summary>
        /// Exception thrown during a network communication.
        /// </summary>
        protected Exception networkErrorException;

        /// <summary>
        /// Starts devices detection and fault reading.
        /// </summary>
        public virtual void ReadFaults()
        {
            // Returns at once; the read runs on a pool thread, and results arrive only through the
            // events.
            ThreadPool.QueueUserWorkItem(InternalReadFaults);
        }

        /// <summary>
        /// Gets all detected devices, sorted by number of active faults and total number
        /// of faults in descending order.
        /// </summary>
        /// <returns>An array containing all devices, sorted by number of faults.</returns>
        public virtual IDevice[] GetDevices()
        {
            IDevice[] sortedDevices;
            try
            {
                List<IDevice> devices = new List<IDevice>();

                lock (faultDataLock)
                {
                    Dictionary<uint, DeviceFaultPair>.ValueCollection deviceFaultPairCollection = faultSystem.Values;
                    // An empty fault system means no device was found, so the error last recorded
                    // by RaiseErrorEvent, if any, is rethrown instead of returning an empty array.
                    if (deviceFaultPairCollection.Count > 0)
                    {
                        // copy to an array
                        DeviceFaultPair[] deviceFaultPairs = new DeviceFaultPair[deviceFaultPairCollection.Count];
                        deviceFaultPairCollection.CopyTo(deviceFaultPairs, 0);
                        // Sorting uses DeviceFaultPair.CompareTo, which throws
                        // DeviceMismatchException when two devices sit on different networks; that
                        // exception is caught below and rethrown as a FaultModelException.
                        Array.Sort(deviceFaultPairs);
                        foreach (DeviceFaultPair pair in deviceFaultPairs)
                        {
                            devices.Add(pair.Device);
                        }
                    }
                    else if (networkErrorException != null)
                    {
                        // Need this for failed J1939 connection
                        throw networkErrorException;
                    }
                    sortedDevices = devices.ToArray();

                }
            }
            catch (DeviceMismatchException de)
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, de);
                // Only the mismatch is translated; the rethrown network error and any other
                // exception reach the caller unchanged.
                throw new FaultModelException("An error occurred while retrieving device information.");
            }
            return sortedDevices;
        }

        /// <summary>
        /// Gets faults detected on a device.
        /// </summary>
        /// <param name="device">The device specified to retrieve faults from.</param>
        /// <returns>Faults on the device specified.</returns>
        public virtual IFaults GetFaults(IDevice device)
        {
            IFaults faults;
            try
            {
                faults = new Faults();
                lock (faultDataLock)
                {
                    if (faultSystem.ContainsKey(device.Address))
                    {
                        // Returns a clone, so sorting it here and any changes by the caller leave
                        // the stored faults untouched.
                        faults = (IFaults)faultSystem[device.Address].Faults.Clone();
                        // Sorting relies on IFault's comparison, which can raise
                        // FaultSourceMismatchException; that case is logged and rethrown as a
                        // FaultModelException.
                        Array.Sort<IFault>(faults.ActiveFaults);
                        Array.Sort<IFault>(faults.InactiveFaults);
                    }
                    else
                    {
                        // An unknown address is an ArgumentException and is not translated like
                        // the mismatch cases.
                        throw new ArgumentException("Device corresponding to the specified address" + device.Address + "is not found");
                    }
                }
            }
            catch (FaultSourceMismatchException fe)
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, fe);
                throw new FaultModelException("An error occurred while retrieving faults.");
            }
            return faults;
        }

        /// <summary>
        /// Requests to reset all inactive faults on all the devices in the network.
        /// </summary>
        /// <returns>True if there is inactive faults and the request is made successfully and false otherwise.</returns>
        public virtual bool ResetInactiveFaults()
        {
            bool requested = false;
            uint[] deviceAddresses = null;
            Dictionary<uint, DeviceFaultPair>.ValueCollection deviceFaultPairCollection;
            lock (faultDataLock)
            {
                //if there is device with inactive fault, set the requested flag
                if (faultSystem.Count > 0)
                {
                    deviceFaultPairCollection = faultSystem.Values;
                    // The resetDevices field is replaced here under the lock, and copied before the
                    // lock is released.
                    resetDevices = DevicesWithInactiveFaults(deviceFaultPairCollection);
                    requested = resetDevices.Count > 0;
                    deviceAddresses = resetDevices.ToArray();
                }
            }

            if (requested)
            {
                ResetAllFaultsDelegate resetFaults = new ResetAllFaultsDelegate(ResetFaultsAllDevices);
                // The reset runs asynchronously through the delegate, so the return value only
                // says a request was made; the outcome is reported through FaultResetUpdateEvent
                // and FaultResetCompleteEvent.
                resetFaults.BeginInvoke(deviceAddresses, null, null);
            }

            return requested;
        }

        /// <summary>
        /// Requests to reset all inactive faults on the device corresponding to the specified address.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns>True if there is inactive faults and the request is made successfully and false otherwise.</returns>
        public virtual bool ResetInactiveFaults(uint deviceAddress)
        {
            bool requested = false;
            lock (faultDataLock)
            {
                //if the device with specified address has inactive fault, set the requested flag
                if (faultSystem[deviceAddress].Faults.InactiveFaults.Length > 0)
                {
                    // The list is cleared and reused, so any earlier multi-device selection is
                    // discarded.
                    resetDevices.Clear();
                    resetDevices.Add(deviceAddress);
                    requested = true;
                    ResetSingleFaultsDelegate resetFaults = new ResetSingleFaultsDelegate(ResetFaultsSingleDevice);
                    // Here the asynchronous reset starts while the lock is still held, unlike the
                    // all-devices overload.
                    resetFaults.BeginInvoke(deviceAddress, null, null);
                }
            }

            return requested;
        }

        /// <summary>
        /// Collects information about all devices with inactive faults.
        /// </summary>
        /// <param name="deviceFaultPairCollection">A collection of device and fault pair.</param>
        /// <returns>The list containing devices with reset-able faults. Empty if there is no device has inactive fault.</returns>
        protected List<uint> DevicesWithInactiveFaults(ICollection<DeviceFaultPair> deviceFaultPairCollection)
        {
            List<uint> devicesWithInactiveFaults = new List<uint>();

            foreach (DeviceFaultPair deviceFaultPair in deviceFaultPairCollection)
            {
                // Adds device addresses in dictionary enumeration order, and only for devices that
                // have inactive faults.
                if (deviceFaultPair.Faults.InactiveFaults.Length != 0)
                {
                    devicesWithInactiveFaults.Add(deviceFaultPair.Device.Address);
                }
            }

            return devicesWithInactiveFaults;
        }

        /// <summary>
        /// Thread work function for getting devices and faults from the bus.
        /// </summary>
        /// <param name="o">Not used.</param>
        protected virtual void InternalReadFaults(Object o)
        {
            // Derived processors must override this; the base version throws on the pool thread.
            throw new NotImplementedException("FaultProcessor does not implement this method.");
        }

        /// <summary>
        /// Command to reset all inactive faults on all devices in the network.
        /// </summary>
        /// <param name="deviceAddressList">An array of device address to decide which devices to reset.</param>
        protected virtual void ResetFaultsAllDevices(uint[] deviceAddressList)
        {
            // Resetting several devices waits 5000 ms, compared with 3000 ms for a single device.
            InternalResetFaults(deviceAddressList, resetAllDevicesTimeout);
        }

        /// <summary>
        /// Command to reset all inactive faults on the device corresponding to the specified device address.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        protected virtual void ResetFaultsSingleDevice(uint deviceAddress)
        {
            uint[] deviceAddresses = new uint[] { deviceAddress };
            InternalResetFaults(deviceAddresses, resetSingleDeviceTimeout);
        }

        /// <summary>
        /// Command to reset inactive faults with a specified timeout indicating the wait for reset complete.
        /// </summary>
        /// <param name="deviceAddressList">An array of device address to decide which devices to reset.</param>
        /// <param name="timeout">The waiting time in milliseconds.</param>
        protected virtual void InternalResetFaults(uint[] deviceAddressList, long timeout)
        {
            // Derived processors must override this; the timeout is in milliseconds.
            throw new NotImplementedException("FaultProcessor does not implement this method.");
        }

        /// <summary>
        /// Raises the fault update event with the specified parameters.
        /// </summary>
        /// <param name="device">The device that has updated faults.</param>
        /// <param name="faults">The new faults the device has now.</param>
        protected virtual void RaiseFaultUpdateEvent(IDevice device, IFaults faults)
        {
            if (null != FaultUpdateEvent)
            {
                FaultUpdateEvent(this, new FaultUpdateEventArgs(device, faults));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for FaultUpdate event.");
            }
        }

        /// <summary>
        /// Raises the fault reading complete event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used while retreiving faults.</param>
        protected virtual void RaiseFaultReadingCompleteEvent(NetworkProtocol protocol)
        {
            if (null != FaultReadingCompleteEvent)
            {
                FaultReadingCompleteEvent(this, new FaultReadEventArgs(protocol));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for FaultReadingComplete event.");
            }
        }

        /// <summary>
        /// Raises the fault reading started event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        protected virtual void RaiseFaultReadingStartedEvent(NetworkProtocol protocol)
        {
            if (null != FaultReadingStartedEvent)
            {
                FaultReadingStartedEvent(this, new FaultReadEventArgs(protocol));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for FaultReadingStarted event.");
            }
        }

        /// <summary>
        /// Raises the fault reset update event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        /// <param name="deviceAddress">The address of the device which fault is reset.</param>
        /// <param name="isSuccessful">A value indicating whether the fault to be reset is reset successfully.</param>
        /// <param name="errorCode">The error code in fault reset if any error occurs. Undefined if fault reset is successful.</param>
        protected virtual void RaiseFaultResetUpdateEvent(NetworkProtocol protocol, uint deviceAddress, bool isSuccessful, ResetErrorCode errorCode)
        {
            if (null != FaultResetUpdateEvent)
            {
                FaultResetUpdateEvent(this, new FaultResetUpdateEventArgs(protocol, deviceAddress, isSuccessful, errorCode));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for FaultResetUpdate event.");
            }
        }

        /// <summary>
        /// Raises the fault reset complete event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used while retreiving faults.</param>
        protected virtual void RaiseFaultResetCompleteEvent(NetworkProtocol protocol)
        {
            if (null != FaultResetCompleteEvent)
            {
                FaultResetCompleteEvent(this, new FaultResetCompleteEventArgs(protocol));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for FaultResetComplete event.");
            }
        }

        /// <summary>
        /// Raises the device detection started event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        protected virtual void RaiseDeviceDetectionStarted(NetworkProtocol protocol)
        {
            if (null != DeviceDetectionStartedEvent)
            {
                DeviceDetectionStartedEvent(this, new DeviceDetectEventArgs(protocol));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for DeviceDetectionStarted event.");
            }
        }

        /// <summary>
        /// Raises the device detection ended event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        protected virtual void RaiseDeviceDetectionEnd(NetworkProtocol protocol)
        {
            if (null != DeviceDetectionEndEvent)
            {
                DeviceDetectionEndEvent(this, new DeviceDetectEventArgs(protocol));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for DeviceDetectionEnd event.");
            }
        }

        /// <summary>
        /// Raises the network communication error event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        /// <param name="error">The error exception encountered.</param>
        protected virtual void RaiseErrorEvent(NetworkProtocol protocol, Exception error)
        {
            // The exception is kept even when nobody is subscribed, so GetDevices can rethrow it
            // later.
            networkErrorException = error;

            if (null != ErrorEvent)
            {
                ErrorEvent(this, new ErrorEventArgs(protocol, error));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for Error event.");
            }
        }

        /// <summary>
        /// Raises the network communication state change event with the specified parameters.
        /// </summary>
        /// <param name="protocol">The network communication protocol used.</param>
        /// <param name="state">The new state of the network communication.</param>
        protected virtual void RaiseStateChangedEvent(NetworkProtocol protocol, FaultModelState state)
        {
            if (null != StateChangedEvent)
            {
                StateChangedEvent(this, new StateChangeEventArgs(protocol, state));
            }
            else
            {
                Utils.Log(LogCategory.FaultModel_FaultModel, "Client not registered for StateChanged event.");
            }
        }

        /// <summary>
        /// Creates a fault data system.
        /// </summary>
        /// <param name="faults">The array containing faults.</param>
        protected void UpdateData(IDevice device, IFault[] faults, Dictionary<LampType, LampStatus> lampStatus)
        {
            // The doc describes "faults" only; lampStatus is merged lamp by lamp when the device
            // already exists.
            IFault[] activeFaults, inactiveFaults;

            lock (faultDataLock)
            {
                if (faultSystem.ContainsKey(device.Address))
                {
                    // SeparateFaults enumerates faults, so a null array throws here.
                    SeparateFaults(faults, out activeFaults, out inactiveFaults);
                    if (faultSystem[device.Address].Faults == null)
                    {
                        faultSystem[device.Address].Faults = new Faults(activeFaults, inactiveFaults, lampStatus);
                    }
                    else
                    {
                        // An empty active or inactive set does not overwrite the stored one, so
                        // faults that have cleared stay until the entry is replaced.
                        if ((activeFaults != null) && (activeFaults.Length > 0))
                        {
                            faultSystem[device.Address].Faults.ActiveFaults = activeFaults;
                        }

                        if ((inactiveFaults != null) && (inactiveFaults.Length > 0))
                        {
                            faultSystem[device.Address].Faults.InactiveFaults = inactiveFaults;
                        }

                        if ((lampStatus != null) && (lampStatus.Count > 0))
                        {
                            foreach (KeyValuePair<LampType, LampStatus> item in lampStatus)
                            {
                                // Lamps absent from lampStatus keep their earlier status.
                                faultSystem[device.Address].Faults.SetLampStatus(item.Key, item.Value);
                            }
                        }
                    }
                }
                else
                {
                    // there is no data about the device do create a new one in the data system.
                    DeviceFaultPair deviceFaultPair = new DeviceFaultPair();
                    IFaults deviceFaults = CreateFaultSystem(faults, lampStatus);
                    deviceFaultPair.Device = device;
                    deviceFaultPair.Faults = deviceFaults;
                    // New devices go through CreateFaultSystem, which derived classes may
                    // override; existing ones are merged directly.
                    faultSystem[device.Address] = deviceFaultPair;
                }
            }
        }

        /// <summary>
        /// Registers or refreshes the device without touching faults; a new entry gets an empty
        /// Faults so later sorting and counting have arrays to work on.
        /// </summary>
        protected void UpdateData(IDevice device)
        {
            lock (faultDataLock)
            {
                if (faultSystem.ContainsKey(device.Address))
                {
                    // Only the device object is swapped; existing faults and lamp states are kept.
                    faultSystem[device.Address].Device = device;
                }
                else
                {
                    // there is no data about the device do create a new one in the data system.
                    DeviceFaultPair deviceFaultPair = new DeviceFaultPair();
                    deviceFaultPair.Device = device;
                    deviceFaultPair.Faults = new Faults();
                    faultSystem[device.Address] = deviceFaultPair;
                }
            }
        }

        /// <summary>
        /// Creates a fault system from fault data with devices and faults data.
        /// </summary>
        /// <param name="faults">The array containing faults.</param>
        /// <returns>The fault system data created.</returns>
        protected virtual IFaults CreateFaultSystem(IFault[] faults, Dictionary<LampType, LampStatus> lampStatus)
        {
            IFault[] activeFaults, inactiveFaults;
            // divide the array into active and inactive faults
            SeparateFaults(faults, out activeFaults, out inactiveFaults);

            return new Faults(activeFaults, inactiveFaults, lampStatus);
        }

        /// <summary>
        /// Creates a device.
        /// </summary>
        /// <param name="protocol">The network communication protocol.</param>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns>The device created.</returns>
        protected virtual IDevice CreateDevice(NetworkProtocol protocol, uint deviceAddress)
        {
            Device device = new Device(protocol);
            device.Address = deviceAddress;
            return device;
        }

        /// <summary>
        /// Creates a device from another device.
        /// </summary>
        /// <param name="device">The device specified.</param>
        /// <returns>The device created from the specified one.</returns>
        protected virtual IDevice CreateDevice(IDevice device)
        {
            Device newDevice = new Device(device);
            // Each text field is cleaned of non-printable characters, and a field made entirely of
            // replacement characters, or empty, becomes null.
            if (newDevice.Make != null)
            {
                newDevice.Make = ReplaceInvalidChars(newDevice.Make);
                if (!IsValidString(newDevice.Make))
                {
                    // this is to be consistant with GetMake
                    newDevice.Make = null;
                }
            }
            if (newDevice.Model != null)
            {
                newDevice.Model = ReplaceInvalidChars(newDevice.Model);
                if (!IsValidString(newDevice.Model))
                {
                    // this is to be consistant with GetModel
                    newDevice.Model = null;
                }
            }
            if (newDevice.SerialNumber != null)
            {
                newDevice.SerialNumber = ReplaceInvalidChars(newDevice.SerialNumber);
                if (!IsValidString(newDevice.SerialNumber))
                {
                    // this is to be consistant with GetSerialNumber
                    newDevice.SerialNumber = null;
                }
            }
            return newDevice;
        }

        /// <summary>
        /// Divides fault into active and inactive ones, retaining their order as in the original arrays.
        /// </summary>
        /// <param name="faults">The fault array to be separated.</param>
        /// <param name="activeFaults">The active faults extracted from the array.</param>
        /// <param name="inactiveFaults">The inactive faults extracted from the array.</param>
        protected virtual void SeparateFaults(IFault[] faults, out IFault[] activeFaults, out IFault[] inactiveFaults)
        {
            List<IFault> actFaults = new List<IFault>();
            List<IFault> inactFaults = new List<IFault>();

            foreach (IFault fault in faults)
            {
                if (fault.IsActive)
                {
                    actFaults.Add(fault);
                }
                else
                {
                    inactFaults.Add(fault);
                }
            }

            activeFaults = actFaults.ToArray();
            inactiveFaults = inactFaults.ToArray();
        }

        /// <summary>
        /// Creates a copy of string with char replaced.
        /// </summary>
        /// <param name="str">The string to be cleared.</param>
        /// <returns>The new string with char replaced.</returns>
        protected string ReplaceInvalidChars(string str)
        {
            StringBuilder charbuilder = new StringBuilder(128);
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] < ' ' || str[i] > 127)
                {
                    charbuilder.Append(replaceChar);
                }
                else
                {
                    charbuilder.Append(str[i]);
                }
            }

            return charbuilder.ToString();
        }

        /// <summary>
        /// Checks whether there is any valid string.
        /// </summary>
        /// <param name="str">The string to be cheked.</param>
        /// <returns>True if there is any valid string and false otherwise.</returns>
        protected bool IsValidString(string str)
        {
            bool anyValidString = false;

            for (int i = 0; i < str.Length; i++)
            {

                // Returns false for an empty string, and also when every char is '?', including a
                // '?' that was in the original text.
                if (str[i] != replaceChar)
                {
                    anyValidString = true;
                    break;
                }
            }

            return anyValidString;
        }
    }
}
