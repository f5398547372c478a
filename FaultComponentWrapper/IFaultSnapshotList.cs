using System.Collections.Generic;

namespace FaultComponentWrapper
{
    /// <summary>
    /// List of fault snapshots.
    /// </summary>
    public interface IFaultSnapshotList
    {
        /// <summary>
        /// Function to get the specified fault 
        /// freeze frame snapshot
        /// </summary>
        /// <param name="index">input - index of the snapshot</param>
        /// <returns> IFaultSnapshot of the given index</returns>
        IFaultSnapshot GetFaultSnapshot(int index);

        /// <summary>
        /// Function to retrieve the number of freeze frame snapshots 
        /// for the particular DTC as an integer
        /// </summary>
        /// <returns> number of faults snapshots of type int</returns>
        int GetFaultSnapshotCount();

        /// <summary>
        /// Function to add a DTC snapshot to a snapshot list
        /// </summary>
        /// <param name="faultSnapshot">input - IFaultSnapshot </param>
        /// <returns> Int</returns>
        int AddFaultSnapshot(IFaultSnapshot faultSnapshot);
    };
}
