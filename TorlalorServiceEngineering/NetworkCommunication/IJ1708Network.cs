/*
 * Extends INetwork with J1708 packet writing, hardware filter locking, mask and match filters, and
 * a packet-received event carrying J1708PacketReceivedEventArgs.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public delegate void J1708PacketReceived(object sender, J1708PacketReceivedEventArgs eventArgs);

    public interface IJ1708Network : INetwork
    {
        void Write(IJ1708Packet packet);

        /// <summary>
        /// A filter is identified by its mask and match pair together, and RemoveFilter and
        /// FilterExists take the same pair.
        /// </summary>
        void AddFilter(
            IJ1708Packet mask,
            IJ1708Packet match);

        bool RemoveFilter(
            IJ1708Packet mask,
            IJ1708Packet match);

        void GetFilters(
            out IJ1708Packet[] mask,
            out IJ1708Packet[] match);

        bool FilterExists(
            IJ1708Packet mask,
            IJ1708Packet match);

        void ClearFilters();

        void LockHardwareFilter();

        void UnlockHardwareFilter();

        event J1708PacketReceived PacketReceivedEvent;
    }
}
