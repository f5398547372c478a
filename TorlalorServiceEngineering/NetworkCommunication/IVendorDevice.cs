namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Defines the functions that must be supported by all device handlers in the system.
    /// I decided to make a base class to provide basic support.
    /// </summary>
	public interface IVendorDevice
	{
        #region IDevice methods

        /// <summary>
        /// Recommended device ID for this device.
        /// </summary>
        uint DeviceID { get; }

        /// <summary>
        /// Gives device name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Gives mark/model description of the device.
        /// </summary>
        string DeviceDescription { get; }

        /// <summary>
        /// Gives supported protocols.
        /// </summary>
        NetworkProtocol[] SupportedProtocols { get; }

        /// <summary>
        /// Scans the device for version information.
        /// </summary>
        IHardwareVersion GetHardwareVersion( );

        /// <summary>
        /// Vendor of this device.
        /// </summary>
        IVendor Vendor { get; }

        #endregion
	}
}
