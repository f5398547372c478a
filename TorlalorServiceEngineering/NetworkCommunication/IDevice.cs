namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    using System;

    /// <summary>
    /// Returned by IFaultModel.GetDevices. Address has the same type as the deviceAddress that
    /// ResetInactiveFaults takes.
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Returns the device address (if device supports one).
        /// </summary>
        UInt32 Address { get; }

        /// <summary>
        /// Returns the manufacturer.
        /// </summary>
        String Make { get; }

        /// <summary>
        /// Returns the model name.
        /// </summary>
        String Model { get; }

        /// <summary>
        /// Returns the serial number (if device supports it).
        /// </summary>
        String SerialNumber { get; }

        /// <summary>
        /// Returns the network on which the device was found.
        /// </summary>
        NetworkProtocol Network { get; }
    }
}
