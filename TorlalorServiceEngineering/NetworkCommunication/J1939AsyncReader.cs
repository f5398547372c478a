using System;
using System.Collections.Generic;
using System.Threading;

namespace Torlalor.ServiceEngineering.NetworkCommunication {
    /// <summary>
    ///  This class implements a J1939 packet reader based on the Microsoft(r)
    ///  asynchronous programming model
    /// </summary>
    internal class J1939AsyncReader {
        private RP1210A communicator;
        private IJ1939Network network;
        private uint clientId;
        private PacketDispatcher packetDispatcher;

        /// <summary>
        /// Starting capacity of the packet dump lists, which still grow past it.
        /// </summary>
        private const int initialPacketCapacity = 5000;

        /// <summary>
        /// Represents the breakdown of fields in the J1939 packet
        /// </summary>
        enum Offset {
            Timestamp = 0,
            Echo = Timestamp + Size.Timestamp,
            /// <summary>
            /// Echo layout: timestamp 0..3, echo flag 4, PGN 5..7, priority 8, source 9,
            /// destination 10, data from 11.
            /// </summary>
            Pgn = Echo + sizeof(byte),
            Priority = Pgn + Size.Pgn,
            SourceAddress = Priority + sizeof(byte),
            DestinationAddress = SourceAddress + sizeof(byte),
            Data = DestinationAddress + sizeof(byte),
        }

        /// <summary>
        /// Represents the sizes of the fields in the J1939 packet
        /// </summary>
        enum Size {
            Timestamp = sizeof(uint),
            /// <summary>
            /// PGN takes three bytes.
            /// </summary>
            Pgn = sizeof(byte) + sizeof(byte) + sizeof(byte)
        }

        /// <summary>
        /// The finalizer stops the read loop so a pool thread is not left reading for a dropped
        /// reader.
        /// </summary>
        ~J1939AsyncReader() {
            Stop();
        }

        /// <summary>
        /// Raised when an exception occurs while reading packets and started the Stop() method.
        /// </summary>
        public event ThreadExceptionEventHandler ErrorEvent;

        /// <summary>
        /// Creates an empty J1939AsyncReader
        /// </summary>
        protected J1939AsyncReader() {

        }

        /// <summary>
        /// Creates a J1939AsyncReader
        /// </summary>
        /// <param name="communicator">
        /// Used to call RP1210A.ReadMessage()
        /// </param>
        /// <param name="clientId">
        /// Used internally to communicate with the vendor provided DLL
        /// </param>
        /// <param name="network">
        /// Used to raise events and forward sending of packets
        /// </param>
        public J1939AsyncReader(RP1210A communicator, uint clientId, IJ1939Network network) {
            this.communicator = communicator;
            this.clientId = clientId;
            this.network = network;
            this.packetDispatcher = new PacketDispatcher(network);
            readingLock = new object();
        }

        /// <summary>
        /// Occurs when a J1939 packet is received
        /// </summary>
        public event J1939PacketReceived J1939PacketReceivedEvent {
            add {
                // The first subscriber starts the read thread and removing the last one stops it;
                // the check runs before adding so it sees the empty state.
                if (this.packetDispatcher.J1939PacketReceived == null) {
                    this.Start();
                }
                this.packetDispatcher.J1939PacketReceived += value;
            }
            remove {
                this.packetDispatcher.J1939PacketReceived -= value;
                if (this.packetDispatcher.J1939PacketReceived == null) {
                    this.Stop();
                }
            }
        }

        /// <summary>
        /// Generates J1939 packet from rp1210 byte[]
        /// </summary>
        private IJ1939Packet ToPacket(byte[] rxStream, bool echo) {
            J1939Packet packet = new J1939Packet();

            // Timestamp is read from bytes 0..3 in both layouts; the last argument is passed only
            // here.
            packet.Timestamp = Utils.ToUint(rxStream, (uint)Offset.Timestamp, (uint)Size.Timestamp, true);
            if (echo) {
                packet.IsEcho = rxStream[(int)Offset.Echo] == 1;
                packet.Pgn = Utils.ToUint(rxStream, (uint)Offset.Pgn, (uint)Size.Pgn);
                // Bit 7 of the priority byte is the broadcast flag and the low three bits are the
                // priority.
                packet.Broadcast = (rxStream[(int)Offset.Priority] & 0x80) != 0;
                packet.Priority = rxStream[(int)Offset.Priority] & 0x07u;
                packet.SourceAddress = rxStream[(int)Offset.SourceAddress];
                packet.DestinationAddress = rxStream[(int)Offset.DestinationAddress];
                packet.Data = new byte[rxStream.Length - (int)Offset.Data];
                Array.Copy(rxStream, (int)Offset.Data, packet.Data, 0, packet.Data.Length);
            }
            else {
                packet.IsEcho = false;
                // Without echo every field after the timestamp moves one byte earlier: PGN 4..6,
                // priority 7, source 8, destination 9, data from 10.
                packet.Pgn = Utils.ToUint(rxStream, (uint)(Offset.Echo), (uint)Size.Pgn);
                packet.Broadcast = (rxStream[(int)Offset.Priority - 1] & 0x80) != 0;
                packet.Priority = rxStream[(int)Offset.Priority - 1] & 0x07u;
                packet.SourceAddress = rxStream[(int)Offset.Priority];
                packet.DestinationAddress = rxStream[(int)Offset.SourceAddress];
                packet.Data = new byte[rxStream.Length - ((int)Offset.Echo + 6)];
                Array.Copy(rxStream, (int)(Offset.Echo + 6), packet.Data, 0, packet.Data.Length);
            }
            return packet;
        }

        /// <summary>
        /// Starts the reader and begins notifying about incoming packets
        /// </summary>
        private void Start() {
            // A thread still blocked in a read from an earlier start ends once its read returns,
            // because it holds an older token.
            this.readerToken = new object();
            this.reading = true;
            // Reading runs on a pool thread; reading is set first so the loop does not exit at
            // once.
            ThreadPool.QueueUserWorkItem(new WaitCallback(threadProc), this.readerToken);
        }

        private List<IJ1939Packet> packets = new List<IJ1939Packet>(initialPacketCapacity);
        private List<byte[]> originalMessage = new List<byte[]>(initialPacketCapacity);
        /// <summary>
        /// Guarded by readingLock because the pool thread polls it while other threads call Stop.
        /// </summary>
        private bool _reading = true;
        private object readingLock = new object();
        private object readerToken;

        private bool reading {
            get
            {
                lock (readingLock) {
                    return this._reading;
                }
            }
            set
            {
                lock (readingLock) {
                    this._reading = value;
                }
            }
        }

        /// <summary>
        /// Control the thread processing
        /// </summary>
        private void threadProc(Object stateInfo) {
            while (this.reading && stateInfo == this.readerToken) {
                try {
                    byte[] stream;
                    communicator.ReadMessage(this.clientId, out stream, RP1210A.BlockingCall.Yes);

                    // Always parsed in the no-echo layout.
                    IJ1939Packet packet = this.ToPacket(stream, false);
                    // Raw bytes are kept in step with parsed packets, under one lock, so the dump
                    // can pair them by index; they are kept only while the dump is logged.
                    if (Utils.IsDefined(LogCategory.FaultModel_NetworkCommunication_J1939_AsyncReader_PacketDump)) {
                        lock (this.originalMessage) {
                            this.originalMessage.Add(stream);
                            this.packets.Add(packet);
                        }
                    }

                    this.packetDispatcher.Send(packet);
                }
                catch (RP1210A.ZeroBytesReadException zex) {
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1939, zex);
                }
                catch (RP1210A.InvalidOperationException ioex) {
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1939, ioex);
                    // Reported only if the reader was still running, so an error caused by an
                    // intended stop is not raised.
                    if (this.reading) {
                        this.Stop();
                        if (ErrorEvent != null) {
                            ErrorEvent(network, new ThreadExceptionEventArgs(ioex));
                        }
                    }
                }
                catch (Exception ex) {
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1939, ex);
                    this.Stop();
                    if (ErrorEvent != null) {
                        ErrorEvent(network, new ThreadExceptionEventArgs(ex));
                    }
                }
            }
        }

        /// <summary>
        /// Stops the reader
        /// </summary>
        public void Stop() {
            // Idempotent: only the first call dumps and clears, which the finalizer and the error
            // paths rely on.
            if (this.reading) {
                this.reading = false;
                // Dumped before clearing, since Clear throws the buffered packets away.
                lock (this.originalMessage) {
                    this.dumpPackets();
                    this.packets.Clear();
                    this.originalMessage.Clear();
                }
            }
        }

        /// <summary>
        /// Echo received  packets to a file
        /// </summary>
        private void dumpPackets() {
            if (Utils.IsDefined(LogCategory.FaultModel_NetworkCommunication_J1939_AsyncReader_PacketDump)) {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "Total: {0} packets received.", packets.Count);
                for (int i = 0; i < packets.Count; i++) {
                    Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_AsyncReader_PacketDump, "Packet: {0} Original bytes: {1}", packets[i], getDataString(this.originalMessage[i]));
                }
            }
        }

        /// <summary>
        /// Get string type data from byte array data input.
        /// </summary>
        private string getDataString(byte[] data) {
            string repackMessage = "";
            foreach (byte b in data) {
                repackMessage += b.ToString("X2") + " ";
            }
            return repackMessage;
        }
    }
}
