using System;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Carries the faults read from a device.
    /// </summary>
    public class FaultUpdateEventArgs : EventArgs
    {
        public FaultUpdateEventArgs(IDevice device, IFaults faults)
        {
            Device = device;
            Faults = faults;
        }

        public IDevice Device { get; private set; }

        public IFaults Faults { get; private set; }
    }

    /// <summary>
    /// Carries the protocol whose fault reading started or completed.
    /// </summary>
    public class FaultReadEventArgs : EventArgs
    {
        public FaultReadEventArgs(NetworkProtocol protocol)
        {
            Protocol = protocol;
        }

        public NetworkProtocol Protocol { get; private set; }
    }

    /// <summary>
    /// Carries the outcome of the reset of one device.
    /// </summary>
    public class FaultResetUpdateEventArgs : EventArgs
    {
        public FaultResetUpdateEventArgs(NetworkProtocol protocol, uint deviceAddress, bool isSucceeded, ResetErrorCode errorCode)
        {
            Protocol = protocol;
            DeviceAddress = deviceAddress;
            IsSucceeded = isSucceeded;
            ErrorCode = errorCode;
        }

        public NetworkProtocol Protocol { get; private set; }

        public uint DeviceAddress { get; private set; }

        public bool IsSucceeded { get; private set; }

        public ResetErrorCode ErrorCode { get; private set; }
    }

    /// <summary>
    /// Carries the protocol whose fault reset completed.
    /// </summary>
    public class FaultResetCompleteEventArgs : EventArgs
    {
        public FaultResetCompleteEventArgs(NetworkProtocol protocol)
        {
            Protocol = protocol;
        }

        public NetworkProtocol Protocol { get; private set; }
    }

    /// <summary>
    /// Carries the protocol whose device detection started or ended.
    /// </summary>
    public class DeviceDetectEventArgs : EventArgs
    {
        public DeviceDetectEventArgs(NetworkProtocol protocol)
        {
            Protocol = protocol;
        }

        public NetworkProtocol Protocol { get; private set; }
    }

    /// <summary>
    /// Carries the error that ended an operation on a protocol.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(NetworkProtocol protocol, Exception error)
        {
            Protocol = protocol;
            Error = error;
        }

        public NetworkProtocol Protocol { get; private set; }

        public Exception Error { get; private set; }
    }
}
