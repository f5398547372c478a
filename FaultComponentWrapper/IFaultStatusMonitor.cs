namespace FaultComponentWrapper
{
    /// <summary>
    /// Interface for monitoring all DTC changes.
    /// </summary>
    public interface IFaultStatusMonitor
    {
        /// <summary>
        /// This method is called when a status of a DTC changes.
        /// </summary>
        /// <param name="faultList">the list of faults</param>
        void OnFaultStatusChange(IFaultList faultList);
    };
}
