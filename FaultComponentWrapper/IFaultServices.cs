using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FaultComponentWrapper
{
    /// <summary>
    /// Controls how the faults are retrieved and reset.
    /// </summary>
    public interface IFaultServices
    {
        /// <summary>
        /// Starts monitoring all DTC status changes. When a DTC status changes OnFaultStatusChange is called.
        /// </summary>
        /// <param name="responseHandler">Valid IFaultStatusMonitor callback interface.</param>
        void StartFaultStatusMonitoring(IFaultStatusMonitor responseHandler);

        /// <summary>
        /// Stops monitoring all DTC status changes.
        /// </summary>
        void StopFaultStatusMonitoring();

        /// <summary>
        /// Retrieves all the DTCs.
        /// </summary>
        /// <param name="timeOutMsec">Amount of milliseconds to wait for all DTCs to respond, When timeOutMsec = 0 we will wait forever</param>
        /// <param name="retryCount">The amount number of times retried when a certain DTC isn't responding</param>
        /// <returns>List of all retrieved DTCs, null if failed</returns>
        IFaultInfo RetrieveFaultsInfo(int timeOutMsec, int retryCount);

        /// <summary>
        /// Makes all DTCs inside the bit array go to freeze frame state
        /// </summary>
        /// <param name="dtcCollection">Bit array containing the DTCs</param>
        void SetBlockedFaults(IFaultInfo dtcCollection);

        /// <summary>
        /// Makes all DTCs inside the bit array go out of freeze frame state
        /// </summary>
        /// <param name="dtcCollection">Bit array containing the DTCs</param>
        void ClearBlockedFaults(IFaultInfo dtcCollection);

        /// <summary>
        /// Resets all faults
        /// </summary>
        /// <param name="resetType">Erasetype:  Resets only warning or service or all faults</param>
        void ResetAllFaults(FCResetType resetType);

        /// <summary>
        /// Reset all inactive faults without response from DTCs
        /// </summary>
        /// <returns>returns true when DTCs are cleared, false when not</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        bool ResetAllInactiveFaults();
    };
}
