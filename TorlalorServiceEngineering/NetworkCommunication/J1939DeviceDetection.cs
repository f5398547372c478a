/*
 * Discovers J1939 nodes on a bus within a timed window and reports each one as a Device with make,
 * model and serial number. DetectDevices subscribes to the reader, broadcasts an address request
 * and starts a one-shot timer. Each packet then registers its source address as pending and asks
 * that node once for PGN 65259, whose reply is parsed into the device fields and reported. When
 * the timer fires, OnTimeOut reports the nodes still pending with only their address, raises a
 * timeout error if nothing was heard, clears the shared state and raises the end event. The
 * reader's callbacks and the timer thread both use the three address collections, so all access
 * locks pendingDevices.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Timers;
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// To detect the devices attached to the bus.
    /// </summary>
    internal class J1939DeviceDetection : IDisposable
    {
        #region Variables

        /// <summary>
        /// Make is the first five bytes of the component identification data, so the data passed to
        /// getMake must hold at least five bytes.
        /// </summary>
        const int makeStart = 0;
        const int makeLength = 5;
        /// <summary>
        /// ASCII '*', the field separator in J1939 component identification data.
        /// </summary>
        const byte delimiter = 42;
        public event EventHandler DetectionStartEvent;
        public event DeviceDetected DeviceDetectedEvent;
        public event EventHandler DetectionEndEvent;
        public event ThreadExceptionEventHandler ErrorEvent;
        private J1939AsyncReader reader;
        private J1939Network network;
        private System.Timers.Timer timer;
        /// <summary>
        /// Nodes heard from but not yet identified, keyed by source address; also the lock object
        /// for all three collections.
        /// </summary>
        Dictionary<uint, Device> pendingDevices;
        /// <summary>
        /// Kept sorted after every Add so that the BinarySearch in the packet handler is valid.
        /// </summary>
        private List<uint> detectedAddresses;
        /// <summary>
        /// Addresses already sent a PGN 65259 request, so each node is asked at most once per
        /// detection.
        /// </summary>
        private Dictionary<uint, bool> cipgnRequestedDevices;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of type J1939DeviceDetection
        /// </summary>
        private J1939DeviceDetection()
        {           
        }

        /// <summary>
        /// Creates an instance of type J1939DeviceDetection
        /// </summary>
        /// <param name="network">The network used to send requests.</param>
        /// <param name="reader">The reader that delivers received packets.</param>
        public J1939DeviceDetection(J1939Network network, J1939AsyncReader reader)
        {
            this.network = network;
            pendingDevices = new Dictionary<uint, Device>();
            this.reader = reader;
            detectedAddresses = new List<uint>();
            cipgnRequestedDevices = new Dictionary<uint, bool>();

            timer = new System.Timers.Timer();
            // No SynchronizingObject is set, so Elapsed is raised on a thread pool thread and
            // OnTimeOut can run at the same time as packet callbacks.
            timer.Elapsed += new ElapsedEventHandler(OnTimeOut);            
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Detect the J1939 devices present on a network.
        /// </summary>
        /// <param name="timeout">the count in milliseconds for timeout</param>
        public void DetectDevices(uint timeout)
        {
            if (reader == null)
                throw new InvalidOperationException("Reference to J1939AsyncReader is null");

            // Detaches the handlers and clears state from any earlier run, so repeated calls don't
            // attach the handlers twice; removing a handler that isn't attached does nothing.
            CancelDetect();   

            reader.J1939PacketReceivedEvent += new J1939PacketReceived(reader_J1939PacketReceivedEventHandler);
            reader.ErrorEvent += new ThreadExceptionEventHandler(reader_ErrorEventHandler);
            if (DetectionStartEvent != null)
                this.DetectionStartEvent(network, new EventArgs());

            // In J1939, PGN 60928 is Address Claimed and 255 is the global address, so this
            // request prompts every node to answer and reveal its source address through the
            // packet handler.
            network.sendPgnRequest(255u, 60928u, 254u);
            network.SendAcm();
            timer.Interval = timeout;
            // One-shot: OnTimeOut runs once per detection unless CancelDetect stops the timer
            // first.
            timer.AutoReset = false;
            timer.Start();
        }

        /// <summary>
        /// Cancels an in-progress device detection.
        /// </summary>
        public void CancelDetect()
        {
            // A new delegate over the same instance and method compares equal to the subscribed
            // one, so this removes it.
            if(reader != null) reader.J1939PacketReceivedEvent -= new J1939PacketReceived(reader_J1939PacketReceivedEventHandler);
            if(reader != null) reader.ErrorEvent -= new ThreadExceptionEventHandler(reader_ErrorEventHandler);
            timer.Stop();
            lock (pendingDevices)
            {
                pendingDevices.Clear();
                detectedAddresses.Clear();
                cipgnRequestedDevices.Clear();
            }
        }
        #endregion

        #region Private Methods

        private void reader_ErrorEventHandler(object sender,ThreadExceptionEventArgs e)
        {
            // Stops the timer and detaches first, so neither later packets nor a timeout act on
            // the failed run.
            CancelDetect();
            if (ErrorEvent != null)
            {
                this.ErrorEvent(network, new ThreadExceptionEventArgs(
                    new DetectionAbortedException("Device detection aborted due to network exception.", e.Exception)));
            }
        }

        /// <summary>
        /// Callback routine for J1939PacketReceivedEvent triggered by j1939AsyncReader.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="eventArgs">A J1939PacketReceivedEventArgs that contains the event data.</param>
        private void reader_J1939PacketReceivedEventHandler(object sender, J1939PacketReceivedEventArgs eventArgs)
        {
            uint source = eventArgs.Packet.SourceAddress;
            // The timeout clears these collections on another thread, so they are used under its lock.
            lock (pendingDevices)
            {
                // 255 is the J1939 global address and 254 the null address; neither identifies a
                // single node.
                if (source != 255u && source != 254u) 
                {
                    // A node is added once only: not while it is pending and not after it has been
                    // identified in this run.
                    if (!pendingDevices.ContainsKey(source) && detectedAddresses.BinarySearch(source) < 0)
                    {
                        pendingDevices[source] = new Device(NetworkProtocol.J1939);
                        pendingDevices[source].Address = source;
                        Utils.Log(LogCategory.Threshold, "Device found: Address:{0} Packet:{1}", source, eventArgs.Packet);
                    }
                    // A component identification reply: the node is filled in, reported, and moved
                    // from pending to the sorted detected list.
                    if (pendingDevices.ContainsKey(source) && eventArgs.Packet.Pgn == 65259u)
                    {
                        pendingDevices[source].Make = getMake(eventArgs.Packet.Data);
                        pendingDevices[source].Model = getModel(eventArgs.Packet.Data);
                        pendingDevices[source].SerialNumber = getSerialNumber(eventArgs.Packet.Data);

                        if (this.DeviceDetectedEvent != null)
                            this.DeviceDetectedEvent(this.network, new DeviceDetectedEventArgs(pendingDevices[source]));

                        pendingDevices.Remove(source);
                        detectedAddresses.Add(source);
                        detectedAddresses.Sort();
                    }
                    else
                    {
                        // Any other packet from a unit not yet identified triggers one request for PGN
                        // 65259. Entries here are removed in OnTimeOut and CancelDetect.
                        if (!cipgnRequestedDevices.ContainsKey(source))
                        {
                            network.sendPgnRequest(source, 65259u);
                            cipgnRequestedDevices[source] = true;
                        }
                    }
                }
            }
        }

        private string getMake(byte[] data)
        {
            StringBuilder sb = new StringBuilder(makeLength);
            for (int i = 0; i < makeLength; i++)
            {
                // Each byte is widened directly to a char, so bytes read as code points 0 to 255.
                sb.Append((char)data[i]);
            }
            return sb.ToString();
        }

        private string getModel(byte[] data)
        {
            StringBuilder sb = new StringBuilder(128);
            // Starts at 6, skipping the delimiter expected at index 5 after the five-byte make.
            // For data "ABCDE*M100*SN42*" this returns "M100"; if no delimiter follows, it reads
            // to the end.
            for (int i = 6; i < data.Length; i++)
            {
                if (data[i] == delimiter)
                    return sb.ToString();
                sb.Append((char)data[i]);
            }
            return sb.ToString();
        }
        private string getSerialNumber(byte[] data)
        {
            StringBuilder sb = new StringBuilder(128);
            // The serial number is the text after the second delimiter, up to the third delimiter
            // or the end. For "ABCDE*M100*SN42*" the delimiters are at 5 and 10, so reading starts
            // at 11 and returns "SN42". With fewer than two delimiters the second search yields -1
            // and an empty string is returned.
            int index = Array.IndexOf(data, delimiter);
            index = Array.IndexOf(data, delimiter, index + 1);
            if (index < 0)
                return sb.ToString();
            index++;
            for (; index < data.Length; index++)
            {
                if (data[index] == delimiter)
                    return sb.ToString();
                sb.Append((char)data[index]);
            }
            return sb.ToString();
        }

        private void OnTimeOut(object sender, ElapsedEventArgs e) 
        {
            reader.J1939PacketReceivedEvent -= new J1939PacketReceived(reader_J1939PacketReceivedEventHandler);           
            reader.ErrorEvent -= new ThreadExceptionEventHandler(reader_ErrorEventHandler);
            lock (pendingDevices)
            {
                // These nodes sent packets but no component identification before the timeout, so
                // they are reported with only their address set.
                foreach (uint address in pendingDevices.Keys)
                {
                    if (this.DeviceDetectedEvent != null)
                        this.DeviceDetectedEvent(this.network, new DeviceDetectedEventArgs(pendingDevices[address]));
                }
                // The timeout error is raised only when nothing was heard at all, neither
                // identified nor pending.
                if (pendingDevices.Count == 0 && detectedAddresses.Count == 0)
                {
                    if (ErrorEvent != null)
                    {
                        this.ErrorEvent(network, new ThreadExceptionEventArgs(
                            new DetectionTimedOutException("Detection timed out. No device detected.")));
                    }                
                }
                pendingDevices.Clear();
                this.detectedAddresses.Clear();
                cipgnRequestedDevices.Clear();
            }
            // Raised after the lock is released, on every timeout, including one that has just
            // raised the error.
            if(this.DetectionEndEvent != null)
                DetectionEndEvent(network, new EventArgs());
        }

        #endregion
        #region Dispose, Finalize methods

        public void Dispose()
        {            
            Dispose(true);
            GC.SuppressFinalize(this);   
        }

        private bool isDisposed = false;

        /// <summary>
        /// Managed objects are touched only when disposing is true; once isDisposed is set, later
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                // The timer is disposed, and the reader's handlers removed, only on an explicit
                // Dispose; the finalizer path touches no managed objects.
                if (disposing)
                {                  
                    CancelDetect();
                    timer.Dispose();                    
                }                
            }
            isDisposed = true;
        }
        ~J1939DeviceDetection()
        {
            Dispose(false);
        }

        #endregion
    }
}
