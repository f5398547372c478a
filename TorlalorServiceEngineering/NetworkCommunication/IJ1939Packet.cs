/*
 * Read-only J1939 packet as written or filtered by IJ1939Network, carrying PGN, broadcast flag,
 * addresses, priority, echo flag and data.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	public interface IJ1939Packet
	{
		uint   Timestamp          { get; }
		bool   IsEcho             { get; }
		uint   Pgn                { get; }
		bool   Broadcast          { get; }
		uint   Priority           { get; }
		uint   SourceAddress      { get; }
		uint   DestinationAddress { get; }
        byte[] Data               { get; }
	}
}
