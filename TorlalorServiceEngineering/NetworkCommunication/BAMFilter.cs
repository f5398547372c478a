/*
 * Reassembles one J1939 broadcast (BAM) transport-protocol message sent from a single source
 * address. Filter is called for each received packet. A connection-management header addressed to
 * the global destination opens a session, sizes the output buffer and reads the PGN.
 * Transport-data frames then copy their payload in sequence order until the frame numbered
 * FrameCount finishes the message. The private State setter guards the transitions and falls into
 * Error when data arrives without a started session, so callers check IsComplete before reading
 * Message.
 */
using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public class BAMFilter
    {
        struct BAMInfo
        {
            public uint
                Size,
                FrameCount,
                CurrentIndex,
                CurrentDestinationOffset;
        }

        /// <summary>
        /// Bit tested in the first byte of a connection-management frame; any header with this bit
        /// set is treated as a BAM announcement.
        /// </summary>
        static uint BAMControlByte = 0x20;
        static uint DataOffset = 0x01;
        static uint SequencePosition = 0x00;
        static uint ControlBytePosition = 0x00;
        static uint LengthStartPosition = 0x01;
        static uint FrameCountByte = 0x03;
        static uint PGNStartPosition = 0x05;
        /// <summary>
        /// Minimum header length; a full data frame is a sequence byte plus 7 payload bytes, so
        /// each one adds J1939FrameLength - 1 = 7 bytes.
        /// </summary>
        static uint J1939FrameLength = 0x08;

        enum BuildState
        {
            Idle,
            Starting,
            Building,
            Complete,
            Error
        };

        private BuildState buildState;
        private J1939Packet message;
        private BAMInfo bamInfo;
        private uint sourceAddress;

        public BAMFilter(uint sourceAddress)
        {
            this.sourceAddress = sourceAddress;
        }

        public bool Filter(IJ1939Packet packet)
        {
            bool acceptFrame = false;
            // Packets from other sources and empty payloads are never accepted and leave the
            // session untouched.
            if (packet != null && packet.SourceAddress == sourceAddress && packet.Data.Length > 0)
            {
                if (packet.Pgn == J1939Network.PgnConnectionManagement && packet.DestinationAddress == J1939Network.GlobalDestinationAddress && (packet.Data[ControlBytePosition] & BAMControlByte) != 0)
                {
                    // A new header always restarts the session, replacing any partly built
                    // message.
                    State = BuildState.Starting;
                    if (packet.Data.Length >= J1939FrameLength)
                    {
                        InitializeBAMSession(packet as J1939Packet);
                        acceptFrame = true;
                    }
                    else
                    {
                        State = BuildState.Error;
                        acceptFrame = false;
                    }
                }
                else if (packet.Pgn == J1939Network.PgnTransportData && packet.DestinationAddress == J1939Network.GlobalDestinationAddress)
                {
                    State = BuildState.Building;
                    // Compared as unsigned values. A difference of 1 is the next expected frame. 0
                    // is a repeat of the last frame, rejected without error. Anything else,
                    // including a gap or a step backwards that wraps around, marks the session
                    // Error.
                    if (packet.Data[SequencePosition] - bamInfo.CurrentIndex == 1)
                    {
                        // Re-read because the setter turns Building into Error when no header
                        // started the session or it had already completed; such frames are
                        // reported as accepted but their data is not copied.
                        if(State == BuildState.Building)
                        {
                            AppendBAMDataFrame(packet);
                        }
                        acceptFrame = true;
                    }
                    else if (packet.Data[SequencePosition] - bamInfo.CurrentIndex != 0)
                    {
                        acceptFrame = false;
                        State = BuildState.Error;
                    }
                }
                else
                {
                    acceptFrame = false;
                }
            }
            return acceptFrame;
        }

        public bool IsComplete
        {
            get { return buildState == BuildState.Complete; }
        }

        public IJ1939Packet Message
        {
            get { return message; }
        }

        #region **** Finite State Machine ****
        private BuildState State
        {
            get
            {
                return buildState;
            }
            set
            {
                // Starting is always allowed; Building only from Starting or Building, otherwise
                // the session becomes Error; any other state is taken as given.
                switch (value)
                {
                    case BuildState.Starting:
                        buildState = value;
                        break;
                    case BuildState.Building:
                        if (State == BuildState.Starting || State == BuildState.Building)
                        {
                            buildState = value;
                        }
                        else
                        {
                            buildState = BuildState.Error;
                        }
                        break;
                    default:
                        buildState = value;
                        break;
                }
            }
        }
        #endregion

        private void InitializeBAMSession(J1939Packet bamHeader)
        {
            // The message takes timestamp, priority and addresses from the header; its data array
            // is created once the size is known.
            message = new J1939Packet(bamHeader.Timestamp, false, 0, true,
                                bamHeader.Priority, bamHeader.SourceAddress, bamHeader.DestinationAddress, null);
            // set up message
            //set pgn depending on endianness
            message.Pgn = 0;
            // The PGN sits little-endian in header bytes 5-7, e.g. 0x00, 0xEF, 0x00 give 0x00EF00.
            message.Pgn |= (uint)bamHeader.Data[PGNStartPosition + 2] << 16;
            message.Pgn |= (uint)bamHeader.Data[PGNStartPosition + 1] << 8;
            message.Pgn |= bamHeader.Data[PGNStartPosition];

            // set up bam session
            bamInfo = new BAMInfo();

            //set Packeted data size depending on endianness
            bamInfo.Size |= (uint)bamHeader.Data[LengthStartPosition + 1] << 8;
            // With the line before, reads the size little-endian from bytes 1-2, e.g. 0x14, 0x00
            // give 20. The new BAMInfo started every field at zero, which also makes frame 1 the
            // first one expected.
            bamInfo.Size |= bamHeader.Data[LengthStartPosition];
            bamInfo.FrameCount = bamHeader.Data[FrameCountByte];
            message.Data = new byte[bamInfo.Size];
        }

        private void AppendBAMDataFrame(IJ1939Packet dataFrame)
        {
            // Each appended frame moves the message timestamp forward, so a finished message
            // carries the time of its last frame.
            message.Timestamp = dataFrame.Timestamp;
            // available is the payload after the sequence byte; remaining is the free space left
            // in the message buffer.
            uint available = (uint)(dataFrame.Data.Length - 1);
            uint remaining = (uint)message.Data.Length - bamInfo.CurrentDestinationOffset;
            // Frames before the last copy their whole payload: for a 20-byte message in 3 frames,
            // frames 1 and 2 each add 7 bytes, leaving the offset at 14.
            if (dataFrame.Data[SequencePosition] < bamInfo.FrameCount)
            {
                if (available > remaining)
                {
                    State = BuildState.Error;
                    return;
                }
                Array.Copy(dataFrame.Data, (int)DataOffset, message.Data, (int)bamInfo.CurrentDestinationOffset, dataFrame.Data.Length - 1);
                bamInfo.CurrentDestinationOffset += (uint)(dataFrame.Data.Length - 1);
            }
            else if (dataFrame.Data[SequencePosition] == bamInfo.FrameCount)
            {
                // The last frame copies only what is left: in that example consumed = 2 * 7 = 14,
                // so 6 bytes are taken and the rest of the frame is ignored; a size that would
                // overrun the frame or the buffer sets Error instead.
                uint consumed = bamInfo.CurrentIndex * (J1939FrameLength - 1);
                if (consumed > bamInfo.Size)
                {
                    State = BuildState.Error;
                    return;
                }
                uint size = bamInfo.Size - consumed;
                if (size > available || size > remaining)
                {
                    State = BuildState.Error;
                    return;
                }
                Array.Copy(dataFrame.Data, (int)DataOffset, message.Data, (int)bamInfo.CurrentDestinationOffset, size);
                bamInfo.CurrentDestinationOffset += size;
                State = BuildState.Complete;
            }
            // Recorded even for frames past FrameCount, which copy nothing; Filter uses it to
            // check the next sequence number.
            bamInfo.CurrentIndex = dataFrame.Data[SequencePosition];
        }
    }
}
