namespace FaultComponentWrapper
{
    /// <summary>
    /// Snapshot of a faults, contains freeze frame information.
    /// </summary>
    public interface IFaultSnapshot
    {
        /// <summary>
        /// Returns a freeze frame element
        /// </summary>
        /// <param name="index">The desired freeze frame index</param>
        /// <returns>interface to snapshot element, or expection on failure</returns>
        IFaultSnapshotElement GetSnapshotElement(int index);

        /// <summary>
        /// Get the freeze frame element count
        /// </summary>
        /// <returns>count of freeze frame elements</returns>
        int GetSnapshotElementCount();

        /// <summary>
        /// Adds a Snapshot Element to the fault
        /// </summary>
        /// <param name="faultSnapshotElement">Freeze frame to be added.</param>
        /// <returns>new size of Freeze Frame Vector.</returns>
        int AddSnapshotElement(IFaultSnapshotElement faultSnapshotElement);
    };
}
