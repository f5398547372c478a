namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Hardware information interface.
    /// </summary>
    public interface IHardwareVersion
    {
        /// <summary>
        /// Firmware version, major revision.
        /// </summary>
        uint FirmwareMajor { get; }

        /// <summary>
        /// Firmware version, minor revision.
        /// </summary>
        uint FirmwareMinor { get; }

        /// <summary>
        /// Hardware version, major revision.
        /// </summary>
        uint HardwareMajor { get; }
        
        /// <summary>
        /// Hardware version, minor revision.
        /// </summary>
        uint HardwareMinor { get; }
    }
}
