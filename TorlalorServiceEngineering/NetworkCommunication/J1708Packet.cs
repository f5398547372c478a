/*
 * Plain J1708 packet holding timestamp, echo flag, priority, MID and payload. It can be built
 * empty, from its fields, or by copying another IJ1708Packet. Equals compares every field and the
 * payload byte by byte, and ToString gives MID, priority and a hex dump for logging.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public class J1708Packet : IJ1708Packet
    {
        private uint timestamp;
        private bool isEcho;
        private uint priority;
        private uint mid;
        private byte[] data;

        public J1708Packet()
        {
        }

        /// <summary>
        /// Takes the array returned by packet.Data as it is, without cloning it here, so both
        /// packets may share one buffer.
        /// </summary>
        public J1708Packet(IJ1708Packet packet)
        {
            this.Timestamp = packet.Timestamp;
            this.IsEcho = packet.IsEcho;
            this.MID = packet.MID;
            this.Priority = packet.Priority;
            this.Data = packet.Data;
        }

        /// <summary>
        /// creates a J1708 packet from its fields
        /// </summary>
        public J1708Packet(uint timestamp, bool isEcho, uint mid, uint priority, byte[] data)
        {
            this.Timestamp = timestamp;
            this.IsEcho = isEcho;
            this.MID = mid;
            this.Priority = priority;
            this.Data = data;
        }

        public override bool Equals(object obj)
        {
            J1708Packet       p = obj as J1708Packet;
            if (p == null)
            {
                return false;
            }
            // First pass: scalar fields must match and both payloads must be null or both
            // non-null; two packets that differ only in timestamp are unequal.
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

            // Null payloads on both sides count as equal; otherwise lengths and then each byte
            // must match.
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
        /// Timestamp and echo flag are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "MID:{0} PRI:{1} DATA:{2}",
                MID,
                Priority, Data != null ? getDataString(Data) : "(null)"
                );
        }

        /// <summary>
        /// Formats each byte as two uppercase hex digits plus a space, e.g. {0x01, 0xAB} gives "01
        /// AB " with a trailing space; an empty array gives an empty string.
        /// </summary>
        private string getDataString(byte[] data)
        {
            string result = "";
            foreach (byte b in data)
            {
                result = result + b.ToString("X2") + " ";
            }
            return result;
        }

        #region IJ1708Packet Members

        public uint Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }

        public bool IsEcho
        {
            get
            {
                return isEcho;
            }
            set
            {
                isEcho = value;
            }
        }

        public uint Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        public uint MID
        {
            get
            {
                return mid;
            }
            set
            {
                mid = value;
            }
        }

        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }

        #endregion
    }
}
