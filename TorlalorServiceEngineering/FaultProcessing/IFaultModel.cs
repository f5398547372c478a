namespace Torlalor.ServiceEngineering.FaultProcessing
{
    using System;
    using NetworkCommunication;

    /// <summary>
    /// Value reported by IFaultModel.State. The two busy states share their names with the
    /// ReadFaults and ResetInactiveFaults operations.
    /// </summary>
    public enum FaultModelState
    {
        Initialized,
        Ready,
        ReadingFaults,
        ResettingInactiveFaults 
    };

    /// <summary>
    /// Interface for fault module
    /// </summary>
    public interface IFaultModel
    {
        /// <summary>
        /// Current state of the fault model.
        /// </summary>
        FaultModelState State { get; }

        /// <summary>
        /// Time and date of the last fault reading.
        /// </summary>
        DateTime LastRetrievalDateTime { get; }

        /// <summary>
        /// Starts the fault reading process for the specified protocol.
        /// Before you can call this, you need to make sure the network is open for
        /// the requested protocol and DLL.
        /// </summary>
        /// <param name="protocol">Protocol</param>
        void ReadFaults( NetworkProtocol protocol );

        /// <summary>
        /// Get devices that were detected on a particular network.
        /// </summary>
        IDevice[] GetDevices( NetworkProtocol protocol );

        /// <summary>
        /// Returns the fault data for the provided device.
        /// </summary>
        /// <param name="device">Device from which to obtaion fault/service data.</param>
        /// <returns>Faults for the requested devices.</returns>
        IFaults GetFaults( IDevice device );

        /// <summary>
        /// Resets the inactive faults for the specified protocol.
        /// </summary>
        bool ResetInactiveFaults ( NetworkProtocol protocol );

        /// <summary>
        /// Resets the inactive faults for the specified device and protocol.
        /// </summary>
        /// <param name="protocol">Protocol.</param>
        /// <param name="deviceAddress">Device Address.</param>
        bool ResetInactiveFaults ( NetworkProtocol protocol, uint deviceAddress );

        /// <summary>
        /// Indicates whether the specified protocol is supported.
        /// </summary>
        /// <returns>True of protocol is supported, false otherwise.</returns>
        bool IsProtocolSupported(NetworkProtocol protocol);

        /// <summary>
        /// This event is raised whenever the fault model receives an update on the active or inactive fault count.
        /// </summary>
        event EventHandler<FaultUpdateEventArgs> FaultUpdateEvent;

        /// <summary>
        /// Raised when fault retrieval completes.
        /// </summary>
        event EventHandler<FaultReadEventArgs> FaultReadingCompleteEvent;

        /// <summary>
        /// Raised when fault retrieval starts.
        /// </summary>
        event EventHandler<FaultReadEventArgs> FaultReadingStartedEvent;

        /// <summary>
        /// Raised whenever the adapter reports updates on the inactive fault reset process.
        /// </summary>
        event EventHandler<FaultResetUpdateEventArgs> FaultResetUpdateEvent;

        /// <summary>
        /// Raised when fault reset has completed.
        /// </summary>
        event EventHandler<FaultResetCompleteEventArgs> FaultResetCompleteEvent;

        /// <summary>
        /// Raised when device detection starts, and when all device
        /// handler have been notified about the device detection start.
        /// </summary>
        event EventHandler<DeviceDetectEventArgs> DeviceDetectionStartedEvent;

        /// <summary>
        /// Raised when device detection finished.
        /// </summary>
        event EventHandler<DeviceDetectEventArgs> DeviceDetectionEndEvent;

        /// <summary>
        /// Raised when an error occurred while retrieving faults.
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorEvent;
    }
}
