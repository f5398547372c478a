/*
 * Holds one J1939 frame as plain fields, each exposed as a read-write property, so a packet can be
 * created empty, filled in one constructor call, or changed field by field afterwards. BAMFilter
 * uses this last pattern to fill in the PGN and data buffer after creating its reassembled
 * message. Equals checks every header field first and compares payload bytes only after that.
 * ToString gives a one-line hex summary.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// A J1939 frame built from separate fields; Data is stored by reference.
    /// </summary>
    public class J1939Packet : IJ1939Packet
    {
        private uint timestamp;
        private bool isEcho;
        private uint pgn;
        private bool broadcast;
        private uint priority;
        private uint sourceAddress;
        private uint destinationAddress;
        private byte[] data;

        /// <summary>
        /// Leaves numbers at zero, flags false and Data null, so ToString prints "(null)" for the
        /// data until it is set.
        /// </summary>
        public J1939Packet()
        {
        }

        /// <summary>
        /// Parameter order is timestamp, isEcho, pgn, broadcast, priority, then the two addresses.
        /// Swapping the two bools, or pgn and priority, still compiles, so callers must keep this
        /// order.
        /// </summary>
        public J1939Packet(uint timestamp, bool isEcho, uint pgn, bool broadcast, uint priority, uint sourceAddress, uint destinationAddress, byte[] data)
        {
            this.timestamp = timestamp;
            this.isEcho = isEcho;
            this.pgn = pgn;
            this.broadcast = broadcast;
            this.priority = priority;
            this.sourceAddress = sourceAddress;
            this.destinationAddress = destinationAddress;
            this.data = data;
        }

        /// <summary>
        /// Compares all fields and the data bytes; GetHashCode agrees with it.
        /// </summary>
        public override bool Equals(object obj)
        {
            J1939Packet p = obj as J1939Packet;
            if (p == null)
            {
                return false;
            }
            // Data must be null on both packets or on neither. Data and p.data give the same value
            // because the getter returns the field unchanged.
            bool result =
                broadcast == p.broadcast &&
                DestinationAddress == p.DestinationAddress &&
                IsEcho == p.IsEcho &&
                Pgn == p.Pgn &&
                Priority == p.Priority &&
                SourceAddress == p.SourceAddress &&
                Timestamp == p.Timestamp &&
                (Data != null ? (p.data != null) : (p.data == null))
                ;

            if (!result)
            {
                return result;
            }

            // When both arrays exist, lengths are compared before the loop, so indexing p.Data can
            // never run past its end. For example, {1,2} against {1,2,3} stops at the length
            // check.
            if (Data != null && p.data != null)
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
        /// Example: PGN 0xFEF1, source 0, destination 0xFF and timestamp 0 give 0xFFFEF1. Source
        /// bits above the low 8 are shifted out, and results above int.MaxValue become negative.
        /// </summary>
        public override int GetHashCode()
        {
            // Built from fields that Equals compares, so equal packets give equal hash codes.
            return (int)(Pgn ^ (SourceAddress << 24) ^ (DestinationAddress << 16) ^ Timestamp);
        }

        public override string ToString()
        {
            // Timestamp, PGN and the addresses print in hex; priority prints in decimal.
            return string.Format(
                "TS:{0:X} PGN:{1:X} SA:{2:X} DA:{3:X} PRI:{4} B:{5} DATA:{6}",
                Timestamp,
                Pgn,
                SourceAddress,
                DestinationAddress,
                Priority,
                Broadcast,
                Data != null ? getDataString(Data) : "(null)"
                );
        }

        /// <summary>
        /// Each byte adds two hex digits and a space, so {0x0A,0xFF} gives "0A FF " with a trailing
        /// space. An empty array gives an empty string.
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

        #region IJ1939Packet Members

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

        public uint Pgn
        {
            get
            {
                return pgn;
            }
            set
            {
                pgn = value;
            }
        }

        public bool Broadcast
        {
            get
            {
                return broadcast;
            }
            set
            {
                broadcast = value;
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

        public uint SourceAddress
        {
            get
            {
                return sourceAddress;
            }
            set
            {
                sourceAddress = value;
            }
        }

        public uint DestinationAddress
        {
            get
            {
                return destinationAddress;
            }
            set
            {
                destinationAddress = value;
            }
        }

        /// <summary>
        /// The setter replaces the array reference without copying it. BAMFilter uses it to install
        /// a buffer sized from the announcement frame.
        /// </summary>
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
