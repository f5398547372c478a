namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Fault reset error codes.
    /// </summary>
    public enum ResetErrorCode
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Error - Operation not supported by device.
        /// </summary>
        NotSupported = 0x01,

        /// <summary>
        /// Error - Access denied by device.
        /// </summary>
        AccessDenied = 0x02,

        /// <summary>
        /// Error - Device is busy (parameter group or operation cannot be read/completed)
        /// </summary>
        DeviceBusy = 0x03,

        /// <summary>
        /// Error - Device did not respond to request.
        /// </summary>
        NoResponse = 0x04,

        /// <summary>
        /// Error - Device is powered on and operational.
        /// </summary>
        SpeedDetected = 0x05,

        /// <summary>
        /// Error - The device did not accept the request, for a reason it does not tell.
        /// </summary>
        Unknown = 0x06
    };
}
