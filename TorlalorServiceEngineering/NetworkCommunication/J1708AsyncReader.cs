namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    #region Using Declarations

    using System;
    using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Receives messages from a corresponding RP1210 device.
    /// </summary>
    internal class J1708AsyncReader
    {
        #region Member Data

        /// <summary>
        /// Initial number of J1587 packets. Default size of List<>.
        /// </summary>
        private const int initialPacketCapacity = 5000;

        /// <summary>
        /// Communicator of the RP1210A class type to send and receive J1587 packets
        /// </summary>
        private RP1210A communicator;

        /// <summary>
        /// Some J1587 network
        /// </summary>
        private IJ1708Network network;

        /// <summary>
        /// Client ID of the DLL.
        /// </summary>
        private uint clientId;

        /// <summary>
        /// Synchronization object for reading the communication network
        /// </summary>
        private object readingLock = new object();

        /// <summary>
        /// Identifies the thread of the latest Start; an older thread ends after its read.
        /// </summary>
        private object readerToken;

        private event J1708PacketReceived J1708PacketReceivedEventHolder;   // Less efficient if we have lots of clients.

        private Dictionary<uint, List<J1708StreamPacket>> multisectionStreams;

        // Holds onto any ErrorEvent subscribers.
        public event System.Threading.ThreadExceptionEventHandler ErrorEvent;

        /// <summary>
        /// Flagged when we are currently reading packets.
        /// </summary>
        private bool _reading = true;
        /// <summary>
        /// List of all packets that we read.
        /// </summary>
        private List<IJ1708Packet> packets = new List<IJ1708Packet>(initialPacketCapacity);
        /// <summary>
        /// List of all packets that we read.
        /// </summary>
        private List<byte[]> originalMessage = new List<byte[]>(initialPacketCapacity);
        #endregion

        /// <summary>
        /// Default constructor. Needed for GenericFactory instantiation.
        /// </summary>
        protected J1708AsyncReader()
        {
        }

        /// <summary>
        /// Constructors.
        /// </summary>
        public J1708AsyncReader(RP1210A communicator, uint clientId, IJ1708Network network)
        {
            this.communicator = communicator;
            this.clientId = clientId;
            this.network = network;
            this.readingLock = new object();
            this.multisectionStreams = new Dictionary<uint, List<J1708StreamPacket>>();
        }

        #region Events
        //// READ THIS! - An easy to understand piece of code, but different from DevicesTranscript.cs.
        ////
        //// This is the strategy chosen to implement J1587PacketReceived event.
        //// I did not want to mimic the code in the DevicesTranscript.J1587PacketReceived 
        //// event in which there were add and remove functions exposed for J1587PacketReceived
        //// requiring clients to remember to unsubscribe (remove) the J1587PacketReceived event
        //// when we will not be broadcasting events to them anymore (important memory 
        //// management consideration - we do not automatically clear memory for delegates).
        //// 
        //// In this strategy, we just don't start reading the network until the event has a subscriber,
        //// and we don't leave the network in reading mode after the event no longer has subscribers.
        //// But since this continuous read strategy is no longer necessary, because we are storing all 
        //// J1587 packets at Level 0 as soon as the Level 1 / async reader receives them, we will 
        //// implement this paradigm at the moment, to just show it as an example of another possible
        //// event implementation.
        ////

        /// <summary>
        /// Any J1587PacketReceived PacketQueueHandler signatured delegates subscribe to this event to be notified of messages in
        /// the Network queue.
        /// </summary>
        public event J1708PacketReceived J1708PacketReceivedEvent
        {
            add
            {
                if (J1708PacketReceivedEventHolder == null)
                {
                    // This next line means that you can create an instance of J1587AsyncReader and add a J1587PacketReceived
                    // subscriber before even telling the device to read, and when the non-Event code later tells the
                    // network to read, the J1587 packets will be read continously until you remove the delegate
                    // from the Event.
                    Start();
                }
                J1708PacketReceivedEventHolder += value;
            }

            remove
            {
                J1708PacketReceivedEventHolder -= value;
                if (J1708PacketReceivedEventHolder == null)
                {
                    // We forget about any packets that were read while we were running the non-Event based Read code.
                    Stop(); // no more subscribers to read asynchronously to broadcast J1587PacketsReveived events to;
                            // cancel async reading
                }
            }
        }

        #endregion Events


        /// <summary>
        /// Joins the sections of one message in arrival order. The first section supplies the PID
        /// and total size; timestamp, echo flag and MID come from the last section. The list must
        /// hold at least one section.
        /// </summary>
        private IJ1708Packet ToPacket(List<J1708StreamPacket> multisectionPackets)
        {
            J1708Packet packet = new J1708Packet();
            J1708StreamPacket lastPacket = multisectionPackets[multisectionPackets.Count - 1];

            packet.Timestamp = lastPacket.Timestamp;
            Byte pid = multisectionPackets[0].PacketedMessagePid;
            packet.IsEcho = lastPacket.IsEcho;
            packet.MID = lastPacket.MID;
            // The size is written into the data as a single byte, so only its low 8 bits survive
            // the cast.
            UInt32 size = multisectionPackets[0].PacketedMessageSize;

            // Two bytes go before the payload: the PID, then the size. A size of 10 gives a
            // 12-byte array with the payload starting at index 2.
            packet.Data = new byte[size + 2];
            int count = 0;
            packet.Data[count++] = pid;
            packet.Data[count++] = (byte)size;
            // The sections' combined payload must not exceed the announced size, or Array.Copy
            // throws an ArgumentException.
            Array.Copy(multisectionPackets[0].PacketedData, 0, packet.Data, count, multisectionPackets[0].PacketedData.Length);
            count = count + multisectionPackets[0].PacketedData.Length;

            for (int i = 1; i < multisectionPackets.Count; i++)
            {
                Array.Copy(multisectionPackets[i].PacketedData, 0, packet.Data, count, multisectionPackets[i].PacketedData.Length);
                count = count + multisectionPackets[i].PacketedData.Length;
            }
            // Every rebuilt message is given priority 7, whatever the sections carried.
            packet.Priority = 7;

            return packet;
        }


        /// <summary>
        /// Keeps one in-progress list per MID. A message is sent to subscribers only after every
        /// section from zero up to LastSectionNumber has arrived in order.
        /// </summary>
        private void handleMultisectionMessage(J1708StreamPacket spacket)
        {
            if (!multisectionStreams.ContainsKey(spacket.MID))
            {
                multisectionStreams[spacket.MID] = new List<J1708StreamPacket>();
            }

            // A later section with no start stored for its MID cannot be placed, so it is logged
            // and dropped.
            if (spacket.SectionNumber > 0 && multisectionStreams[spacket.MID].Count == 0)
            {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "ERROR: Discarding out-of-order J1708 multisection packet: " + spacket.ToString());
                return;
            }

            // A new start always wins. Any half-built message for the same MID is thrown away.
            if (spacket.SectionNumber == 0)
            {
                multisectionStreams[spacket.MID].Clear();           // handle multiple sequential starts by just clearing out...
                multisectionStreams[spacket.MID].Add(spacket);      // and assuming the last one received is valid.
            }
            else
            {
                // A section is accepted only if its number is one more than the last stored
                // section. A gap or a repeat drops the whole partial message.
                if (multisectionStreams[spacket.MID][multisectionStreams[spacket.MID].Count - 1].SectionNumber == spacket.SectionNumber - 1)
                {
                    multisectionStreams[spacket.MID].Add(spacket);
                }
                else
                {
                    multisectionStreams[spacket.MID].Clear();       // clear the list if any of the packets arrive out of order.
                    return;
                }
            }


            // The list is cleared once the message is built, so the next section zero for this MID
            // starts fresh.
            if (spacket.SectionNumber == spacket.LastSectionNumber)
            {
                IJ1708Packet packet = ToPacket(multisectionStreams[spacket.MID]);
                multisectionStreams[spacket.MID].Clear();

                J1708PacketReceived packetReceived = J1708PacketReceivedEventHolder;
                if (packetReceived != null)
                {
                    // Subscribers are called on the reader's pool thread, with the network as the
                    // sender.
                    packetReceived(network, new J1708PacketReceivedEventArgs(packet));
                }
            }

        }



        /// <summary>
        /// This is the entry point for each thread upon starting Run.
        /// </summary>
        private void Start()
        {
            // The flag is set before the work item is queued, so the loop condition is already
            // true when threadProc starts.
            this.readerToken = new object();
            this.reading = true;
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(threadProc), this.readerToken);
        }

        private enum Pid
        {
            MultisectionMessage = 0xC0,
            Page1Extention = 0xFF
        }
        
        private enum NPrefixedPids
        {
            Min = 0xC0,
            Max = 0xFD,
        }


        /// <summary>
        /// Thread safe get/set "flag" for reading.
        /// Also serves as a key for the lock blocks.
        /// </summary>
        private bool reading
        {
            // All reads and writes go through readingLock, so a value set by Stop is seen by the
            // reader thread.
            get
            {
                bool val;
                lock (readingLock)
                {
                    val = _reading;
                }
                return val;
            }
            set
            {
                lock (readingLock)
                {
                    _reading = value;
                }
            }
        }

        /// <summary>
        /// Entry point to queue threads.
        /// </summary>
        /// <param name="stateInfo">State info.</param>
        private void threadProc(Object stateInfo)
        {
            // This loop is a bit inefficient - it will process any remaining messages in the queue until
            // the Stop() method is completely finished executing.  This could be addressed with another "lock" object.
            while (this.reading && stateInfo == this.readerToken)
            {
                try
                {
                    byte[] data;
                    // This is a blocking read. The loop checks the reading flag only after a read
                    // returns, so a Stop takes effect once the current read completes.
                    communicator.ReadMessage(clientId, out data, RP1210A.BlockingCall.Yes);
                    J1708StreamPacket spacket = new J1708StreamPacket(data, false);
                    // The raw bytes and the parsed packet are added under one lock, so index i
                    // in both lists refers to the same message. dumpPackets depends on this.
                    // They are kept only while the dump is logged.
                    if (Utils.IsDefined(LogCategory.FaultModel_NetworkCommunication_J1708_AsyncReader_PacketDump))
                    {
                        lock (originalMessage)
                        {
                            originalMessage.Add(data);
                            packets.Add(spacket);
                        }
                    }

                    // A packet that is not part of a multisection message goes straight to
                    // subscribers. Sections are first gathered by handleMultisectionMessage.
                    if (!spacket.IsMultiSectionPacket)
                    {
                        IJ1708Packet packet = new J1708Packet(spacket);

                        J1708PacketReceived packetReceived = J1708PacketReceivedEventHolder;
                        if (packetReceived != null)
                        {
                            packetReceived(network, new J1708PacketReceivedEventArgs(packet));
                        }
                    }
                    else
                    {
                        handleMultisectionMessage(spacket);
                    }
                }
                catch (RP1210A.ZeroBytesReadException ex)
                {
                    // Reading zero bytes is only logged, and the loop carries on.
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1708, ex);
                }
                catch (RP1210A.InvalidOperationException ex)
                {
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1708, ex);
                    // The check on reading means that an error raised because Stop already ran
                    // does not trigger a second Stop or an ErrorEvent.
                    if (this.reading)
                    {
                        Stop(); // Cancel.
                        // Callback to notify the upper layer that it should fire some event telling us we should try resetting.
                        // Resetting would require us to know details about the J1587 network...
                        if (ErrorEvent != null)
                        {
                            ErrorEvent(network, new System.Threading.ThreadExceptionEventArgs(ex));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.TryLog(LogCategory.FaultModel_NetworkCommunication_J1708, ex);
                    // Any other exception ends reading. ErrorEvent is then raised on the reader
                    // thread.
                    Stop(); // Cancel.
                    // Callback to notify the upper layer that it should fire some event telling us we should try resetting.
                    // Resetting would require us to know details about the J1587 network...
                    if (ErrorEvent != null)
                    {
                        ErrorEvent(network, new System.Threading.ThreadExceptionEventArgs(ex));
                    }
                }

            }
        }
        /// <summary>
        /// Stop reading.
        /// </summary>
        public void Stop()
        {
            // Only the first call after a start does the dump and clear; later calls do nothing
            // until reading starts again.
            if (this.reading)
            {
                this.reading = false;   // Stop the loop.
                // The dump runs before the lists are cleared, because it reads them.
                lock (originalMessage)
                {
                    dumpPackets();
                    packets.Clear();        // Clear list of packets
                    originalMessage.Clear();        // Clear list of packets
                }
            }
        }

        private void dumpPackets()
        {
            if (Utils.IsDefined(LogCategory.FaultModel_NetworkCommunication_J1708_AsyncReader_PacketDump))
            {
                Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "Total: {0} packets received.", packets.Count);

                for (int i = 0; i < packets.Count; i++)
                {
                    Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1708, "Packet: {0} Original bytes: {1}", packets[i], getDataString(originalMessage[i]));
                }
            }
        }

        /// <summary>
        /// Each byte becomes two hex digits and a space; for example 0x0A and 0xFF become "0A FF ".
        /// </summary>
        private string getDataString(byte[] data)
        {
            string str = "";
            foreach (byte b in data)
            {
                str = str + b.ToString("X2") + " ";
            }
            return str;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~J1708AsyncReader()
        {
            // Runs on the finalizer thread and ends the reading loop if a reader is still active.
            Stop(); // Cancel. To stop J1587 receipt of messages, clients will instead want to remove the J1587PacketReceived delegate.
        }
    }


    /// <summary>
    /// Class to store different filter masks and matches using in Net_ID_14 filtering of received J1587 packets.
    /// Despite the name, "Mask" and "Match" can be interchangeable - in that, a "Match" can be logically ANDed
    /// with a "Mask" producing a key in the map, and vice versa.
    /// </summary>
    /// <remarks>The mask is applied to the idle match, the match is applied to the busy match, and the result is 
    /// the exterior match</remarks>
    /// 
    internal class J1708Filter
    {
        /// <summary>
        /// The mapping from mask and match - stored as packets as that is what RP1210A stores it as.
        /// </summary>
        private List<Pair<IJ1708Packet, IJ1708Packet>> maskMatchPairs;

        /// <summary>
        /// Save pointer to RP1210
        /// </summary>
        private RP1210A communicator;

        /// <summary>
        /// Last client ID we created
        /// </summary>
        private uint clientId;

        /// <summary>
        /// Consumer wants to select filters with receive filter
        /// </summary>
        private bool hardwareFilterLocked;

        /// <summary>
        /// Default constructor.  Needed for InstanceFactory instantiation.
        /// </summary>
        private J1708Filter()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clientId">Seed client ID for new filter</param>
        public J1708Filter(RP1210A communicator, uint clientId)
        {
            maskMatchPairs = new List<Pair<IJ1708Packet, IJ1708Packet>>();
            this.communicator = communicator;
            this.clientId = clientId;
        }

        //
        // Public - for hardware manipulation
        //

        /// <summary>
        /// Add a match mask pair you want to accept on the network
        /// </summary>
        /// <param name="mask">bits to ignore in incoming packet</param>
        /// <param name="match">bits to check in incoming packet</param>
        /// <seealso cref="RP1210A.AddFilter"/>

        public void AddFilter(IJ1708Packet mask, IJ1708Packet match)
        {
            // A repeated pair does not reach the list or the hardware. This depends on how Pair
            // implements equality.
            lock (maskMatchPairs)
            {
                Pair<IJ1708Packet, IJ1708Packet> maskMatch = new Pair<IJ1708Packet, IJ1708Packet>(mask, match);

                // Same filter more than once?

                if (!maskMatchPairs.Contains(maskMatch))
                {
                    maskMatchPairs.Add(maskMatch);

                    // While the filter is locked, pairs are only recorded here.
                    // UnlockHardwareFilter later pushes all of them at once.
                    if (!hardwareFilterLocked)
                        addHardwareFilter(mask, match);
                }
            }
        }

        /// <summary>
        /// Add match to network without bookkeeping so that we can delay the refilter until external API determines otherwise
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="match"></param>
        internal void addHardwareFilter(IJ1708Packet mask, IJ1708Packet match)
        {
            // Only a mask whose MID is 0xFF becomes a hardware MID match. Any other mask is kept
            // in the list but does not reach the adapter.
            if (mask.MID == Byte.MaxValue)
                communicator.AddMatchFilter(clientId, match.MID);
        }

        /// <summary>
        /// Clears the RP1210A filter and replaces with local filter
        /// </summary>
        /// <param name="allPass">True to include PassAll filter, false for DiscardAll</param>
        internal void reloadHardwareFilter(bool allPass)
        {
            // The adapter's filters are cleared before the list is applied again, so pairs that
            // were removed do not stay active.
            if (allPass)
                communicator.ClearFilters(clientId, RP1210A.ClearFilter.AcceptAll);
            else
                communicator.ClearFilters(clientId, RP1210A.ClearFilter.DiscardAll);

            lock (maskMatchPairs)
            {
                foreach (Pair<IJ1708Packet, IJ1708Packet> maskMatch in maskMatchPairs)
                {
                    addHardwareFilter(maskMatch.First, maskMatch.Second);

                }
            }
        }

        /// <summary>
        /// Refilters based on current filter table
        /// </summary>
        internal void reloadHardwareFilter()
        {
            // Passing true keeps AcceptAll as the starting state before the stored pairs are added
            // back.
            reloadHardwareFilter(true);     // Use name instead to make invocation readable
        }

        /// <summary>
        /// Remove this match mask pair 
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="match"></param>
        /// <returns>true of mask/matchPair is removed, false otherwise</returns>
        public bool RemoveFilter(IJ1708Packet mask, IJ1708Packet match)
        {
            bool success;

            lock (maskMatchPairs)
            {
                success = maskMatchPairs.Remove(new Pair<IJ1708Packet, IJ1708Packet>(mask, match));
            }

            // The reload also runs when nothing was removed.
            if (!hardwareFilterLocked)
                reloadHardwareFilter();

            return success;
        }

        /// <summary>
        /// Get all masks and matches as an array of packet data. Used for 
        /// IDEVICEGETNETWORKRXFILTERS=44
        /// </summary>
        /// <param name="masks">Output mask array</param>
        /// <param name="matches">Output match array</param>
        /// <seealso cref="RP1210A.GetFilters"/>
        public void GetFilters(out IJ1708Packet[] mask, out IJ1708Packet[] match)
        {
            int i = 0;
            lock (maskMatchPairs)
            {
                // The arrays are sized under the lock, so they match the pairs copied below.
                mask = new IJ1708Packet[this.maskMatchPairs.Count];
                match = new IJ1708Packet[this.maskMatchPairs.Count];

                foreach (Pair<IJ1708Packet, IJ1708Packet> maskMatch in this.maskMatchPairs)
                {
                    mask[i] = maskMatch.First;
                    match[i] = maskMatch.Second;
                    i++;
                }
            }
        }

        /// <summary>
        /// Remove all filters on network so all packets destined for this clientID will pass through to release queue
        /// </summary>
        /// <seealso cref="RP1210A.ClearFilters"/>
        public void ClearFilters()
        {
            lock (maskMatchPairs)
            {
                maskMatchPairs.Clear();
            }

            if (!hardwareFilterLocked)
                reloadHardwareFilter();
        }

        /// <summary>
        /// Test whether the mask packet already exists. This should stop IDEVICEADDRXFILTERNET=41 from being
        /// called with the same arguments back to back
        /// </summary>
        /// <param name="mask"></param>
        /// <param name="filter"></param>
        /// <returns>true if the mask already exists in maskMatchPairs, false if it is unique</returns>
        public bool FilterExists(IJ1708Packet mask, IJ1708Packet match)
        {
            Pair<IJ1708Packet, IJ1708Packet> maskMatch = new Pair<IJ1708Packet, IJ1708Packet>(mask, match);

            // Pair class implements Equals for us.
            lock (maskMatchPairs)
            {
                return this.maskMatchPairs.Contains(maskMatch);
            }
        }

        /// <summary>
        /// Check packet against all current filters
        /// </summary>
        /// <param name="packet"></param>
        /// <returns>true if the packet passes at least one mask/match otherwise false</returns>
        public bool TestPacket(IJ1708Packet packet)
        {
            // The test uses only the MID fields. A packet passes when, under the mask's bits, its
            // MID equals the match MID. For example, mask 0xFF and match 0x80 pass only MID 0x80.
            lock (maskMatchPairs)
            {
                // Empty mask/match "passes", but never receive anything if there are no
                // filters, but occupy the single receive slot. I am guessing the caller
                // means, explicitly to pass messages like this or throw them out if they
                // pass another filter.

                if (this.maskMatchPairs.Count == 0)
                    return true;

                // Any packet passes and mask/matches are ORed together

                foreach (Pair<IJ1708Packet, IJ1708Packet> maskMatch in this.maskMatchPairs)
                {
                    if((maskMatch.First.MID & maskMatch.Second.MID) == (maskMatch.First.MID & packet.MID))
                        return true;
                }
            }

            return false;

        }

        /// <summary>
        /// Set flag to ignore client filter selection calls with J1587 PG
        /// </summary>
        public void LockHardwareFilter()
        {
            // Later Add, Remove and Clear calls change only the list until the filter is unlocked.
            hardwareFilterLocked = true;
        }

        /// <summary>
        /// Set flag to honor client filter selection
        /// </summary>
        public void UnlockHardwareFilter()
        {
            hardwareFilterLocked = false;
            // Unlocking sends the whole current list to the adapter, including changes made while
            // locked.
            reloadHardwareFilter();
        }

        /// <summary>
        /// Seed for this chunk of filters if network driver requires duplicate client filter tables
        /// </summary>
        public uint ClientID
        {
            // The new ID is used only by later hardware calls. Filters already set on the old ID
            // are not moved over.
            set { clientId = value; }
        }

        /// <summary>
        /// The RP1210A instance of the network's current connection
        /// </summary>
        public RP1210A Communicator
        {
            set { communicator = value; }
        }
    }
}
