using System;

namespace Torlalor.ServiceEngineering.FaultProcessing {

	/// <summary>
	/// <c>DeviceMismatchException</c> will be thrown when the network protocol of the device does not
	/// match the expected network protocol.
	/// </summary>
	public sealed class DeviceMismatchException : ApplicationException {

		// Fields
		private NetworkCommunication.NetworkProtocol expected;
		private NetworkCommunication.NetworkProtocol actual;

		// Constructors
		public DeviceMismatchException() {}

		/// <summary>
		/// Only the four-argument constructor sets Expected and Actual; this and the other short
		/// constructors leave both at the default NetworkProtocol value, so that value alone does
		/// not show a real mismatch.
		/// </summary>
		public DeviceMismatchException(string message) : base(message) {}

		public DeviceMismatchException(string message, Exception innerException) : base(message, innerException) {}

		/// <summary>
		/// <c>DeviceMismatchException</c> constructor.
		/// </summary>
		/// <param name="expected">Expected Network Protocol.</param>
		/// <param name="actual">The actual Network Protocol.</param>
		/// <param name="message">Error message.</param>
		/// <param name="innerException">Inner exception being passed for the exception handling.</param>
		public DeviceMismatchException(NetworkCommunication.NetworkProtocol expected, NetworkCommunication.NetworkProtocol actual, string message, Exception innerException) : base (message, innerException) {
			// Both protocols are kept so callers can report which one was expected and which one
			// the device used.
			this.expected = expected;
			this.actual = actual;
		}

		// Properties
		public NetworkCommunication.NetworkProtocol Expected {
			get { return expected; }
		}

		public NetworkCommunication.NetworkProtocol Actual {
			get { return actual; }
		}

	}

}
