namespace Torlalor.FaultViewer.FaultApplicationController
{
    /// <summary>
    /// This enum holds all the app config keys used in the FaultApplicationController.
    /// </summary>
    public enum AppConfigConstants
    {
        /// <summary>
        /// Culture.
        /// </summary>
        FVCulture,

        /// <summary>
        /// Vendor name
        /// </summary>
        VendorName,

        /// <summary>
        /// DeviceID
        /// </summary>
        DeviceID
    }
}
