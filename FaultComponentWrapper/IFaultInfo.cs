namespace FaultComponentWrapper
{
    /// <summary>
    /// The retrieved faults of a device, with its lamps.
    /// </summary>
    public interface IFaultInfo
    {
        /// <summary>
        /// Get the list of faults
        /// </summary>
        IFaultList GetFaultList();

        /// <summary>
        /// Get the status of a lamp
        /// </summary>
        FCLampStatus GetLampStatus(FCLampType lampType);
    };

    /// <summary>
    /// A fault of the fault component.
    /// </summary>
    public interface IFault
    {
        /// <summary>
        /// Get the occurrence count
        /// </summary>
        int GetOccurenceCount();

        /// <summary>
        /// Get the fault status, active or inactive
        /// </summary>
        FCFaultStatus GetFaultStatus();
    };

    /// <summary>
    /// Fault services of the J1939 protocol.
    /// </summary>
    public interface IJ1939FaultServices : IFaultServices
    {
    };
}
