using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// This class represents all data associated with the J1939PacketReceived event
    /// </summary>
    public class J1939PacketReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned once; the getter returns the reference given to the constructor, including
        /// null.
        /// </summary>
        private IJ1939Packet packet;

        /// <summary>
        /// Creates a J1939PacketReceivedEventArgs object with the packet provided as argument
        /// </summary>
        public J1939PacketReceivedEventArgs(IJ1939Packet packet)
        {
            this.packet = packet;
        }

        /// <summary>
        /// Returns the associated J1939 packet
        /// </summary>
        public IJ1939Packet Packet
        {
            get { return packet; }
        }
    }
}
