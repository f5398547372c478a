namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Handler type for IJ1939Network.PacketReceivedEvent; the J1939 counterpart of
    /// J1708PacketReceived. Filters on this network are mask and match pairs of IJ1939Packet,
    /// passed in that order.
    /// </summary>
    public delegate void J1939PacketReceived(object sender, J1939PacketReceivedEventArgs eventArgs);

    /// <summary>
    /// Interface for J1939 networks.  
    /// </summary>
	public interface IJ1939Network : INetwork
	{
        /// <summary>
        /// Writes a packet to the network.
        /// </summary>
        /// <param name="packet">Packet to be written.</param>
        void Write(IJ1939Packet packet);

        /// <summary>
        /// Adds a filter.
        /// </summary>
        /// <param name="mask">Filter mask.</param>
        /// <param name="match">Filter value.</param>
        void AddFilter(
            IJ1939Packet mask,
            IJ1939Packet match);

        /// <summary>
        /// Removes a filter.
        /// </summary>
        /// <param name="mask">Filter mask.</param>
        /// <param name="match">Filter value.</param>
        /// <returns>Whether or not the filter existed.</returns>
        bool RemoveFilter(
            IJ1939Packet mask,
            IJ1939Packet match);

        /// <summary>
        /// Gets all filters.
        /// </summary>
        /// <param name="mask">Filter masks.</param>
        /// <param name="match">Filter values.</param>
        void GetFilters(
            out IJ1939Packet[] mask,
            out IJ1939Packet[] match);

        /// <summary>
        /// Returns true if the filter exists.
        /// </summary>
        /// <param name="mask">Filter mask.</param>
        /// <param name="match">Filter value.</param>
        /// <returns>Whether or not the filter exists.</returns>
        bool FilterExists(
            IJ1939Packet mask,
            IJ1939Packet match);

        /// <summary>
        /// Removes all filters.
        /// </summary>
        void ClearFilters();

        /// <summary>
        /// Locks the hardware filtering.
        /// </summary>
        void LockHardwareFilter();

        /// <summary>
        /// Unlocks the hardware filtering.
        /// </summary>
        void UnlockHardwareFilter();

        /// <summary>
        /// Sends an address claim.
        /// </summary>
        void SendAcm();

        /// <summary>
        /// Event that gets triggered when packet is received.
        /// </summary>
        event J1939PacketReceived PacketReceivedEvent;
	}
}
