/*
 * Base network contract shared by IJ1708Network and IJ1939Network: opening on a vendor device with
 * transmit and receive buffer sizes, device detection with start, per-device and end events, a
 * hardware status query and an error event that uses ThreadExceptionEventHandler.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	using System;
    using System.Threading;

    public delegate void DeviceDetected(object sender, DeviceDetectedEventArgs e);

    /// <summary>
    /// Base interface for networks
    /// </summary>
    public interface INetwork
    {
        void Open(IVendorDevice device, uint txBufferSize, uint rxBufferSize);

        void Close();

        void DetectDevices();

        void CancelDetect();

        IHardwareStatus GetHardwareStatus();

        IVendorDevice VendorDevice { get; }

        uint TxBufferSize { get; }

        uint RxBufferSize { get; }

        uint SourceAddress { get; }

        NetworkProtocol Network { get; }

        event EventHandler DetectionStartEvent;

        event DeviceDetected DeviceDetectedEvent;

        event EventHandler DetectionEndEvent;

        event ThreadExceptionEventHandler ErrorEvent;
    }
}
