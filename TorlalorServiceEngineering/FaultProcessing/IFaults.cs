namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// List of lamps supported by the vehicle.
    /// </summary>
    public enum LampType
    {
        /// <summary>
        /// J1939 AWL Lamp.
        /// </summary>
        AmberWarningLamp,

        /// <summary>
        /// J1708 MIL Lamp.
        /// </summary>
        MalfunctionIndicatorLamp,

        /// <summary>
        /// J1939 PROTECT Lamp.
        /// </summary>
        ProtectLamp, 

        /// <summary>
        /// J1939 Engine Stop Lamp.
        /// </summary>
        RedStopLamp
    };

    /// <summary>
    /// Status of lamps that are supported by a vehicle.
    /// </summary>
    public enum LampStatus
    {
        /// <summary>
        /// Lamp is off.
        /// </summary>
        Off,

        /// <summary>
        /// Lamp is on.
        /// </summary>
        On,

        /// <summary>
        /// Lamp is flashing slowly.
        /// </summary>
        SlowFlash,

        /// <summary>
        /// Lamp is flashing quickly.
        /// </summary>
        FastFlash,

        /// <summary>
        /// J1939 only: Active class C fault exist.
        /// </summary>
        ClassCDTC,

        /// <summary>
        /// Lamp is reserved.
        /// </summary>
        Reserved,

        /// <summary>
        /// J1939 only: Error.
        /// </summary>
        Error,

        /// <summary>
        /// J1939 only: Lamp is not used.
        /// </summary>
        NotAvailable
    };


    /// <summary>
    /// Interface representing faults in a device memory.
    /// The fault model returns an array of IFault that 
    /// implement proper subclasses for SPN/FMI and PID/SID access.
    /// </summary>
	public interface IFaults : System.ICloneable
	{
        #region J1939/J1587 methods

        /// <summary>
        /// Returns the add'l number of faults (if the device supports it).
        /// </summary>
        long Count { get; }

        #endregion

        /// <summary>
        /// Returns the active faults for a Device.
        /// </summary>
        IFault[] ActiveFaults { get; set; }

        /// <summary>
        /// Returns the inactive faults for a Device.
        /// </summary>
        IFault[] InactiveFaults { get; set; }


        /// <summary>
        /// Returns the indicator status of the requested lamp.
        /// </summary>
        /// <param name="lamp">The lamp of interest.</param>
        /// <returns>Current status of the lamp.</returns> 
        LampStatus GetLampStatus( LampType lamp );

        /// <summary>
        /// Sets the status of the requested lamp.
        /// </summary>
        /// <param name="lamp">The lamp of interest.</param>
        /// <param name="status">The requested lamp status.</param>           
        void SetLampStatus( LampType lamp, LampStatus status );

    }
}
