namespace FaultComponentWrapper
{
    /// <summary>
    /// Represents a J1939 DTC fault.
    /// </summary>
    public interface IJ1939DTC : IFault
    {
        /// <summary>
        /// Sets the failure mode
        /// </summary>
        /// <param name="dtcFailureMode">The failure mode to set. An integer as defined in J1939-73</param>
        void SetFailureMode(int dtcFailureMode);

        /// <summary>
        /// Sets the source address
        /// </summary>
        /// <param name="dtcSource">source address</param>
        void SetSource(int dtcSource);

        /// <summary>
        /// Gets the failure mode
        /// </summary>
        /// <returns>the failure mode</returns>
        int GetFailureMode();

        /// <summary>
        /// Gets the source address
        /// </summary>
        /// <returns>the source address</returns>
        int GetSource();
    };
}
