namespace Torlalor.ServiceEngineering.NetworkCommunication
{
   using System;
   using System.Collections.Generic;
   using System.Threading;

   /// <summary>
   /// This class defines the representation of the J1939 protocol network.
   /// </summary>
   public class J1939Network : IJ1939Network
   {
      #region Private variables
      // User should not open two connections from same network. Hence holding this list.
      private static List<uint> sourceAddressesInUse = new List<uint>();

      // Timeouts in milli-seconds.
      private const uint detectionTimeout = 5000;

      // PGNs of commonly used J1939 protocol messages.
      public const uint PgnTransportData             = 0x0EB00;
      public const uint PgnConnectionManagement      = 0x0EC00;
      public const uint PgnRequest                   = 0x0EA00;
      public const uint PgnAddressClaim              = 0x0EE00;
      public const uint PgnComponentIdentification   = 0x0FEEB;

      // J1939 address constants.
      public const uint GlobalDestinationAddress  = 0xFF;
      public const uint GlobalSourceAddress       = 0xFE;

      // J1939 priority constants.
      public const uint DefaultPriority = 0x6;

      // RP1210A helper variables.
      private RP1210A _communicator;
      private J1939DeviceDetection _detector;
      private J1939AsyncReader _reader;
      private J1939Filter _filter;
      private string dllName;
      private uint clientId;
      private IVendorDevice vendorDevice;
      private uint txBufferSize;
      private uint rxBufferSize;
      private State state;
      private bool detectionInProgress;
      private uint sourceAddress;
      private byte[] j1939Name;

      // Events
      private event J1939PacketReceived PacketReceivedEventHolder;
      private event EventHandler detectionStartEvent;
      private event DeviceDetected deviceDetectedEvent;
      private event EventHandler detectionEndEvent;
      private event ThreadExceptionEventHandler errorEvent;

      // To hold the hardware status
      private RP1210A.HardwareStatus hardwareStatus = new RP1210A.HardwareStatus();

      // Max client ID reported by adapter
      private const uint maxClientID = 127;

      // list of addresses that may be tried in AddressClaim process
      private uint[] useableSourceAddress = { 0xF9, 0xFA, 0xFB, 0xFC, 0xFD, 0x2B };
      #endregion

      #region Offset in J1939 header segment
      // In RP1210A device module, a transmitted data stream has the following format.
      //    PGN (3 bytes), Priority/Broadcast (1 byte), Source Address (1 byte), Destination Address (1 Byte), Data (upto 1785 bytes)
      private enum Offset
      {
         Pgn                  = 0,
         Priority             = 3,
         SourceAddress        = 4,
         DestinationAddress   = 5,
         Data                 = 6,
      }
      #endregion

      #region Local Constants
      private enum Size : uint
      {
         Pgn                  = 3,
         Priority             = 1,
         SourceAddress        = 1,
         DestinationAddress   = 1,
      }

      private enum State
      {
         Uninitialized        = 0,
         Opened               = 1,
         Closed               = 2,
         Bad                  = 3,
      }
      #endregion

      #region Member variable Initialization in constructor
      /// <summary>
      /// Constructor.
      /// </summary>
      public J1939Network()
      {
         this._communicator = null;
         this._detector     = null;
         this._reader       = null;
         this._filter       = null;
         this.clientId      = uint.MaxValue;
         this.state         = State.Uninitialized;
         this.detectionInProgress = false;
         this.dllName = null;
         // Setting the property rather than the field also builds J1939Name, which acquireAddress
         // sends when it claims the first address.
         this.SourceAddress = useableSourceAddress[0];
      }
      #endregion

      /// <summary>
      /// This function builds the J1939 name of the interface
      /// for the given source address.
      /// </summary>
      /// <param name="address">source address of the tool</param>
      /// <returns></returns>
      protected virtual byte[] getJ1939Name(uint address)
      {
         // A new Random is seeded from the clock, so two names built in quick succession can
         // receive the same random bytes.
         Random random = new Random();

         // get two bytes randomly
         Byte[] rand = new Byte[2];
         random.NextBytes(rand);

         // The eight bytes hold the fixed fields of the tool's 64-bit J1939 name; only bytes 5 to
         // 7 are changed below.
         byte[] retVal = { 0xC9, 0x18, 0x41, 0x01, 0x01, 0x00, 0x00, 0x00 };

         // Set byte 6 and 7 using last 11 bits of B6B7
         retVal[5] = (byte)(32 | ((rand[1] & 31)));
         retVal[6] = rand[0];

         // set the byte8 to the source address
         retVal[7] = (byte)address;
         return retVal;
      }

      /// <summary>
      /// Opens a J1939 network on the specified device using the specified protocol
      /// with the specified buffer sizes.
      /// </summary>
      /// <param name="device">The vendor device to use for the network.</param>
      /// <param name="txBufferSize">The size (in bytes) of the transmit buffer.</param>
      /// <param name="rxBufferSize">The size (in bytes) of the receive buffer.</param>
      public void Open(IVendorDevice device, uint txBufferSize, uint rxBufferSize)
      {
         if ((this.state != State.Uninitialized) && (this.state != State.Closed))
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }
         if (device == null)
         {
            throw new ArgumentNullException("Argument null (device).");
         }

         // The static list is shared across every instance in the process, but the address tested
         // here is the one before the claim, which may change in acquireAddress.
         if (sourceAddressesInUse.Contains(this.sourceAddress))
         {
            throw new SourceAddressInUseException("Source address:" + this.sourceAddress + " is already in use.");
         }

         this.vendorDevice = device;
         this.txBufferSize = txBufferSize;
         this.rxBufferSize = rxBufferSize;
         this.dllName      = device.Vendor.DLLFileName;

         try
         {
            // The client id stays uint.MaxValue until this succeeds, so cleanUpOpenCall can tell
            // whether a disconnect is needed.
            uint id = this.communicator.ClientConnect(this.vendorDevice.DeviceID, RP1210A.Protocol.J1939, txBufferSize, rxBufferSize, false);
            this.clientId = id;

            // The address must be claimed before the filter takes the client id and before the
            // state becomes Opened, because setFilter only acts in the Opened state.
            acquireAddress();
            // The filter may already exist with the old client id and communicator if a subscriber
            // was added before Open, so both are refreshed here.
            this.filter.ClientID = this.clientId;
            this.filter.Communicator = this.communicator;
            this.state = State.Opened;

            // It is not required to open the filters. 
            // However, this will allow catching the acm sent by other 
            // tools at the subsequent AddressClaim attempt.
            this.setFilter();

            // Events are wired only after a successful claim; Close unwires them, so Open and
            // Close must stay paired or handlers are added twice.
            registerEvents();

            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "Open, Client ID = {0}", this.clientId);
         }
         catch(RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);
            // Any failure after ClientConnect disconnects the client so a later Open can start
            // again from the Closed or Uninitialized state; an Opened state becomes Closed.
            cleanUpOpenCall();

            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.Open().", nex);
         }
         catch (Exception oex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, oex);
            cleanUpOpenCall();

            throw;
         }
      }

      /// <summary>
      /// set the hardware filter according 
      /// to the state of J1939Network object.
      /// </summary>
      private void setFilter()
      {
         // 1) opening connection
         if (this.state == State.Opened)
         {
            // user event has been subscribed
            if(PacketReceivedEventHolder != null)
            {
               // filter packet according to what user is interested
               this.filter.reloadHardwareFilter(true);
            }            
         }

         // 2) closing connection
         if ((this.state == State.Closed) || ((this.state == State.Opened) && (PacketReceivedEventHolder == null)))
         {
            // filter out all packet
            this.filter.reloadHardwareFilter(false);
         }
      }

      /// <summary>
      /// Attempt to protect address
      /// </summary>
      private void acquireAddress()
      {
         bool success = false;
         AddressClaimException ex = null;

         // Addresses are tried in list order and the first one that is claimed wins; each failed
         // address is recorded in the exception's Data.
         for(int i=0; !success && i < this.useableSourceAddress.Length; i++)
         {
            try
            {
               // A blocking call, so Open waits for each claim attempt to finish before trying the
               // next address.
               // The name that is claimed carries the address tried, and is kept once claimed.
               this.SourceAddress = useableSourceAddress[i];
               this.communicator.ProtectJ1939Address(this.clientId, useableSourceAddress[i], this.J1939Name, RP1210A.BlockingCall.Yes);
               success = true;
            }
            catch (RP1210A.AddressClaimException acex)
            {
               Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, acex);

               if (ex == null)
               {
                  ex = new AddressClaimException("None of the addresses in the useable addresses list could be claimed.");
               }

               // Data.Add throws on a duplicate key, so the address list must hold each address
               // only once.
               ex.Data.Add(useableSourceAddress[i], useableSourceAddress[i]);
            }
         }

         if(!success)
         {
            // Reached only when every address failed, so ex is never null here as long as the list
            // is not empty.
            throw ex;
         }
      }

      /// <summary>
      /// Clean up member data in case if Open exit prior
      /// </summary>
      private void cleanUpOpenCall()
      {
         // The valid client id is (0,127); if a client is connected, disconnect it.
         if(clientId <= maxClientID)
         {
            communicator.ClientDisconnect(this.clientId);
            this.clientId = uint.MaxValue;
         }
         if (this.state == State.Opened)
         {
            this.state = State.Closed;
         }
      }

      /// <summary>
      /// Close an open connection.
      /// </summary>
      public void Close()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         try
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "Close, Client ID = {0}", this.clientId);

            // Close the reader first, it does it's own things with the device.  RP1210A async callbacks seem to
            // do this.  That means that for some time after RP1210ClientDisconnect is called the callback could still
            // occur.  If the callback is after we set the reader to null (maybe prior to this) then the manufacturer dlls
            // can sometimes crash.  Go with less problems.
            this.reader.Stop();
            // The state must become Closed before setFilter so it blocks all packets instead of
            // reloading the user's filters.
            this.state = State.Closed;

            // It is not required to clear the filters. However, 
            // this will not allow the data to be 
            // logged inside the device-buffer upon opening the 
            // connection again.
            this.setFilter();

            // Disconnect comes after stopping the reader and blocking filters, since the reader
            // uses the same client id.
            this.communicator.ClientDisconnect(this.clientId);

            unregisterEvents();
            this.clientId      = uint.MaxValue;
            // Clearing the lazy members makes the next Open create a new communicator, reader and
            // detector bound to the new client id; the filter is kept and rebound in Open.
            this._reader       = null;
            this._communicator = null;
            this._detector     = null;
         }
         catch(RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            // Any driver failure leaves the network in Bad, from which Open, Close and every other
            // state-checked call refuse to run.
            this.state = State.Bad;

            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.Open().", nex);
         }
      }

      /// <summary>
      /// Detects the devices on the network.
      /// Call GetVendorDevice() for connected device information
      /// </summary>
      public void DetectDevices()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         // Register events and start find devices
         try
         {
            // Filters are opened to accept all traffic before detection starts, and
            // detectionInProgress blocks filter edits until detection ends.
            this.setDeviceDetectionFilters();
            // The detector waits up to 5000 ms for replies; results arrive through the detection
            // events.
            this.detector.DetectDevices(detectionTimeout);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;

            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.DetectDevices().", nex);
         }
      }

      /// <summary>
      /// Cancels a device detection operation that is in progress
      /// and resets the device detection filters.
      /// </summary>
      public void CancelDetect()
      {
         if (this._detector != null)
         {
            this.detector.CancelDetect();
         }
         // This restores the user's hardware filters only if detection had set them open;
         // otherwise it does nothing.
         resetDeviceDetectionFilters();
      }

      /// <summary>
      /// Gets the hardware status of the device on the network.
      /// </summary>
      public IHardwareStatus GetHardwareStatus()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         try
         {
            return internalGetHardwareStatus();
         }
         catch (RP1210A.NetworkException nex)
         {
            throw ExceptionConverter.ToNetworkException("Exceptpion caught while querying adapter version.", nex);
         }
      }

      /// <summary>
      /// Queries the hardware status from the adapter.
      /// </summary>
      private IHardwareStatus internalGetHardwareStatus()
      {
         RP1210A.HardwareStatus rp1210ahardwareStatus = new RP1210A.HardwareStatus();
         // A non-blocking query, so the result is what the adapter reports at the moment of the
         // call.
         this.communicator.GetHardwareStatus(this.clientId, ref rp1210ahardwareStatus, RP1210A.BlockingCall.No);

         return new HardwareStatus(
            rp1210ahardwareStatus.DeviceLocated,
            (DeviceLocationEnum)rp1210ahardwareStatus.DeviceLocation,
            rp1210ahardwareStatus.J1939.NumClients,
            rp1210ahardwareStatus.J1939.LinkActive,
            rp1210ahardwareStatus.J1939.TrafficDetected,
            rp1210ahardwareStatus.J1939.BusOff);
      }

      /// <summary>
      /// Gets the vendor device on which this network was configured.
      /// </summary>
      public IVendorDevice VendorDevice
      {
         get
         {
            return this.vendorDevice;
         }
      }

      /// <summary>
      /// This is a read-only property.
      /// </summary>
      public uint TxBufferSize
      {
         get
         {
            return this.txBufferSize;
         }
      }

      /// <summary>
      /// This is a read-only property.
      /// </summary>
      public uint RxBufferSize
      {
         get
         {
            return this.rxBufferSize;
         }
      }

      /// <summary>
      /// Gets the source address.
      /// </summary>
      public uint SourceAddress
      {
         get
         {
            return this.sourceAddress;
         }

         protected set
         {
            this.sourceAddress = value;
            // set the correct J1939Name. The source address is placed in the last
            // byte of the J1939 name.
            this.J1939Name = this.getJ1939Name(SourceAddress);
         }
      }

      /// <summary>
      /// Gets the type of network.
      /// </summary>
      public NetworkProtocol Network
      {
         get
         {
            return NetworkProtocol.J1939;
         }
      }

      /// <summary>
      /// Device detection start event.
      /// </summary>
      public event EventHandler DetectionStartEvent
      {
         // Synchronized locks on the instance, so add and remove of these handlers are serialized
         // against each other.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            this.detectionStartEvent += value;
         }

         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            this.detectionStartEvent -= value;
         }
      }

      /// <summary>
      /// Device detected event.
      /// </summary>
      public event DeviceDetected DeviceDetectedEvent
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            this.deviceDetectedEvent += value;
         }

         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            this.deviceDetectedEvent -= value;
         }
      }

      /// <summary>
      /// Device detection end event.
      /// </summary>
      public event EventHandler DetectionEndEvent
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            this.detectionEndEvent += value;
         }

         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            this.detectionEndEvent -= value;
         }
      }

      /// <summary>
      /// Error event. Thread Safe.
      /// </summary>
      public event ThreadExceptionEventHandler ErrorEvent
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            this.errorEvent += value;
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            this.errorEvent -= value;
         }
      }

      /// <summary>
      /// Sends a J1939 packet.
      /// </summary>
      /// <param name="packet"></param>
      public void Write(IJ1939Packet packet)
      {
         if (packet == null)
         {
            throw new ArgumentNullException("Argument null (packet).");
         }

         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         // The stream is built before the try, so a null Data in the packet throws directly
         // instead of setting the Bad state.
         byte[] listOfWriteBytes = ToTxStream(packet);

         try
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "Sending request: " + packet.ToString());
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "Write, Client ID = {0}", this.clientId);

            // Block the thread until data is successfully sent (SendMessage doesn't return until the adapter has claimed
            // it has sent the message, not after it has been acknowledged by the other party).
            this.communicator.SendMessage(this.clientId, listOfWriteBytes, RP1210A.BlockingCall.Yes);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;

            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J11939Network.Write().", nex);
         }
      }

      /// <summary>
      /// Adds a filter for J1939 packets to the active network.
      /// Command will block until filter updated or not updated
      /// Command will accept TX and non-TX
      /// </summary>
      /// <param name="mask">A 29-bit mask for filtering J1939 packets. Packets for which "(packet & mask) == match" will pass the
      /// filter, others will be blocked.</param>
      /// <param name="match">A 29-bit match for filtering J1939 packets. Packets for which "(packet & mask) == match" will pass the
      /// filter, others will be blocked.</param>
      public void AddFilter(IJ1939Packet mask, IJ1939Packet match)
      {
         if (mask == null)
         {
            throw new ArgumentNullException("Argument null (mask).");
         }

         if (match == null)
         {
            throw new ArgumentNullException("Argument null (match).");
         }

         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         // The filter can be added only if detection is not in progress.
         if (this.detectionInProgress == true)
         {
            throw new InvalidOperationException("Device detection is in progress on the J1939 Network. Filters cannot be changed.");
         }

         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "J1939Network: Adding filter: mask:{0} match:{1}",
                      mask, match);

         try
         {
            this.filter.AddFilter(mask, match);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;
            // Convert to public api exception

            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.AddFilter().", nex);
         }
      }

      /// <summary>
      /// Blocks the thread while the filter has not been updated, or has been updated properly.
      /// </summary>
      public bool RemoveFilter(IJ1939Packet mask, IJ1939Packet match)
      {
         if (mask == null)
         {
            throw new ArgumentNullException("Argument null (mask).");
         }

         if (match == null)
         {
            throw new ArgumentNullException("Argument null (match).");
         }

         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         // The filter accessor creates the filter on demand, so this check never fires.
         if (this.filter == null)
         {
            throw new InvalidOperationException("AddFilter() not called");
         }

         // The filter can be removed only if detection is not in progress.
         if (this.detectionInProgress == true)
         {
            throw new InvalidOperationException("Device detection is in progress on the J1939 Network. Filters cannot be changed.");
         }

         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "Removing filter: mask:{0} match:{1}",
                   mask, match);

         bool successfullyRemoved;
         try
         {
            successfullyRemoved = this.filter.RemoveFilter(mask, match);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;
            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.RemoveFilter().", nex);
         }

         return successfullyRemoved;
      }

      /// <summary>
      /// Get the active masks and matches for all of the active filters.
      /// </summary>
      /// <returns>out - active masks and matches</returns>
      public void GetFilters(out IJ1939Packet[] mask, out IJ1939Packet[] match)
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         if (this.filter == null)
         {
            throw new InvalidOperationException("AddFilter() not called.");
         }

         try
         {
            this.filter.GetFilters(out mask, out match);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;
            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.GetFilters().", nex);
         }
      }

      /// <summary>
      /// Checks if a filter exists.
      /// </summary>
      /// <param name="mask">A 29-bit mask for filtering J1939 packets. Packets for which "(packet & mask) == match" will pass the
      /// filter, others will be blocked.</param>
      /// <param name="match">A 29-bit match for filtering J1939 packets. Packets for which "(packet & mask) == match" will pass the
      /// filter, others will be blocked.</param>
      /// <returns>Filter present or not.</returns>
      public bool FilterExists(IJ1939Packet mask, IJ1939Packet match)
      {
         if (mask == null)
         {
            throw new ArgumentNullException("Argument null (mask).");
         }

         if (match == null)
         {
            throw new ArgumentNullException("Argument null (match).");
         }

         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         try
         {
            return this.filter.FilterExists(mask, match);
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;
            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.FilterExists().", nex);
         }
      }

      /// <summary>
      /// This call removes all the filters from the network connection.
      /// </summary>
      public void ClearFilters()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         // ClearFilters method can not be called when detection is in progress.
         if (this.detectionInProgress)
         {
            throw new InvalidOperationException("Device detection is in progress on the J1939 Network. Filters cannot be changed.");
         }

         if (this.filter != null)
         {
            try
            {
               this.filter.ClearFilters();
            }
            catch (RP1210A.NetworkException nex)
            {
               Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

               this.state = State.Bad;
               // Convert to public api exception

               throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.ClearFilters().", nex);
            }
         }
      }

      /// <summary>
      /// This method locks down the hardware filters
      /// </summary>
      public void LockHardwareFilter()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         try
         {
            this.filter.LockHardwareFilter();
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;
            // Convert to public api exception

            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.LockHardwareFilter().", nex);
         }

      }

      /// <summary>
      /// This method unlocks the hardware filters
      /// </summary>
      public void UnlockHardwareFilter()
      {
         if (this.state != State.Opened)
         {
            throw new InvalidOperationException("J1939 Network is in the \"" + this.state + "\" state.");
         }

         try
         {
            this.filter.UnlockHardwareFilter();
         }
         catch (RP1210A.NetworkException nex)
         {
            Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, nex);

            this.state = State.Bad;

            // Convert to public api exception
            throw ExceptionConverter.ToNetworkException("Exception caught in J1939Network.UnlockHardwareFilter().", nex);
         }

      }

      /// <summary>
      /// This method sends the ACM
      /// </summary>
      public void SendAcm()
      {
         J1939Packet packet = new J1939Packet(
             0x0,   // Timestamp
             false, // TxOrRx - set to 'false' so that the ACM is sent on the network
             J1939Network.PgnAddressClaim, // PGN
             true,  // ExtendedPDU
             DefaultPriority,
             SourceAddress,
             J1939Network.GlobalDestinationAddress,
             J1939Name);

         Write(packet);
      }

      /// <summary>
      /// J1939 Packet received event.
      /// </summary>
      public event J1939PacketReceived PacketReceivedEvent
      {
         add
         {
            this.PacketReceivedEventHolder += value;
            // Each subscribe or unsubscribe reloads the hardware filter, so losing the last
            // subscriber blocks all traffic.
            this.setFilter();
         }

         remove
         {
            this.PacketReceivedEventHolder -= value;
            this.setFilter();
         }
      }

      /// <summary>
      /// J1939Name property accessor
      /// </summary>
      private byte[] J1939Name 
      { 
         get
         {
            return j1939Name;
         }
         set
         {
            j1939Name = value;
         }                              
      }

      /// <summary>
      /// Sends global PGN request over J1939 protocol using the
      /// source address of this network.
      /// </summary>
      /// <param name="destinationAddress">GLOBAL destination address.</param>
      /// <param name="pgn">PGN to request.</param>
      internal void sendPgnRequest(uint destinationAddress, uint pgn)
      {
         this.sendPgnRequest(destinationAddress, pgn, this.sourceAddress);
      }

      /// <summary>
      /// Sends global PGN request over J1939 protocol.
      /// </summary>
      /// <param name="destinationAddress">GLOBAL destination address.</param>
      /// <param name="pgn">PGN to request.</param>
      /// <param name="globalSourceAddress">
      /// Source address which will be used to send the request.
      /// </param>
      internal void sendPgnRequest(uint destinationAddress, uint pgn, uint globalSourceAddress)
      {
         // Format PGN request according to J1939 specification.
         J1939Packet packet = new J1939Packet();
         packet.Priority = DefaultPriority;

         packet.Pgn = PgnRequest;

         packet.DestinationAddress = destinationAddress;
         packet.SourceAddress = globalSourceAddress;

         // Set data to PGN.
         byte[] data = new byte[] { 0x0, 0x0, 0x0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
         // GlobalDestinationAddress is 0xFF, used here only as a low-byte mask.
         data[0] = (byte)((pgn & GlobalDestinationAddress));
         data[1] = (byte)((pgn & 0xFF00) >> 8);
         data[2] = (byte)((pgn & 0xFF0000) >> 16);
         packet.Data = data;

         // Put packet on the wire.
         this.Write(packet);
      }


      /// <summary>
      /// This function registers events on device detector and network reader.
      /// </summary>
      private void registerEvents()
      {
         this.detector.DetectionStartEvent += new EventHandler(this.detector_DetectionStartEvent);
         this.detector.DeviceDetectedEvent += new DeviceDetected(this.detector_DeviceDetectedEvent);
         this.detector.DetectionEndEvent += new EventHandler(this.detector_DetectionEndEvent);
         this.detector.ErrorEvent += new ThreadExceptionEventHandler(this.detector_ErrorEvent);

         this.reader.J1939PacketReceivedEvent += new J1939PacketReceived(this.reader_J1939PacketReceivedEvent);
         this.reader.ErrorEvent += new ThreadExceptionEventHandler(this.reader_ErrorEvent);
      }

      /// <summary>
      /// This function unregisters events on device detector and network reader.
      /// </summary>
      private void unregisterEvents()
      {
         // Each new delegate compares equal to the one added, so unsubscribing works even though a
         // new instance is created.
         this.detector.DetectionStartEvent -= new EventHandler(this.detector_DetectionStartEvent);
         this.detector.DeviceDetectedEvent -= new DeviceDetected(this.detector_DeviceDetectedEvent);
         this.detector.DetectionEndEvent -= new EventHandler(this.detector_DetectionEndEvent);
         this.detector.ErrorEvent -= new ThreadExceptionEventHandler(this.detector_ErrorEvent);

         this.reader.J1939PacketReceivedEvent -= new J1939PacketReceived(this.reader_J1939PacketReceivedEvent);
         this.reader.ErrorEvent -= new ThreadExceptionEventHandler(this.reader_ErrorEvent);
      }


      /// <summary>
      /// Event handler for  read packet event to use,
      /// use the hardware and software filter then call the user's event
      /// </summary>
      /// <param name="sender">sender object</param>
      /// <param name="eventArgs">event args</param>
      private void reader_J1939PacketReceivedEvent(object sender, J1939PacketReceivedEventArgs eventArgs)
      {
         // Call the clients packet received event handler after filtering the packet.
         J1939PacketReceived packetReceived = PacketReceivedEventHolder;
         if (this.filter.TestPacket(eventArgs.Packet) && (packetReceived != null))
         {
            packetReceived(this, new J1939PacketReceivedEventArgs(eventArgs.Packet));
         } 
      }

      /// <summary>
      /// Function to forward reader errors to the error event subscribers
      /// </summary>
      private void reader_ErrorEvent(object sender, ThreadExceptionEventArgs e)
      {
         if (this.errorEvent != null)
         {
            this.errorEvent(sender,e);
         }
      }

      /// <summary>
      /// Event on detection error
      /// </summary>
      private void detector_ErrorEvent(object sender, ThreadExceptionEventArgs e)
      {
         // Detection is marked finished on error so the user can change filters again; the
         // hardware filter is not reloaded here.
         this.detectionInProgress = false;
         
         if (this.errorEvent != null)
         {
            this.errorEvent(sender, e);
         }
      }

      /// <summary>
      /// Event on detection end
      /// </summary>
      private void detector_DetectionEndEvent(object sender, EventArgs e)
      {
         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "detector_DetectionEndEvent");

         // The user's filters come back before end subscribers run, so they may add filters in
         // their handler.
         this.resetDeviceDetectionFilters();

         if (this.detectionEndEvent != null)
         {
            this.detectionEndEvent(sender, e);
         }
      }

      /// <summary>
      /// Event on device detected
      /// </summary>
      private void detector_DeviceDetectedEvent(object sender, DeviceDetectedEventArgs e)
      {
         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "detector_DeviceDetectedEvent: " + e.Device);

         if (this.deviceDetectedEvent != null)
         {
            this.deviceDetectedEvent(sender,e);
         }
      }

      /// <summary>
      /// Event on deviec detection start
      /// </summary>
      private void detector_DetectionStartEvent(object sender, EventArgs e)
      {
         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "detector_DetectionStartEvent");

         if (this.detectionStartEvent != null)
         {
            this.detectionStartEvent(sender,e);
         }
      }


      /// <summary>
      /// Builds the byte stream to transmit from a J1939 packet
      /// </summary>
      /// <param name="packet">J1939 Packet</param>
      /// <returns>Returns 6+ byte array</returns>
      private byte[] ToTxStream(IJ1939Packet packet)
      {
         // For J1939, TX(WRITE) has 6 byte header hence message length = 6 + message(max 1785)
         uint messageLen = (uint)(6 + packet.Data.Length);
         byte[] buffer = new byte[messageLen];

         // Declare local variables.
         bool broadcast = packet.Broadcast;
         // The packet's own source address is ignored unless it is 0xFE, so packets always go out
         // from the claimed address.
         uint sa = (byte)this.SourceAddress;

         // Set broadcast if destination is 0xff
         if (packet.DestinationAddress == J1939Network.GlobalDestinationAddress)
         {
            broadcast = true;
         }

         // Set sa if global address
         if (packet.SourceAddress == J1939Network.GlobalSourceAddress)
         {
            sa = J1939Network.GlobalSourceAddress;
         } 
         
         // Fill local byte to push on wire
         buffer[(int)Offset.Pgn] = (byte)((packet.Pgn & 0xFF));
         buffer[(int)Offset.Pgn + 1] = (byte)((packet.Pgn & 0xFF00) >> 8);
         buffer[(int)Offset.Pgn + 2] = (byte)((packet.Pgn & 0xFF0000) >> 16);
         // Bit 7 is the broadcast flag and the low three bits the priority; priority 6 broadcast
         // gives 0x86.
         buffer[(int)Offset.Priority] = (byte)(((broadcast == true) ? 0x80 : 0x0) | ((byte)(packet.Priority & 0x7)));
         buffer[(int)Offset.SourceAddress] = (byte)(sa);
         buffer[(int)Offset.DestinationAddress] = (byte)(packet.DestinationAddress);

         Array.Copy(packet.Data, 0, buffer, (int)Offset.Data, packet.Data.Length);

         // return the local buffer
         return buffer;
      }


      /// <summary>
      /// Sets the necessary filters to enable device detection.
      /// </summary>
      private void setDeviceDetectionFilters()
      {
         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "setDeviceDetectionFilters called");
         this.detectionInProgress = true;

         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939_Network, "setDeviceDetectionFilters, Client ID = {0}", this.clientId);
         // AcceptAll lets every reply reach the detector regardless of the user's filters.
         communicator.ClearFilters(this.clientId, RP1210A.ClearFilter.AcceptAll);
      }

      /// <summary>
      /// Resets the filters set for the device detection mechanism.
      /// </summary>
      private void resetDeviceDetectionFilters()
      {
         Utils.Log(LogCategory.FaultModel_NetworkCommunication_J1939, "resetDeviceDetectionFilters called");

         if (this.detectionInProgress)
         {
            this.filter.reloadHardwareFilter();

            this.detectionInProgress = false; // After clearing the filter, we can add filter.
         }
      }

      /// <summary>
      /// Accessor for J1939 device detection
      /// </summary>
      private J1939DeviceDetection detector
      {
         get
         {
            if (this._detector == null)
            {
               // The detector is bound to the same reader the network uses, so creating the reader
               // first here ties both to the current client id.
               this._detector = new J1939DeviceDetection(this, this.reader);
            }

            return this._detector;
         }
      }

      /// <summary>
      /// Accessor for J1939 network communication. 
      /// </summary>
      private J1939AsyncReader reader
      {
         get
         {
            if (this._reader == null)
            {
               // The reader captures the client id at creation, so it must be created only after
               // ClientConnect.
               this._reader = new J1939AsyncReader(this.communicator, this.clientId, this);
            }

            return this._reader;
         }
      }

      /// <summary>
      /// Accessor for RP1210 communcation driver. 
      /// </summary>
      private RP1210A communicator
      {
         get
         {
            if (this._communicator == null)
            {
               try
               {
                  // The driver is chosen by the vendor dll name set in Open; touching this earlier
                  // passes a null name.
                  this._communicator = RP1210A.GetInstance(this.dllName);
               }
               catch (RP1210A.NetworkException nex)
               {
                  throw ExceptionConverter.ToNetworkException("Exception caught while getting an instance of RP1210A class", nex);
               }
            }

            return this._communicator;
         }
      }

      /// <summary>
      /// Accessor for J1939 filters
      /// </summary>
      private J1939Filter filter
      {
         get
         {
            if (this._filter == null)
            {
               // Created with the current client id; Open overwrites ClientID because the filter
               // may have been made before connecting.
               this._filter = new J1939Filter(this.communicator, this.clientId);
            }

            return this._filter;
         }
      }
   }
}
