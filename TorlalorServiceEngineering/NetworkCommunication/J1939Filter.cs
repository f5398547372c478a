/*
 * Keeps a software list of J1939 mask/match filter pairs for one RP1210A client and mirrors them
 * onto the adapter as match filters. Adding a pair sends one hardware filter. Removing or clearing
 * resets the adapter to accept-all and re-sends every remaining pair, rather than removing a
 * single hardware filter. TestPacket applies the full bit masks in software, so it can reject
 * packets the coarser hardware filter let through. All list access locks on the list itself.
 */
using System;
using System.Collections.Generic;

namespace Torlalor.ServiceEngineering.NetworkCommunication {
    internal class J1939Filter  {
        private List<Pair<IJ1939Packet,IJ1939Packet>> maskMatchPairs;
        private RP1210A communicator;
        private uint clientId;
        /// <summary>
        /// While true, adding, removing and clearing change only the list, and the adapter keeps
        /// its old filters until UnlockHardwareFilter reloads them.
        /// </summary>
        private bool hardwareFilterLocked ;

        private J1939Filter(){}

        public J1939Filter(RP1210A communicator, uint clientId) {
            maskMatchPairs = new List<Pair<IJ1939Packet, IJ1939Packet>>();
            this.communicator = communicator;
            this.clientId = clientId;
        }

        /* if you're confused, take a few minutes to read through the RP1210C specification */
        public void AddFilter(IJ1939Packet mask, IJ1939Packet match) {
            Pair<IJ1939Packet,IJ1939Packet> pair = new Pair<IJ1939Packet,IJ1939Packet>(mask,match) ;

            lock(maskMatchPairs) {
                // A pair already in the list is neither stored again nor sent to the adapter
                // again.
                if(!maskMatchPairs.Contains(pair)) {
                    maskMatchPairs.Add(pair);

                    if(!hardwareFilterLocked) {
                       addHardwareFilter(mask, match);
                    }
                }
            }
        }

        internal void addHardwareFilter(IJ1939Packet mask, IJ1939Packet match) {
            RP1210A.J1939FilterParam param = new RP1210A.J1939FilterParam();

            // The adapter filters a field only when its mask has every bit of that field set: 8
            // bits for each address, 24 for the PGN and 3 for priority. A partial mask such as PGN
            // 0xFF00 leaves that field unfiltered in hardware, and only TestPacket checks it.
            // Broadcast is never sent to the adapter.
            if((mask.SourceAddress & 0xff) == 0xff) {
                param.FilterFlag |= RP1210A.J1939FilterParam.Filter.SourceAddress ;
                param.SourceAddress = match.SourceAddress ;
            }
            if((mask.DestinationAddress & 0xff) == 0xff) {
                param.FilterFlag |= RP1210A.J1939FilterParam.Filter.DestinationAddress ;
                param.DestinationAddress = match.DestinationAddress ;
            }
            if((mask.Pgn & 0xffffff) == 0xffffff) {
                param.FilterFlag |= RP1210A.J1939FilterParam.Filter.Pgn ;
                param.Pgn = match.Pgn ;
            }
            if((mask.Priority & 0x7) == 0x7) {
                param.FilterFlag |= RP1210A.J1939FilterParam.Filter.Priority ;
                param.Priority = match.Priority ;
            }

            communicator.AddMatchFilter(clientId, param) ;
        }

        /// <summary>
        /// allPass sets the adapter's base state to accept-all or discard-all before every stored
        /// pair is sent again.
        /// </summary>
        internal void reloadHardwareFilter(bool allPass) {
            if(allPass) {
                communicator.ClearFilters(clientId, RP1210A.ClearFilter.AcceptAll) ;
            } else {
                communicator.ClearFilters(clientId, RP1210A.ClearFilter.DiscardAll) ;
            }
            lock(maskMatchPairs) {
                foreach(Pair<IJ1939Packet,IJ1939Packet> pair in maskMatchPairs) {
                    addHardwareFilter(pair.First, pair.Second) ;
                }
            }
        }

        internal void reloadHardwareFilter() {
            // This overload always starts from accept-all, which matches TestPacket passing every
            // packet when the list is empty.
            reloadHardwareFilter(true) ;
        }

        public bool RemoveFilter(IJ1939Packet mask, IJ1939Packet match) {
            Boolean retval;
            lock(maskMatchPairs) {
                retval = maskMatchPairs.Remove(new Pair<IJ1939Packet,IJ1939Packet>(mask, match));
            }
            // The reload runs even when Remove found nothing, and it resends every remaining pair.
            if(!hardwareFilterLocked) {
                reloadHardwareFilter();
            }
            return retval ;
        }

        public void GetFilters(out IJ1939Packet[] mask, out IJ1939Packet[] match) {
            int count = 0 ;

            lock(maskMatchPairs) {
                // The array sizes are read under the lock, so they match the pairs copied below.
                mask = new IJ1939Packet[maskMatchPairs.Count] ;
                match = new IJ1939Packet[maskMatchPairs.Count] ;
                foreach(Pair<IJ1939Packet,IJ1939Packet> pair in maskMatchPairs) {
                    mask[count] = pair.First ;
                    match[count] = pair.Second ;
                    count++ ;
                }
            }
        }

        public void ClearFilters() {
            lock(maskMatchPairs) {
                maskMatchPairs.Clear();
            }
            if(!hardwareFilterLocked) {
                reloadHardwareFilter();
            }
        }

        public bool FilterExists(IJ1939Packet mask, IJ1939Packet match) {
            Pair<IJ1939Packet,IJ1939Packet> pair = new Pair<IJ1939Packet,IJ1939Packet>(mask, match);

            lock(maskMatchPairs) {
                return maskMatchPairs.Contains(pair);
            }
        }

        public bool TestPacket(IJ1939Packet packet) {
            lock(maskMatchPairs) {
                // With no filters, every packet passes.
                if(maskMatchPairs.Count == 0) {
                    return true;
                }
                foreach(Pair<IJ1939Packet,IJ1939Packet> pair in maskMatchPairs) {
                    // A field matches when the packet and the match value agree on the mask bits.
                    // For example, with mask Pgn 0xFF00, match Pgn 0xFE00 and packet Pgn 0xFE12,
                    // both sides give 0xFE00. All five fields must match, and the first pair that
                    // matches accepts the packet.
                    if( (pair.First.Broadcast & pair.Second.Broadcast) == (pair.First.Broadcast & packet.Broadcast) &&
                        (pair.First.DestinationAddress & pair.Second.DestinationAddress) == (pair.First.DestinationAddress & packet.DestinationAddress) &&
                        (pair.First.Pgn & pair.Second.Pgn) == (pair.First.Pgn & packet.Pgn) &&
                        (pair.First.Priority & pair.Second.Priority) == (pair.First.Priority & packet.Priority) &&
                        (pair.First.SourceAddress & pair.Second.SourceAddress) == (pair.First.SourceAddress & packet.SourceAddress)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /* the locked/unlocked methods are for "bulk" deletion/addition of filters */
        public void LockHardwareFilter() {
            // Locking triggers no reload, so the adapter keeps its current filters during bulk
            // changes.
            hardwareFilterLocked = true ;
        }

        public void UnlockHardwareFilter() {
            hardwareFilterLocked = false ;
            // Unlocking always reloads from accept-all, even if no filters changed while locked.
            reloadHardwareFilter();
        }

        public uint ClientID {
            // Changing the client ID or communicator sends nothing to the adapter; the new values
            // are first used at the next hardware update.
            set { clientId = value; }
        }

        public RP1210A Communicator {
            set { communicator = value; }
        }
    }
}
