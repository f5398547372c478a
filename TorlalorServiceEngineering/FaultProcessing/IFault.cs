namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Fault supported source types.
    /// </summary>
    public enum FaultSource
    {
        /// <summary>
        /// Source is specified as SPN (Suspect Parameter Number).
        /// </summary>
        Spn,
        /// <summary>
        /// Source is specified as PID (Parameter ID).
        /// </summary>
        Pid,
        /// <summary>
        /// Source is specified as SID (System ID). Reserved in J1939.
        /// </summary>
        Sid
    };

    /// <summary>
    /// Interface for an individual fault.
    /// </summary>
	public interface IFault
	{
        /// <summary>
        /// Fault Source as defined by J1939 or J1708/1587.
        /// </summary>
        uint Source { get; set; }

        /// <summary>
        /// Type of source, can be SPN, PID or SID.
        /// </summary>
        FaultSource SourceType { get; set; }

        /// <summary>
        /// Failure Mode as defined by J1939 or J1708/1587.
        /// </summary>
        uint FailureMode { get; set; }

        /// <summary>
        /// Occurrence count
        /// </summary>
        uint OccurrenceCount { get; set; }

        /// <summary>
        /// Fault is active flag.
        /// </summary>
        bool IsActive { get; set; }
    }
}
