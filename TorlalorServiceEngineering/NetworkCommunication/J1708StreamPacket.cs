/*
 * Reads a raw J1708 receive buffer in place and exposes its fields without copying them up front.
 * The constructor only stores the buffer and whether it was opened with an echo byte. Each
 * property computes its offset from that flag and, for multisection messages, from whether the
 * section header follows a 0xFF page byte. Data and PacketedData are built on first use and
 * cached. Section fields are meaningful only when IsMultiSectionPacket is true, and
 * PacketedMessageSize throws InvalidOperationException for sections after zero.
 */
using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public class J1708StreamPacket : IJ1708Packet
    {
        /// <summary>
        /// Raw buffer as received; it is indexed directly, so a buffer too short for a requested
        /// offset throws IndexOutOfRangeException.
        /// </summary>
        private byte[] rxStream;

        //cache
        private byte[] data;
        /// <summary>
        /// Payload of one section, filled on the first read of PacketedData.
        /// </summary>
        private byte[] packetedData;
        /// <summary>
        /// Whether the buffer has an echo byte after the timestamp; when set, every offset past the
        /// timestamp moves by one.
        /// </summary>
        private bool isEcho;

        /// byte       :  0   1   2   3   4   5   6      7      8      9        10       11       12...
        /// definition : TS  TS  TS  TS  MID PID Section# Lasts# size# payload payload  payload ... Checksum

        /// byte       :  0   1   2   3   4   5            6         7            8       9        10       11       12...
        /// definition : TS  TS  TS  TS  MID PID(255)       PI(0xC0) Section# Lasts# size#  payload  payload  payload ... Checksum

        private enum Pid : int
        {
            MultisectionMessage = 0xC0,
            Page1Extention = 0xFF,
        }

        private enum Size : uint
        {
            Timestamp = 4
        }

        /// <summary>
        /// Without echo: timestamp at bytes 0-3, MID at 4, data from 5.
        /// </summary>
        private enum Offset : int
        {
            Timestamp = 0,
            Mid = Timestamp + (int)Size.Timestamp,
            Data = Mid + 1,
        };

        private int timestampOffset
        {
            get
            {
                return (int)Offset.Timestamp;
            }
        }

        private int midOffset
        {
            // for echoed messages:
            // byte[0-3] = timestamp
            // byte [4] = echo flag
            // byte [5] = mid
            //
            // otherwise:
            // byte[0-3] = timestamp
            // byte [4] = mid
            get
            {
                return isEcho ? (int)Offset.Mid + 1 : (int)Offset.Mid;
            }
        }

        private int dataOffset
        {
            get
            {
                return isEcho ? (int)Offset.Data + 1 : (int)Offset.Data;
            }
        }

        /// <summary>
        /// echo offset is time (must skip the timestamp)
        /// </summary>
        private int echoOffset
        {
            get
            {
                return (int)Offset.Timestamp + (int)Size.Timestamp;
            }
        }

        /// <summary>
        /// Normally the section header starts at the first data byte; when that byte is 0xFF and
        /// the next is 0xC0, it starts one byte later. E.g. without echo, 0xC0 at byte 5 gives
        /// offset 5, while 0xFF 0xC0 at bytes 5-6 gives 6.
        /// </summary>
        private int multiSectionPidOffset
        {
            get
            {
                if (rxStream[dataOffset] == (int)Pid.Page1Extention &&
                   rxStream[dataOffset + 1] == (int)Pid.MultisectionMessage)
                {
                    return dataOffset + 1;
                }
                return dataOffset;
            }
        }

        /// <summary>
        /// The header fields follow in order: section size, packeted-message PID, section numbers,
        /// then the message size that only section zero has. With the header at 5 these are bytes
        /// 6, 7, 8 and 9, and first-section data starts at 10.
        /// </summary>
        private int sectionSizeOffset
        {
            get
            {
                return multiSectionPidOffset + 1;
            }
        }

        private int messagePidOffset
        {
            get
            {
                return sectionSizeOffset + 1;
            }
        }

        private int sectionNumbersOffset
        {
            get
            {
                return messagePidOffset + 1;
            }
        }

        private int messageSizeOffset
        {
            get
            {
                return sectionNumbersOffset + 1;
            }
        }


        private int firstSectionDataOffset
        {
            get
            {
                return messageSizeOffset + 1;
            }
        }

        /// <summary>
        /// Later sections have no message-size byte, so their data starts right after the section
        /// numbers, one byte earlier than in section zero.
        /// </summary>
        private int sectionDataOffset
        {
            get
            {
                return sectionNumbersOffset + 1;
            }
        }

        public J1708StreamPacket(byte[] stream, bool isEcho)
        {
            rxStream = stream;
            this.isEcho = isEcho;
            data = null;
        }

        /// <summary>
        /// True when the byte at the section-header offset is 0xC0, with or without the 0xFF byte
        /// before it.
        /// </summary>
        public bool IsMultiSectionPacket
        {
            get
            {
                return rxStream[multiSectionPidOffset] == (int)Pid.MultisectionMessage;
            }
        }


        /// <summary>
        /// RP1210 gives us a 4-byte timestamp
        /// </summary>
        public uint Timestamp
        {
            get
            {
                // Reads the four timestamp bytes at the start of the buffer through Utils.ToUint.
                return Utils.ToUint(rxStream, (uint)timestampOffset, (uint)Size.Timestamp, true);
            }
        }

        /// <summary>
        /// True only when the buffer was opened with an echo byte and that byte is exactly 0x01.
        /// </summary>
        public bool IsEcho
        {
            get
            {
                if (isEcho)
                {
                    return rxStream[echoOffset] != 0x01 ? false : true;
                }
                return false;
            }
        }

        /// <summary>
        /// Fixed at 7 for every stream packet; nothing in the buffer is read for it.
        /// </summary>
        public uint Priority
        {
            get
            {
                return 7;
            }
        }




        public uint MID
        {
            get
            {
                return rxStream[midOffset];
            }
        }

        /// <summary>
        /// Everything after the MID to the end of the buffer, copied once and then cached, so later
        /// changes to the buffer are not reflected.
        /// </summary>
        public byte[] Data
        {
            get
            {
                if (data == null)
                {
                    data = new byte[rxStream.Length - dataOffset];
                    Array.Copy(rxStream, dataOffset, data, 0, data.Length);
                }
                return data;
            }
        }

        public uint SectionSize
        {
            get
            {
                return rxStream[sectionSizeOffset];
            }
        }

        public byte PacketedMessagePid
        {
            get
            {
                return rxStream[messagePidOffset];
            }
        }

        /// <summary>
        /// Only section zero carries the total size; any other section throws rather than return an
        /// unrelated byte.
        /// </summary>
        public uint PacketedMessageSize
        {
            get
            {
                if (SectionNumber == 0)
                {
                    return rxStream[messageSizeOffset];
                }
                else
                {
                    throw new InvalidOperationException("This is not the first section in the multisection packet stream, hence the size of the packeted message cannot be determined from this packet.");
                }
            }
        }

        /// <summary>
        /// Length is SectionSize less 3 in section zero and less 2 in later sections, e.g. 10 gives
        /// 7 or 8 bytes; computed once, then cached.
        /// </summary>
        public byte[] PacketedData
        {
            get
            {
                if (IsMultiSectionPacket)
                {
                    if (packetedData == null)
                    {
                        if (SectionNumber == 0)
                        {
                            //exclude checksum + size + mid
                            packetedData = new byte[SectionSize - 3];
                            Array.Copy(rxStream, firstSectionDataOffset, packetedData, 0, packetedData.Length);
                        }
                        else
                        {
                            //exclude checksum + size
                            packetedData = new byte[SectionSize - 2];
                            Array.Copy(rxStream, sectionDataOffset, packetedData, 0, packetedData.Length);
                        }
                    }
                    return packetedData;
                }
                else
                {
                    throw new InvalidOperationException("Cannot obtain packeted data since this is not a multisection packet");
                }
            }
        }

        /// <summary>
        /// Low nibble of the section-numbers byte is this section and the high nibble the last one,
        /// both counted from zero. E.g. 0x21 is section 1 of last 2, shown by ToString as SEC:2 of
        /// 3.
        /// </summary>
        public uint SectionNumber
        {
            get
            {
                return ((uint)rxStream[sectionNumbersOffset] & 0x0F);
            }
        }

        public uint LastSectionNumber
        {
            get
            {
                return (((uint)rxStream[sectionNumbersOffset] & 0xF0) >> 4);
            }
        }


        /// <summary>
        /// Only a J1708Packet with the same echo flag, MID, priority, timestamp and payload bytes
        /// compares equal; any other object, including another J1708StreamPacket, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            J1708Packet p = obj as J1708Packet;
            if (p == null)
            {
                return false;
            }
            bool result =
                IsEcho == p.IsEcho &&
                MID == p.MID &&
                Priority == p.Priority &&
                Timestamp == p.Timestamp &&
                (Data != null ? (p.Data != null) : (p.Data == null))
                ;

            if (!result)
            {
                return result;
            }

            if (Data != null && p.Data != null)
            {
                result = result && (Data.Length == p.Data.Length);
                if (!result)
                {
                    return false;
                }

                for (int i = 0; i < Data.Length; ++i)
                {
                    if (Data[i] != p.Data[i])
                    {
                        return false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Single-section packets print like J1708Packet; multisection ones print their section
        /// header and section payload instead.
        /// </summary>
        public override string ToString()
        {
            if (!IsMultiSectionPacket)
            {
                return string.Format(
                    "MID:{0} PRI:{1} DATA:{2}",
                    MID,
                    Priority, Data != null ? getDataString(Data) : "(null)"
                    );
            }
            else
            {
                return multiSectionMessageToString();
            }
        }

        /// <summary>
        /// MSGLEN appears only for section zero, since PacketedMessageSize throws for later
        /// sections.
        /// </summary>
        private string multiSectionMessageToString()
        {
            if (SectionNumber == 0)
            {
                return string.Format(
                    "[MultiSec] MID:{0} PID:{1} SECLEN:{2} SEC:{3} of {4} MSGLEN:{5} DATA:{6}",
                    MID,
                    PacketedMessagePid,
                    SectionSize,
                    SectionNumber + 1,
                    LastSectionNumber + 1,
                    PacketedMessageSize,
                    getDataString(PacketedData));
            }
            else
            {
                return string.Format(
                    "[MultiSec] MID:{0} PID:{1} SECLEN:{2} SEC:{3} of {4} DATA:{5}",
                    MID,
                    PacketedMessagePid,
                    SectionSize,
                    SectionNumber + 1,
                    LastSectionNumber + 1,
                    getDataString(PacketedData));
            }

        }

        /// <summary>
        /// Same hex format as J1708Packet: two uppercase digits and a space per byte.
        /// </summary>
        private string getDataString(byte[] data)
        {
            string result = "";
            for (int i = 0; i < data.Length; ++i)
            {
                result = result + data[i].ToString("X2") + " ";
            }
            return result;
        }
    }
}
