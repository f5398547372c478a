/*
 * Discovers devices on a J1708 network by broadcasting a PID 243 request and collecting replies
 * until a one-shot timer expires. DetectDevices subscribes to the reader's packet and error
 * events, raises the start event, sends the request and starts the timer. Each new sender MID
 * becomes a pending Device; a reply whose data starts with 243 is parsed into make, model and
 * serial number and reported at once. On timeout the handlers are removed, still-pending devices
 * are reported unparsed, an error is raised if nothing answered, and the end event follows. Reader
 * errors cancel detection and surface as DetectionAbortedException.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using System.Text;

namespace Torlalor.ServiceEngineering.NetworkCommunication {

	internal class J1708DeviceDetection : IDisposable {

		/// <summary>
		/// Make is read from data indices 3 through 7, and model starts at index 9, one byte past
		/// the make.
		/// </summary>
		private const int makeStart = 3;
		private const int makeLength = 5;
		private const byte delimiter = (byte)'*';

		public event EventHandler DetectionStartEvent;
		public event DeviceDetected DeviceDetectedEvent;
		public event EventHandler DetectionEndEvent;
		public event ThreadExceptionEventHandler ErrorEvent;

		private J1708DeviceDetection() {}

		public J1708DeviceDetection(J1708Network network, J1708AsyncReader reader) {

			this.network = network;
			this.pendingDevices = new Dictionary<uint, Device>();
			this.reader = reader;
			this.detectedAddresses = new List<uint>();
			this.timer = new System.Timers.Timer();
			this.timer.Elapsed += new ElapsedEventHandler(OnTimeOut);
		}

		public void DetectDevices(uint timeout) {

			if (this.reader == null) {
				throw new InvalidOperationException("Reference to J1708AsyncReader is null");
			}

			// Clearing first keeps a repeated call from subscribing the handlers twice or keeping
			// results from an earlier run.
			CancelDetect();

			this.reader.J1708PacketReceivedEvent += new J1708PacketReceived(reader_J1708PacketReceivedEventHandler);
			this.reader.ErrorEvent += new System.Threading.ThreadExceptionEventHandler(reader_ErrorEventHandler);

			if (DetectionStartEvent != null) {
				DetectionStartEvent(network, new EventArgs());
			}
			network.sendPidRequest(243);
			timer.Interval = timeout;
			// With AutoReset off, OnTimeOut fires only once per detection run.
			timer.AutoReset = false;
			timer.Start();
		}

		public void CancelDetect() {

			if (this.reader != null) {
				this.reader.J1708PacketReceivedEvent -= new J1708PacketReceived(reader_J1708PacketReceivedEventHandler);
				this.reader.ErrorEvent -= new System.Threading.ThreadExceptionEventHandler(reader_ErrorEventHandler);
			}

			timer.Stop();
			pendingDevices.Clear();
			detectedAddresses.Clear();
		}

		private void reader_ErrorEventHandler(object sender, System.Threading.ThreadExceptionEventArgs e) {

			// Detection stops before the error is reported, so no timeout or further device events
			// follow the abort.
			CancelDetect();

			if (ErrorEvent != null) {
				ErrorEvent(network, new System.Threading.ThreadExceptionEventArgs(
								new DetectionAbortedException("Device detection aborted due to network exception.", e.Exception)));
			}
		}

		private void reader_J1708PacketReceivedEventHandler(object sender, J1708PacketReceivedEventArgs eventArgs) {

			uint address = eventArgs.Packet.MID;

			// The timeout clears these collections on another thread, so they are used under its lock.
			lock (this.pendingDevices) {

				// Any packet from an unseen MID makes it pending, even if it is not a PID 243
				// reply. BinarySearch is valid only because detectedAddresses is re-sorted after
				// every Add.
				if (!this.pendingDevices.ContainsKey(address) && (this.detectedAddresses.BinarySearch(address) < 0)) {

					this.pendingDevices[address] = new Device(NetworkProtocol.J1708);
					this.pendingDevices[address].Address = address;
				}

				// Because the address moves from pending to detected below, each device is
				// identified and reported once per run.
				if (this.pendingDevices.ContainsKey(address) && (eventArgs.Packet.Data.Length > 0) && (eventArgs.Packet.Data[0] == 243)) {

					this.pendingDevices[address].Make = getMake(eventArgs.Packet.Data);
					this.pendingDevices[address].Model = getModel(eventArgs.Packet.Data);
					this.pendingDevices[address].SerialNumber = getSerialNumber(eventArgs.Packet.Data);

					if (DeviceDetectedEvent != null) {
						this.DeviceDetectedEvent(this.network, new DeviceDetectedEventArgs(this.pendingDevices[address]));
					}

					this.pendingDevices.Remove(address);
					this.detectedAddresses.Add(address);
					this.detectedAddresses.Sort();
				}
			}
		}
		
		private string getMake(byte[] data) {

			StringBuilder make = new StringBuilder(makeLength);

			// A packet shorter than 8 bytes gives a truncated make instead of failing.
			for (int index = makeStart; (index < (makeStart + makeLength)) && (index < data.Length); index++) {
				make.Append((char)data[index]);
			}
			return make.ToString();
		}

		private string getModel(byte[] data) {

			StringBuilder model = new StringBuilder(128);

			// The model runs up to the first '*' at or after index 9, or to the end of the data.
			for (int index = (makeStart + makeLength + 1); index < data.Length; index++) {
				if (data[index] == delimiter) {
					return model.ToString();
				}
				model.Append((char)data[index]);
			}
			return model.ToString();
		}

		private string getSerialNumber(byte[] data) {

			StringBuilder serialNumber = new StringBuilder(128);
			// The serial number lies between the second and third '*' in the whole packet. With no
			// '*', the first search gives -1, so the second search starts at 0 and also fails, and
			// an empty string is returned.
			int index = Array.IndexOf<byte>(data, delimiter);

			index = Array.IndexOf<byte>(data, delimiter, index + 1);
			if (index < 0) {
				return serialNumber.ToString();
			}
			index++;

			for (; index < data.Length; index++) {
				if (data[index] == delimiter) {
					return serialNumber.ToString();
				}
				serialNumber.Append((char)data[index]);
			}
			return serialNumber.ToString();
		}

		private void OnTimeOut(object sender, ElapsedEventArgs e) {

			// This runs on a timer thread, so the handlers are removed before the lock.
			reader.J1708PacketReceivedEvent -= new J1708PacketReceived(reader_J1708PacketReceivedEventHandler);
			reader.ErrorEvent -= new System.Threading.ThreadExceptionEventHandler(reader_ErrorEventHandler);

			lock(this.pendingDevices){
				foreach (uint address in this.pendingDevices.Keys) {
					if (this.DeviceDetectedEvent != null) {
						this.DeviceDetectedEvent(this.network, new DeviceDetectedEventArgs(this.pendingDevices[address]));
					}
				}

				// The timeout error is raised only if no device answered at all during the run.
				if ((pendingDevices.Count == 0) && (detectedAddresses.Count == 0) && (ErrorEvent != null)) {
					ErrorEvent(network, new System.Threading.ThreadExceptionEventArgs(
									new DetectionTimedOutException("Detection timed out. No device detected.")));
				}

				pendingDevices.Clear();
				detectedAddresses.Clear();
			}

			if (DetectionEndEvent != null) {
				DetectionEndEvent(network, new EventArgs());
			}
		}
		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {

			if (!this.isDisposed) {

				// The timer is disposed only on an explicit Dispose, not from the finalizer.
				if (disposing) {
					this.timer.Dispose();
				}
			}
			this.isDisposed = true;
		}

		~J1708DeviceDetection() {
			Dispose(false);
		}
		#endregion

		private J1708AsyncReader reader;
		private J1708Network network;
		private System.Timers.Timer timer;
		private Dictionary<uint, Device> pendingDevices;
		private List<uint> detectedAddresses;
		private bool isDisposed;
	}
}
