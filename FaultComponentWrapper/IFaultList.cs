using System.Collections.Generic;

namespace FaultComponentWrapper
{
    /// <summary>
    /// List of faults.
    /// </summary>
    public interface IFaultList
    {
        /// <summary>
        /// Get the fault count 
        /// </summary>
        /// <returns> amount of faults</returns>
        int GetFaultCount();

        /// <summary>
        /// Get a fault by its index
        /// </summary>
        /// <param name="dtcIndex">the desired index</param>
        /// <returns>Fault interface, or expection on failure</returns>
        IFault GetFault(int dtcIndex);

        /// <summary>
        /// Add a new fault to the faultlist
        /// </summary>
        /// <returns>A newly added fault interface</returns>
        IFault AddFault();

        /// <summary>
        /// Removes a fault from the faultlist
        /// </summary>
        /// <param name="dtc">Fault to be removed</param>
        /// <returns>amount of faults on the faultlist</returns>
        int RemoveFault(IFault dtc);

        /// <summary>
        /// Initializes the fault list.
        /// </summary>
        void InitialiseFaultList();
    };
}
