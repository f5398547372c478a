namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// EventArgs to use when firing the DeviceDetected event.
    /// </summary>
    public class DeviceDetectedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The detected device.
        /// </summary>
        public IDevice Device;
        /// <summary>
        /// Holds the device reference given by the caller; the constructor does no null check, so
        /// Device may be null.
        /// </summary>
        public DeviceDetectedEventArgs(IDevice device)
            : base()
        {
            Device = device;
        }
    }

    /// <summary>
    /// EventArgs to use when firing the J1708PacketReceived event.
    /// </summary>
    public class J1708PacketReceivedEventArgs : System.EventArgs
    {
        /// <summary>
        /// The received packet.
        /// </summary>
        private IJ1708Packet packet;

        /// <summary>
        /// The packet is held as passed in, and the Packet property is read-only, so handlers
        /// cannot replace it.
        /// </summary>
        public J1708PacketReceivedEventArgs(IJ1708Packet packet)
            : base()
        {
            this.packet = packet;
        }

        /// <summary>
        /// The received packet.
        /// </summary>
        public IJ1708Packet Packet
        {
            get { return packet; }
        }
    }
}
