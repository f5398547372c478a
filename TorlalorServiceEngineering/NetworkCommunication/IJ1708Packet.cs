/*
 * Read-only J1708 packet: timestamp, echo flag, priority, MID and data bytes.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public interface IJ1708Packet
    {
        uint Timestamp { get; }
        bool IsEcho { get; }
        uint Priority { get; }
        uint MID { get; }
        byte[] Data { get; }
    }
}
