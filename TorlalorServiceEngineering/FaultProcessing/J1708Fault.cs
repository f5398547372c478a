namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// A J1708 fault, which may come without its occurrence count.
    /// </summary>
    public class J1708Fault : Fault
    {
        /// <summary>
        /// Gets or sets whether the device sent the occurrence count.
        /// </summary>
        public bool IsOCIncluded { get; set; }
    }
}
