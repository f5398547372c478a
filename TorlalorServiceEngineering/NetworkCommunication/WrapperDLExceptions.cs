/*
 * Declares an exception for the wrapper layer together with a nested table of numeric error codes,
 * and a subclass for internal errors with its own smaller code table. Neither class stores a code:
 * the constructors take only a message and an optional inner exception. The subclass hides the
 * base enum with new, reusing the same values for the codes it keeps.
 */
using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	#region WrapperDLExceptions
    public class WrapperDLExceptions : ApplicationException
    {
		public enum ErrorCodeType : uint
		{
			ErrDriverNotFound							= 0x100,
			ErrAddressClaimFailed						= 0x092,
			ErrAddressLost								= 0x099,
			ErrAddressNeverClaimed						= 0x09D,
			ErrBlockNotAllowed							= 0x09B,
			ErrBusOff									= 0x097,
			ErrCannotSetPriority						= 0x093,
			ErrChangeModeFailed							= 0x096,
			ErrClientAlreadyConnected					= 0x082,
			ErrClientAreaFull							= 0x083,
			ErrClientDisconnected						= 0x094,
			ErrCodeNotFound								= 0x09A,
			ErrCommandNotSupported						= 0x08F,
			ErrConnectNotAllowed						= 0x095,
			ErrCouldNotTxAddressClaimed					= 0x098,
			ErrDeviceInUse								= 0x087,
			ErrDllNotInitialized						= 0x080,
			ErrFreeMemory								= 0x084,
			ErrHardwareNotResponding					= 0x08E,
			ErrHardwareStatusChange						= 0x0A2,
			ErrInvalidClientId							= 0x081,
			ErrInvalidCommand							= 0x090,
			ErrInvalidDevice							= 0x086,
			ErrInvalidProtocol							= 0x088,
			ErrMaxFiltersExceeded						= 0x0A1,
			ErrMaxNotifyExceeded						= 0x0A0,
			ErrMessageNotSent							= 0x09F,
			ErrMessageTooLong							= 0x08D,
			ErrMultipleClientsConnected					= 0x09C,
			ErrNotEnoughMemory							= 0x085,
			ErrRxQueueCorrupt							= 0x08C,
			ErrRxQueueFull								= 0x08B,
			ErrTxMessageStatus							= 0x091,
			ErrTxQueueCorrupt							= 0x08A,
			ErrTxQueueFull								= 0x089,
			ErrWindowHandleRequired						= 0x09E,
			ErrFirstVendorDefinedError					= 0x0C1,
			None										= 0x000,
		}

		/// <summary>
		/// Every member of ErrorCodeType except ErrDriverNotFound (0x100) lies at or below this
		/// value of 0xFF.
		/// </summary>
		public const UInt32 MaxApiErrorCode = 0xFF;

		public WrapperDLExceptions ()
        {
		}

        public WrapperDLExceptions (string message) : base (message)
        {
		}

        public WrapperDLExceptions (string message, Exception innerException)
            : base(message, innerException)
        {
		}
	}
	#endregion

	#region WrapperInternalErrorException
	public class WrapperInternalErrorException : WrapperDLExceptions
	{
		/// <summary>
		/// The new modifier hides the base ErrorCodeType inside this class; each member keeps the
		/// base's number, so casting ErrRxQueueCorrupt (0x08C) from one enum to the other gives the
		/// matching member.
		/// </summary>
		public new enum ErrorCodeType : uint
		{
			ErrRxQueueCorrupt							= 0x08C,
			ErrFreeMemory								= 0x084,
			ErrNotEnoughMemory							= 0x085,
			ErrTxQueueCorrupt							= 0x08A,
			ErrCannotSetPriority						= 0x093,
			ErrMessageNotSent							= 0x09F,
			None										= 0x000,
		}

		/// <summary>
		/// Protected, so outside code cannot create this exception without a message; only derived
		/// classes can.
		/// </summary>
		protected WrapperInternalErrorException () : base()
		{
		}

		public WrapperInternalErrorException (string message) : base (message)
		{
		}

		public WrapperInternalErrorException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
	#endregion
}
