namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	/// <summary>
	/// This class is responsible for "dispatching" received J1939 packets to the
	/// client software which does actual calculations on SPN
	/// </summary>
	public class PacketDispatcher
	{
		/// <summary>
		/// This delegate is meant to be used for the
		/// event raised when a packet is received
		/// </summary>
		private event J1939PacketReceived j1939PacketReceived;
		/// <summary>
		/// One filter slot for each possible source address, 0 through 255, so BAM transfers from
		/// different units never mix.
		/// </summary>
		private IJ1939Network network;
		// we need one per source address so singleton isn't going to work here...
		private BAMFilter[] bamFilter = new BAMFilter[256];


		/// <summary>
		/// The constructor
		/// </summary>
		/// <param name="network">J1939 network</param>
		public PacketDispatcher(IJ1939Network network)
		{
			this.network = network;
		}
		/// <summary>
		/// Passes a packet through the BAM filter of its source address and
		/// dispatches it, or the completed BAM message, to the listeners
		/// </summary>
		public void Send( IJ1939Packet packet )
		{
			bool isBAMPacket;
			// Listeners are invoked while this lock is held, so a handler that blocks delays every
			// other Send call and a handler that calls Send from another thread can deadlock.
			lock (this)
			{
				// create the filter on first use for this source address
				if (bamFilter[packet.SourceAddress] == null)
				{
					bamFilter[packet.SourceAddress] = new BAMFilter(packet.SourceAddress);
				}
				isBAMPacket = bamFilter[packet.SourceAddress].Filter(packet);
				if (!isBAMPacket)
				{
					// if it's not a BAM packet, pass it on directly
					RaiseJ1939PacketReceived(network,packet);
				}
				else if (bamFilter[packet.SourceAddress].IsComplete)
				{
					// Only the completed message goes out; BAM packets that leave the filter
					// incomplete are held back and never reach listeners.
					packet = bamFilter[packet.SourceAddress].Message;
					RaiseJ1939PacketReceived(network,packet);
				}
			}
		}
		/// <summary>
		/// The handler called when a packet is received
		/// </summary>
		public J1939PacketReceived J1939PacketReceived
		{
			get
			{
				return j1939PacketReceived;
			}
			// Assigning replaces any previous handler instead of adding to it.
			set
			{
				j1939PacketReceived = value;
			}
		}
		/// <summary>
		/// Method to raise "packet received" event
		/// </summary>
		/// <param name="network">The J1939 Network</param>
		/// <param name="packet">The J1939 packet</param>
		protected void RaiseJ1939PacketReceived(IJ1939Network network, IJ1939Packet packet)
		{
			// With no handler set, packets are dropped silently, though BAM packets still go
			// through the filter.
			if(j1939PacketReceived != null)
			{
				j1939PacketReceived(network, new J1939PacketReceivedEventArgs(packet));
			}

		}
	}
}
