using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// RP1210A is a thin wrapper around the RP1210.DLL. This class does not make use of any of the fanceis offered by the .NET framework.
    /// </summary>
    public class RP1210A : IDisposable
    {
        #region Exceptions
        /// <summary>
        /// This is the general exception for RP1210A. This class is unchecked and can be thrown anywhere in the code.
        /// All other exceptions are derived from this class(except DriverNotLoadedException).
        /// </summary>
        public class NetworkException : ApplicationException
        {
            /// <summary>
            /// All exception classes store their code in this one field. Each subclass hides
            /// ErrorCode with "new" and reads the same number as its own enum type, so the type
            /// seen depends on the static type of the reference. Example: a HardwareException
            /// holding 151 reports NetworkException.ErrorCodeType.ErrBusOff through a
            /// NetworkException reference, and HardwareException.ErrorCodeType.ErrBusOff through a
            /// HardwareException reference.
            /// </summary>
            protected UInt32 errorCode;
            /// <summary>
            /// List of all error codes as defined by the RP1210A specification (revision A as of date this code was written)
            /// </summary>
            public enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// Function call with invalid client ID
                /// </summary>
                ErrInvalidClientId = 129,
                /// <summary>
                /// Msg sent exceeds the VRPBufferSize field in the INI file (GetafMessage() and GetafMessageEx()).
                /// </summary>
                ErrMessageTooLong = 141,
                /// <summary>
                /// A client is already connected to the specified device (130 = RP1210_ClientConnect).
                /// </summary>
                ErrClientAlreadyConnected = 130,
                /// <summary>
                /// Supplied device number not supported by the DLL (1 = RP1210_ClientConnect,129 = RP1210_ReadMessage, and 130 = client_connect).
                /// </summary>
                ErrInvalidDevice = 134,
                /// <summary>
                /// The supplied protocol is not supported by the driver (130 = RP1210_ClientConnect).
                /// </summary>
                ErrInvalidProtocol = 136,
                /// <summary>
                /// The bBlockOnSend parameter was TRUE. Supported only on J1708 protocols (130 = RP1210_ClientConnect).
                /// </summary>
                ErrBlockNotAllowed = 155,
                /// <summary>
                /// command_number is out of range or unknown (131 = RP1210_SendCommand).
                /// </summary>
                ErrInvalidCommand = 144,
                /// <summary>
                /// Window handle used in RP1210_ClientConnect is invalid (130 = RP1210_ClientConnect).
                /// </summary>
                ErrWindowHandleRequired = 158,
                /// <summary>
                /// These codes carry no description. 145 and 154 appear in no subclass enum, so
                /// ProcessRP1210AReturnValue raises them as a plain NetworkException.
                /// </summary>
                ErrAddressClaimFailed = 146,
                ErrAddressLost = 153,
                ErrAddressNeverClaimed = 157,
                ErrBusOff = 151,
                ErrCannotSetPriority = 147,
                ErrChangeModeFailed = 150,
                ErrClientAreaFull = 131,
                ErrClientDisconnected = 148,
                ErrCodeNotFound = 154,
                ErrCommandNotSupported = 143,
                ErrConnectNotAllowed = 149,
                ErrCouldNotTxAddressClaimed = 152,
                ErrDeviceInUse = 135,
                ErrDllNotInitialized = 128,
                ErrFreeMemory = 132,
                ErrHardwareNotResponding = 142,
                ErrHardwareStatusChange = 162,
                ErrMaxFiltersExceeded = 161,
                ErrMaxNotifyExceeded = 160,
                ErrMessageNotSent = 159,
                ErrMultipleClientsConnected = 156,
                ErrNotEnoughMemory = 133,
                ErrRxQueueCorrupt = 140,
                ErrRxQueueFull = 139,
                ErrTxMessageStatus = 145,
                ErrTxQueueCorrupt = 138,
                ErrTxQueueFull = 137,
                /// <summary>
                /// A vendor-defined error code. This value was created so that unique enum values are always generated.
                /// The underlying the type of this enum is UInt32
                /// </summary>
                ErrFirstVendorDefinedError = 193,

                /// <summary>
                /// No in the RP1210A spec. Created for this code locating the driver
                /// </summary>
                ErrDriverNotFound = 256,
            }
            /// <summary>
            /// 
            /// </summary>
            protected NetworkException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public NetworkException(ErrorCodeType errorCode)
                : base()
            {
                // The protected setter stores the code as UInt32 in the shared field.
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public NetworkException(ErrorCodeType errorCode, string msg)
                : base(msg)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public NetworkException(ErrorCodeType errorCode, string msg, Exception innerException)
                : base(msg, innerException)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            public virtual ErrorCodeType ErrorCode
            {
                // Subclasses hide this property rather than override it, so any call made through
                // a NetworkException reference runs this getter.
                get { return (ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                // The double cast prints the code as a number. Codes above Int32.MaxValue print as
                // negative, e.g. 4294967295 prints as -1.
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (Int32)(UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// This class derives from NetworkException, so a catch of NetworkException also catches
        /// failed driver loads. Its codes 256 and 257 lie above MaxApiErrorCode and outside the
        /// range of a byte. They come only from this wrapper, never from a driver result.
        /// </summary>
        public class DriverNotLoadedException : RP1210A.NetworkException
        {
            /// <summary>
            /// List of all error codes as defined by the RP1210A specification (revision A as of date this code was written)
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,

                /// <summary>
                /// No in the RP1210A spec. Created for this code locating the driver
                /// </summary>
                ErrDriverNotFound = 256,
                /// <summary>
                /// No in the RP1210A spec. Created for the case when GetInstance was invoked with a null value
                /// </summary>
                ErrArgumentNull = 257
            }
            /// <summary>
            /// 
            /// </summary>
            protected DriverNotLoadedException()
            :
            base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public DriverNotLoadedException(DriverNotLoadedException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public DriverNotLoadedException.ErrorCodeType ErrorCode
            {
                get { return (DriverNotLoadedException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// This exception is thrown when there is value passed to the RP1210A ClientConnect API.
        /// </summary>
        public class ArgumentException : NetworkException
        {
            /// <summary>
            /// List of all error codes associated with an invalid argument to the RP1210A ClientConnect API.
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// Function call with invalid client ID
                /// </summary>
                ErrInvalidClientId = 129,
                /// <summary>
                /// Msg sent exceeds the VRPBufferSize field in the INI file (GetafMessage() and GetafMessageEx()).
                /// </summary>
                ErrMessageTooLong = 141,
                /// <summary>
                /// A client is already connected to the specified device (130 = RP1210_ClientConnect).
                /// </summary>
                ErrClientAlreadyConnected = 130,
                /// <summary>
                /// Supplied device number not supported by the DLL (1 = RP1210_ClientConnect,129 = RP1210_ReadMessage, and 130 = client_connect).
                /// </summary>
                ErrInvalidDevice = 134,
                /// <summary>
                /// The supplied protocol is not supported by the driver (130 = RP1210_ClientConnect).
                /// </summary>
                ErrInvalidProtocol = 136,
                /// <summary>
                /// The bBlockOnSend parameter was TRUE. Supported only on J1708 protocols (130 = RP1210_ClientConnect).
                /// </summary>
                ErrBlockNotAllowed = 155,
                /// <summary>
                /// command_number is out of range or unknown (131 = RP1210_SendCommand).
                /// </summary>
                ErrInvalidCommand = 144,
                /// <summary>
                /// Window handle used in RP1210_ClientConnect is invalid (130 = RP1210_ClientConnect).
                /// </summary>
                ErrWindowHandleRequired = 158
            }
            /// <summary>
            /// 
            /// </summary>
            protected ArgumentException()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public ArgumentException(ArgumentException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public ArgumentException(ArgumentException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public ArgumentException(ArgumentException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public ArgumentException.ErrorCodeType ErrorCode
            {
                get { return (ArgumentException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// This exception is used when a vendor defined error is returned by RP1210A. The error codes returned correspond directly to
        /// what RP1210A has returned. Vendor define errors will have error codes >= 193.
        /// </summary>
        public class VendorDefinedException : NetworkException
        {
            /// <summary>
            /// 
            /// </summary>
            protected VendorDefinedException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public VendorDefinedException(UInt32 errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public VendorDefinedException(UInt32 errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            public VendorDefinedException(UInt32 errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code corresponding to the error returned by RP1210A.
            /// </summary>
            new public UInt32 ErrorCode
            {
                get { return errorCode; }
                protected set { errorCode = value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                // Casting to Int32 shows a code widened from a negative driver result as that
                // negative number, e.g. 4294967295 as -1.
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (Int32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// Exception is thrown when there is anypossiblity regarding addressing clamin on the J1939 network.
        /// This exception occurs only on J1939 networks. 
        /// </summary>
        public class AddressClaimException : NetworkException
        {
            /// <summary>
            /// List of all exceptions associated with addressing claiming with in RP1210A
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// Error occurred during claim process, cannot connect (130 = RP1210_ClientConnect).
                /// </summary>
                ErrAddressClaimFailed = 146,
                /// <summary>
                /// Transmitted an address claimed message but did not detect the reception of your own claim (129 = RP1210_ReadMessage).
                /// </summary>
                ErrCouldNotTxAddressClaimed = 152,
                /// <summary>
                /// An address claim was received with PGN 0x00EE00 that has the same node address as the source address
                /// in the message being transmitted and further arbitrating with the device address will prevent the 
                /// device from ever claiming it's global or preferred address (wndows 130 = RP1210_ClientConnect)
                /// </summary>
                ErrAddressLost = 153
            }
            /// <summary>
            /// 
            /// </summary>
            protected AddressClaimException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public AddressClaimException(AddressClaimException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public AddressClaimException(AddressClaimException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public AddressClaimException(AddressClaimException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public AddressClaimException.ErrorCodeType ErrorCode
            {
                get { return (AddressClaimException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// Exception is thrown on RP1210A hardware and driver communication failure.
        /// </summary>
        public class HardwareException : NetworkException
        {
            /// <summary>
            /// List of all exceptions associated with hardware failure in RP1210A
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// Physical bus is turned OFF on a SAE J1939 application (RP1210_ClientConnect error code).
                /// </summary>
                ErrBusOff = 151,
                /// <summary>
                /// The hardware did not respond to the DLL during function execution (129 = RP1210A_ClientConnect).
                /// </summary>
                ErrHardwareNotResponding = 142
            }
            /// <summary>
            /// 
            /// </summary>
            protected HardwareException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public HardwareException(HardwareException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public HardwareException(HardwareException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public HardwareException(HardwareException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public HardwareException.ErrorCodeType ErrorCode
            {
                get { return (HardwareException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// Exception is thrown when there is any internal error within RP1210A.
        /// </summary>
        public class InternalErrorException : NetworkException
        {
            /// <summary>
            /// List of all exceptions associated with internal errors within RP1210A
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// New rx message encountered a corrupted rx queue (129 = RP1210_ReadMessage).
                /// </summary>
                ErrRxQueueCorrupt = 140, //send message or id client
                /// <summary>
                /// Could not release a J1939 address (129 = RP1210_ReadMessage).
                /// </summary>
                ErrFreeMemory = 132,
                /// <summary>
                /// Could not allocate a J1939 address (130 = RP1210_ClientConnect).
                /// </summary>
                ErrNotEnoughMemory = 133,
                /// <summary>
                /// New tx message encountered a corrupted tx queue (131 = RP1210_SendMessage).
                /// </summary>
                ErrTxQueueCorrupt = 138, //129, 131
                /// <summary>
                /// Invalid return code (131 = RP1210_SendCommand).
                /// </summary>
                ErrCannotSetPriority = 147, //RP1210_SendCommand
                /// <summary>
                /// Transmit status was requested and CAN controller hardware unable to send message.
                /// Message was requeued but not sent. Tx will be retried at a later time. (129 = RP1210_ReadMessage)
                /// </summary>
                ErrMessageNotSent = 159 // RP1210_ReadMessage
            }
            /// <summary>
            /// 
            /// </summary>
            protected InternalErrorException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public InternalErrorException(InternalErrorException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public InternalErrorException(InternalErrorException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public InternalErrorException(InternalErrorException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public InternalErrorException.ErrorCodeType ErrorCode
            {
                get { return (InternalErrorException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// Exception is thrown when a resource is not available.
        /// </summary>
        public class ResourceUnavailableException : NetworkException
        {
            /// <summary>
            /// List of all exceptions associated with unavailable resources in RP1210A
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// No client slots left (130 = RP1210_ClientConnect).
                /// </summary>
                ErrClientAreaFull = 131,
                /// <summary>
                /// Device is already in use (first client obtained all messages) (130 = RP1210_ClientConnect).
                /// </summary>
                ErrDeviceInUse = 135,
                /// <summary>
                /// Transmit que is full, wait for a short duration (131 = RP1210_SendMessage).
                /// </summary>
                ErrTxQueueFull = 137,  //131
                /// <summary>
                /// New Rx message and no space is available to put it in (129 = RP1210_ReadMessage).
                /// </summary>
                ErrRxQueueFull = 139,// 129, 130
                /// <summary>
                /// Client has requested an unsupported function (131 = RP1210_SendCommand).
                /// </summary>
                ErrCommandNotSupported = 143,
                /// <summary>
                /// Attempt to connect to a VDA only application (130 = RP1210_ClientConnect).
                /// </summary>
                ErrConnectNotAllowed = 149,
                /// <summary>
                /// Multiple clients connected to a device which does not allow this (131 = RP1210_SendMessage).
                /// </summary>
                ErrMultipleClientsConnected = 156, //130 or 131
                /// <summary>
                /// The state of the hardware indicator has changed since the last call to RP1210A_GetHardwareStatus (129 = RP1210_ReadMessage).
                /// </summary>
                ErrHardwareStatusChange = 162,
                /// <summary>
                /// Transmit status was requested but there were no free status buffers available. Message was sent. (129 = RP1210_ReadMessage).
                /// </summary>
                ErrMaxNotifyExceeded = 160,// RP1210_ReadMessage,
                /// <summary>
                /// The maximum number of filters has been exceeded.
                /// </summary>
                ErrMaxFiltersExceeded = 161
            }
            /// <summary>
            /// 
            /// </summary>
            protected ResourceUnavailableException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public ResourceUnavailableException(ResourceUnavailableException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public ResourceUnavailableException(ResourceUnavailableException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public ResourceUnavailableException(ResourceUnavailableException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public ResourceUnavailableException.ErrorCodeType ErrorCode
            {
                get { return (ResourceUnavailableException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// This exception is thrown when an invalid operation is performed by the client.
        /// </summary>
        public class InvalidOperationException : NetworkException
        {
            /// <summary>
            /// List of all exceptions associated with invalid operations performed by the client in RP1210A
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
                /// <summary>
                /// "VDA/VDE/VDG only. Attempted to change CAN headers while a message was being received from the vehicle." [26]	<–129 = RP1210_ReadMessage
                /// </summary>  
                ErrChangeModeFailed = 150,
                /// <summary>
                ///  The driver DLL has not been initialized.
                /// </summary>
                ErrDllNotInitialized = 128,
                /// <summary>
                /// Function performed on a disconnected client
                /// </summary>
                ErrClientDisconnected = 148,
                /// <summary>
                /// Returned only by GetHardwareStatus (129)
                /// </summary>
                ErrAddressNeverClaimed = 157
            }
            /// <summary>
            /// 
            /// </summary>
            protected InvalidOperationException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public InvalidOperationException(InvalidOperationException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public InvalidOperationException(InvalidOperationException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public InvalidOperationException(InvalidOperationException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public InvalidOperationException.ErrorCodeType ErrorCode
            {
                get { return (InvalidOperationException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        public class ZeroBytesReadException : NetworkException
        {
            /// <summary>
            /// 
            /// </summary>
            public new enum ErrorCodeType : UInt32
            {
                /// <summary>
                /// If this code is obtained, it is most probably of the subclasses of this class.
                /// This value was created so that a valid error code is always generated.
                /// </summary>
                None = 0,
            }
            /// <summary>
            /// 
            /// </summary>
            protected ZeroBytesReadException()
                : base()
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            public ZeroBytesReadException(ZeroBytesReadException.ErrorCodeType errorCode)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode)
            {
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            public ZeroBytesReadException(ZeroBytesReadException.ErrorCodeType errorCode, string msg)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="errorCode"></param>
            /// <param name="msg"></param>
            /// <param name="innerException"></param>
            public ZeroBytesReadException(ZeroBytesReadException.ErrorCodeType errorCode, string msg, Exception innerException)
                : base((RP1210A.NetworkException.ErrorCodeType)errorCode, msg, innerException)
            {
                this.ErrorCode = errorCode;
            }
            /// <summary>
            /// Gets the error code received by RP1210A
            /// </summary>
            new public ZeroBytesReadException.ErrorCodeType ErrorCode
            {
                get { return (ZeroBytesReadException.ErrorCodeType)errorCode; }
                protected set { errorCode = (UInt32)value; }
            }
            /// <summary>
            /// Gets a string representation of the error code.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                string Str;
                Str = String.Format("Error Code: {0} = {1} ,  ", ErrorCode, (UInt32)ErrorCode);
                Str += base.ToString();
                return Str;
            }
        }
        #endregion
        #region Driver
        /// <summary>
        /// 
        /// </summary>
        private class Driver : IDisposable
        {
            #region Kernel32 imports
            //Load and free the driver
            [DllImport("Kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true)]
            private extern static IntPtr LoadLibrary(String fileName);
            [DllImport("Kernel32.dll", EntryPoint = "FreeLibrary")]
            private extern static int FreeLibrary(IntPtr libHandle);
            [DllImport("Kernel32.dll", EntryPoint = "GetProcAddress")]
            private extern static IntPtr GetProcAddress(IntPtr libHandle, String procName);
            #endregion
            #region RP1210A driver functions
            //Pointers to the functions in the driver
            public RP1210_ClientConnect ClientConnect = null;
            public RP1210_ClientDisconnect ClientDisconnect = null;
            public RP1210_ReadVersion ReadVersion = null;
            public RP1210_SendCommand SendCommand = null;
            public RP1210_ReadMessage ReadMessage = null;
            public RP1210_SendMessage SendMessage = null;
            public RP1210_GetHardwareStatus GetHardwareStatus = null;
            public RP1210_GetErrorMsg GetErrorMsg = null;
            #endregion
            #region Constructor
            /// <summary>
            /// 
            /// </summary>
            /// <param name="dllName"></param>
            public Driver(String dllName)
            {
                // dllName is appended to the Windows system folder, so it is treated as a bare
                // file name. Example: "drv.dll" loads "<system folder>\drv.dll".
                String Path = Environment.GetFolderPath(Environment.SpecialFolder.System); //Get C:\\Windows\\System32
                Path += "\\" + dllName;
                libHandle = LoadLibrary(Path);
                Int32 ErrorCode = Marshal.GetLastWin32Error();
                // A failed load throws before any export lookup. The Win32 error code is wrapped
                // in the inner exception.
                if (libHandle == IntPtr.Zero)
                {
                    throw new DriverNotLoadedException(DriverNotLoadedException.ErrorCodeType.ErrDriverNotFound,
                        "The RP1210A driver dll \"" + Path + "\" could not be loaded. Check inner exception for more information.",
                        new System.ComponentModel.Win32Exception(ErrorCode));
                }
                // All eight exports must be present. GetProcAddress returns IntPtr.Zero for a
                // missing name, and GetDelegateForFunctionPointer throws ArgumentNullException on
                // a zero pointer. Construction then fails with that exception rather than
                // DriverNotLoadedException.
                ClientConnect = (RP1210_ClientConnect)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_ClientConnect"), typeof(RP1210_ClientConnect));
                ClientDisconnect = (RP1210_ClientDisconnect)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_ClientDisconnect"), typeof(RP1210_ClientDisconnect));
                ReadVersion = (RP1210_ReadVersion)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_ReadVersion"), typeof(RP1210_ReadVersion));
                SendCommand = (RP1210_SendCommand)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_SendCommand"), typeof(RP1210_SendCommand));
                ReadMessage = (RP1210_ReadMessage)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_ReadMessage"), typeof(RP1210_ReadMessage));
                SendMessage = (RP1210_SendMessage)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_SendMessage"), typeof(RP1210_SendMessage));
                GetHardwareStatus = (RP1210_GetHardwareStatus)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_GetHardwareStatus"), typeof(RP1210_GetHardwareStatus));
                GetErrorMsg = (RP1210_GetErrorMsg)Marshal.GetDelegateForFunctionPointer(GetProcAddress(libHandle, "RP1210_GetErrorMsg"), typeof(RP1210_GetErrorMsg));
            }
            #endregion
            #region RP1210A driver signatures
            //These functions exported by the RP1210A driver.
            public delegate Int16 RP1210_ClientConnect([In] IntPtr hwndClient, Int16 device, String protocol, Int32 txBufferSize, Int32 rxBufferSize, Int16 isAppPacketizing);
            public delegate Int16 RP1210_ClientDisconnect(Int16 clientId);
            /// <summary>
            /// Each version field is a one-byte array that the driver fills.
            /// </summary>
            public delegate void RP1210_ReadVersion([Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] Byte[] dllMajorVersion,
                                                    [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] Byte[] dllMinorVersion,
                                                    [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] Byte[] apiMajorVersion,
                                                    [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] Byte[] apiMinorVersion);
            public delegate Int16 RP1210_SendCommand(Int16 commandNumber, Int16 clientId, [In] Byte[] commandArgs, Int16 argSize);
            public delegate Int16 RP1210_ReadMessage(Int16 clientId, [Out] Byte[] buffer, Int16 bufferSize, Int16 blockOnRead);
            public delegate Int16 RP1210_SendMessage(Int16 clientId, [In] Byte[] buffer, Int16 bufferSize, Int16 notifyStatusOnTx, Int16 blockOnSend);
            public delegate Int16 RP1210_GetHardwareStatus(Int16 clientId, [Out] Byte[] buffer, Int16 bufferSize, Int16 blockOnRequest);
            /// <summary>
            /// The error code crosses as Int16. The caller sets the StringBuilder's capacity, which
            /// bounds the returned text (1024 in GetErrorMessage).
            /// </summary>
            public delegate Int16 RP1210_GetErrorMsg(Int16 errorCode, [Out] StringBuilder description);
            #endregion
            #region Variables
            private IntPtr libHandle; //Reference to the loaded dll
            #endregion
            #region IDisposable Members
            private bool isDisposed = false;
            /// <summary>
            /// 
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            /// <summary>
            /// 
            /// </summary>
            /// <param name="disposing"></param>
            protected virtual void Dispose(bool disposing)
            {
                if (!isDisposed)
                {
                    // Driver holds no managed resources, so this branch is empty. The library
                    // handle is unmanaged, so it is released on both the Dispose path and the
                    // finalizer path.
                    if (disposing)
                    {
                    }
                }
                FreeLibrary(libHandle);
                isDisposed = true;
            }
            /// <summary>
            /// 
            /// </summary>
            ~Driver()
            {
                Dispose(false);
            }
            #endregion
        }
        /// <summary>
        /// Contains information about the hardware status reported by
        /// the RP1210A driver. An instance of this class is returned by the
        /// <see cref="GetHardwareStatus(uint, ref HardwareStatus, BlockingCall)"/>
        /// API call.
        /// </summary>
        public class HardwareStatus
        {
            // Map to understand the buffer
            private const UInt32 hardwareStatusBufferSize = 16;
            /// <summary>
            /// Layout of the 16-byte status buffer. Byte 0 holds device flags and byte 1 the total
            /// client count. Bytes 2 and 3 hold J1939 flags and client count, and bytes 4 and 5
            /// hold J1708 flags and client count. This class reads none of bytes 6 to 15.
            /// </summary>
            private const Int32 j1939StatusOffset = 2;
            private const Int32 j1939StatusLength = 2;
            private const Int32 j1708StatusOffset = 4;
            private const Int32 j1708StatusLength = 2;
            private byte[] buffer;

            /// <summary>
            /// Structure containing information about the
            /// J1708 status.
            /// </summary>
            public Status J1708;
            /// <summary>
            /// Structure containing information about the
            /// J1939 status
            /// </summary>
            public StatusEx J1939;

            /// <summary>
            /// Use this constructor to create an empty HardwareStatus instance
            /// which is used when making a call to the RP1210A driver.
            /// </summary>
            public HardwareStatus()
            {
                //Create an array
                //and initialize clients and j1939 and j1708 structures
                this.buffer = new byte[hardwareStatusBufferSize];
                // The structs keep a reference to the same array, not a copy, so each property
                // reads whatever the array holds at the moment it is read. A fresh all-zero buffer
                // reads as not located, Unknown location, no clients and every flag false.
                this.J1708 = new Status(this.buffer, j1708StatusOffset, j1708StatusLength);
                this.J1939 = new StatusEx(this.buffer, j1939StatusOffset, j1939StatusLength);

            }

            /// <summary>
            /// Use this constructor to create a HardwareStatus instance using a
            /// byte array returned by the RP1210A driver.
            /// </summary>
            /// <param name="encodedInformation"></param>
            public HardwareStatus(Byte[] encodedInformation)
            {
                //Create an array
                //and initialize clients and j1939 and j1708 structures
                this.buffer = encodedInformation;
                // The array is kept as given. It must have at least 6 bytes, or the J1708
                // properties throw IndexOutOfRangeException.
                this.J1708 = new Status(encodedInformation, j1708StatusOffset, j1708StatusLength);
                this.J1939 = new StatusEx(encodedInformation, j1939StatusOffset, j1939StatusLength);

            }
            /// <summary>
            /// This method helps to use the same HardwareStatus object to avoid constant
            /// object allocation and collection by the Runtime. Use this method only if you're sure
            /// you're not loosing any information. The first instance should be allocated with the
            /// default constructor.
            /// </summary>
            /// <param name="encodedInformation"></param>
            /// <param name="hardwareStatus"></param>
            public static void FromByteArray(Byte[] encodedInformation, ref HardwareStatus hardwareStatus)
            {
                // hardwareStatus must already be non-null, because its fields are overwritten in
                // place. The caller's array is kept by reference, so changing it later changes
                // what the properties return.
                hardwareStatus.buffer = encodedInformation;
                hardwareStatus.J1708 = new Status(encodedInformation, j1708StatusOffset, j1708StatusLength);
                hardwareStatus.J1939 = new StatusEx(encodedInformation, j1939StatusOffset, j1939StatusLength);
            }

            /// <summary>
            /// Gets a string representation of the
            /// hardware status structure.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return string.Format("DeviceLocated:{0} DeviceLocation:{1} NumClients:{2}\nJ1939\nLinkActive:{3} TrafficDetected:{4} BusOff:{5} NumClients:{6}\nJ1708\nLinkActive:{7} TrafficDetected:{8} NumClients:{9}",
                    this.DeviceLocated, this.DeviceLocation, this.NumClients,this.J1939.LinkActive, this.J1939.TrafficDetected,this.J1939.BusOff,this.J1939.NumClients,
                    this.J1708.LinkActive, this.J1708.TrafficDetected,this.J1708.NumClients);
            }

            /// <summary>
            /// Address 0 (First byte in byte array)
            /// </summary>
            public bool DeviceLocated
            {
                get
                {
                    // Bit 0x01 of byte 0 marks the device as located.
                    if ((buffer[0] & 0x01) != 0x01) return false;
                    return true;
                }
            }
            public enum DeviceLocationEnum
            {
                Internal = 0, External = 1, Unknown = 2
            }
            /// <summary>
            /// Address 0 (First byte in byte array)
            /// </summary>
            public DeviceLocationEnum DeviceLocation
            {
                get
                {
                    // Internal wins when both 0x02 and 0x04 are set. Example: 0x07 reads as
                    // located and Internal, 0x05 as located and External, and 0x01 as located and
                    // Unknown.
                    if ((buffer[0] & 0x02) == 0x02) return DeviceLocationEnum.Internal;
                    if ((buffer[0] & 0x04) == 0x04) return DeviceLocationEnum.External;
                    return DeviceLocationEnum.Unknown;
                }            }
            /// <summary>
            /// Address 1 (Second byte in byte array)
            /// </summary>
            public UInt32 NumClients
            {
                // This is the total client count. The per-protocol counts are in byte 3 for J1939
                // and byte 5 for J1708.
                get { return buffer[1]; }
            }
            /// <summary>
            /// Structure to retain the J1939 and J1708 status.
            /// </summary>
            public struct StatusEx
            {
                private Byte[] buffer;
                private Int32 offset;
                private Int32 length;
                public StatusEx(Byte[] encodedStatus, Int32 offset, Int32 length)
                {
                    this.buffer = encodedStatus;
                    this.offset = offset;
                    this.length = length;
                }
                /// <summary>
                /// Get the transport link status for this hardware.
                /// If true, builds to validate that the transport link is active
                /// an after a few seconds are validated as true return to indicate
                /// that the transport link is actyive
                /// </summary>
                public bool LinkActive
                {
                    get
                    {
                        // The flags byte is buffer[2] for J1939 and buffer[4] for J1708. Bit 0x01
                        // means link active, 0x02 means traffic detected, and 0x04 means bus off,
                        // which StatusEx reads only for J1939.
                        if ((buffer[offset + 0] & 0x01) != 0x01) return false;
                        return true;
                    }
                }
                /// <summary>
                /// Get condition shown measrues CAN activity.
                /// </summary>
                public bool TrafficDetected
                {
                    get
                    {
                        if ((buffer[offset + 0] & 0x02) != 0x02)
                            return false;
                        return true;
                    }
                }
                /// <summary>
                /// Check transceiver status.
                /// </summary>
                public bool BusOff
                {
                    get
                    {
                        if ((buffer[offset + 0] & 0x04) != 0x04)
                            return false;
                        return true;
                    }
                }
                /// <summary>
                /// Get the number of active J1939 and J1708 Range: 0-2 and 0-1 respectively
                /// </summary>
                public UInt32 NumClients
                {
                    // The client count is the byte after the flags: buffer[3] for J1939 and
                    // buffer[5] for J1708.
                    get { return buffer[1 + offset]; }
                }
            }
            /// <summary>
            /// Structure to retain the J1939 and J1708 status.
            /// </summary>
            public struct Status
            {
                private Byte[] buffer;
                private Int32 offset;
                private Int32 length;
                public Status(Byte[] encodedStatus, Int32 offset, Int32 length)
                {
                    this.buffer = encodedStatus;
                    this.offset = offset;
                    this.length = length;
                }
                /// <summary>
                /// Get the transport link status for this hardware.
                /// If true, builds to validate that the transport link is active
                /// an after a few seconds are validated as true return to indicate
                /// that the transport link is actyive
                /// </summary>
                public bool LinkActive
                {
                    get
                    {
                        // Same bit as StatusEx.LinkActive, read from buffer[4] for the J1708 view.
                        if ((buffer[offset + 0] & 0x01) != 0x01) return false;
                        return true;
                    }
                }
                /// <summary>
                /// Get condition shown measrues CAN activity.
                /// </summary>
                public bool TrafficDetected
                {
                    get
                    {
                        if ((buffer[offset + 0] & 0x02) != 0x02)
                            return false;
                        return true;
                    }
                }
                /// <summary>
                /// Get the number of active J1939 and J1708 Range: 0-2 and 0-1 respectively
                /// </summary>
                public UInt32 NumClients
                {
                    get { return buffer[1 + offset]; }
                }
            }
        }
        #endregion
        #region RP1210A Constants
        /// <summary>
        /// Blokcing or Non-blocking call.
        /// </summary>
        public enum BlockingCall
        {
            /// <summary>
            /// Sent to the driver as Int16 flags, so the values 0 and 1 must stay as they are.
            /// </summary>
            No = 0, Yes = 1
        }
        /// <summary>
        /// Commands to DPA Don't Touch
        /// </summary>
        public enum Command
        {
            /// <summary>
            /// application hardware reset
            /// </summary>
            ResetDevice = 0,
            /// <summary>
            /// commands to RP1210A
            /// </summary>
            SetAllFiltersToPass = 3,
            /// <summary>
            /// set a J1939 filter
            /// </summary>
            SetJ1939Filter = 4,
            /// <summary>
            /// set a CAN protocol filter
            /// </summary>
            SetCANFilter = 5,
            /// <summary>
            /// set a J1708 filter
            /// </summary>
            SetJ1708Filter = 7,
            /// <summary>
            /// DPA generic driver command (DLL or driver bobbing)
            /// </summary>
            GenericDriverCommand = 14,
            /// <summary>
            /// set to raw mode or raw mode with checksum
            /// </summary>
            SetJ1708Mode = 15,
            /// <summary>
            /// set echo of transmitted message
            /// </summary>
            SetEchoTransmittedMessages = 16,
            /// <summary>
            /// discard all packets & turn off echoing of transmitted messages
            /// </summary>
            SetAllFiltersToDiscard = 17,
            /// <summary>
            /// set the reception of messages to on or off
            /// </summary>
            SetMessageReceive = 18,
            /// <summary>
            /// set your address for use by API's
            /// </summary>
            ProtectJ1939Address = 19
        }
        /// <summary>
        /// Filter flags for the J1939 filter (use this in the filter parameter).
        /// </summary>
        public struct J1939FilterParam
        {
            /// <summary>
            /// Flags combine with OR and are written to the first byte of the filter. Example: Pgn
            /// | SourceAddress gives 5, so the filter matches on PGN and source address.
            /// </summary>
            [Flags]
            public enum Filter
            {
                Pgn = 1,
                Priority = 2,
                SourceAddress = 4,
                DestinationAddress = 8
            }
            public Filter FilterFlag;
            public UInt32 Pgn;
            public UInt32 Priority;
            public UInt32 SourceAddress;
            public UInt32 DestinationAddress;

            public Byte[] ToBytes()
            {
                // Seven-byte layout: flags, PGN in three bytes low byte first, then priority,
                // source address and destination address. Example: Pgn 0x00FEF1 puts 0xF1, 0xFE,
                // 0x00 in bytes 1 to 3. PGN bits above 24 are dropped, and only the low byte of
                // each other field is kept.
                Byte[] bytes = new byte[7];
                bytes[0] = (Byte)FilterFlag;
                bytes[1] = (Byte)(Pgn & 0xFF);
                bytes[2] = (Byte)((Pgn & 0xFF00) >> 8);
                bytes[3] = (Byte)((Pgn & 0x00FF0000) >> 16);
                bytes[4] = (Byte)(Priority);
                bytes[5] = (Byte)(SourceAddress);
                bytes[6] = (Byte)(DestinationAddress);
                return bytes;
            }
        }
        /// <summary>
        /// Clear all previous filters
        /// </summary>
        public enum ClearFilter
        {
            /// <summary>
            /// clear all filters and discards/ignores all data traffic
            /// </summary>
            DiscardAll = 0 /* clear all filters and discards/ignores all data traffic*/,
            /// <summary>
            /// clear all filters and passes/accepts all data traffic
            /// </summary>
            AcceptAll = 1 /* clear all filters and passes/accepts all data traffic*/
        }
        /// <summary>
        /// Enable or disable echoing.
        /// </summary>
        public enum Echo
        {
            /// <summary>
            /// The enum value is sent as the single argument byte, so 0 and 1 must stay as they
            /// are.
            /// </summary>
            Off = 0, On = 1
        }

        /// <summary>
        /// Enable raw mode.
        /// </summary>
        public enum J1708Mode
        {
            /// <summary>
            /// Send any data you want [& the driver does not append any checksum
            /// </summary>
            Raw /* Send any data you want[& the driver does not append any checksum */= 0,
            /// <summary>
            /// Perform mode conversions on your message but not chksum
            /// </summary>
            Converted /* Perform mode conversions on your message but not chksum*/= 1
        }
        /// <summary>
        /// j1708 or j1939.        
        /// </summary>
        public enum Protocol
        {
            /// <summary>
            /// Member names are sent as the protocol string through ToString, so the driver
            /// receives "J1708" or "J1939". Renaming a member changes the connection request.
            /// </summary>
            J1708 = 0, J1939 = 1
        }
        /// <summary>
        /// Allow reception of messages.
        /// </summary>
        public enum Receive
        {
            /// <summary>
            /// The value is sent as the single argument byte of SetMessageReceive.
            /// </summary>
            Off = 0, // RP1210 client application does not want to receive messages
            On = 1 // DPA driver should only transmit this value (ignore what we send) -> RP1210 client application would like to receive messages
        }
        #endregion.
        /// <summary>
        /// 
        /// </summary>
        public const UInt32 MaxApiErrorCode = 255;
        /// <summary>
        /// Each connected client gets a receive buffer of this size, so the first ReadMessage
        /// overload returns at most 1785 bytes.
        /// </summary>
        private const UInt32 maxBufferSize = 1785; //size of the receive buffer allocated for each connected client
        /// <summary>
        /// This also bounds client IDs: the buffer array has slots 0 to 127, and a driver result of
        /// 128 or more is treated as an error code.
        /// </summary>
        private const UInt32 maxNumberOfClients = 128; //represents the number of possible clients that can open a connection.

        private Driver driver;
        /// <summary>
        /// A slot stays null until ClientConnect returns that ID.
        /// </summary>
        Byte[][] buffer = new Byte[maxNumberOfClients][];
        //buffer[0] not used
        /// <summary>
        /// Process the error returned by the API. "0" otherwise.
        /// </summary>
        /// <param name="retVal"></param>
        /// <returns></returns>
        private UInt32 ProcessRP1210AReturnValue(UInt32 retVal)
        {
            // Vendor codes start at 193, the same value as ErrFirstVendorDefinedError. This test
            // must come before the 128 bound, or vendor codes would be sorted into the standard
            // categories. Results widened from a negative Int16 also land here, e.g. -1 arrives as
            // 4294967295.
            if (retVal >= 193) //Unique handling for the API
            {
                throw new VendorDefinedException(retVal, "Vendor defined error. " + GetErrorMessage(retVal));
            }
            // Codes from 128 to 192 are the standard driver errors and are mapped to a typed
            // exception.
            if (retVal >= 128) //If it is one of the 127 api errors (128 is actually the first error code specified by RP1210A)
            {
                NetworkException.ErrorCodeType Error = (NetworkException.ErrorCodeType)retVal;
                // Enum.IsDefined requires a value of the enum's underlying type, which is UInt32
                // for all these enums, hence the cast. Passing an Int32 or a value of another enum
                // type makes IsDefined throw ArgumentException. Each code appears in only one
                // subclass enum, so the order of these checks does not change the result today. If
                // a code is added to two enums, the first match wins, in this order: AddressClaim,
                // InternalError, Argument, Hardware, ResourceUnavailable, InvalidOperation.
                if (System.Enum.IsDefined(typeof(RP1210A.AddressClaimException.ErrorCodeType), (UInt32)Error))
                {
                    throw new AddressClaimException((RP1210A.AddressClaimException.ErrorCodeType)Error,
                        "Address claim error. " + GetErrorMessage((UInt32)Error));
                }
                if (System.Enum.IsDefined(typeof(RP1210A.InternalErrorException.ErrorCodeType), (UInt32)Error))
                {
                    throw new InternalErrorException((RP1210A.InternalErrorException.ErrorCodeType)Error,
                        "Hardware error. " + GetErrorMessage((UInt32)Error));
                }
                if (System.Enum.IsDefined(typeof(RP1210A.ArgumentException.ErrorCodeType), (UInt32)Error))
                {
                    throw new ArgumentException((RP1210A.ArgumentException.ErrorCodeType)Error,
                        "Invalid arguments passed to the RP1210A ClientConnect API. " + GetErrorMessage((UInt32)Error));
                }
                if (System.Enum.IsDefined(typeof(RP1210A.HardwareException.ErrorCodeType), (UInt32)Error))
                {
                    throw new HardwareException((RP1210A.HardwareException.ErrorCodeType)Error,
                        "Hardware error. " + GetErrorMessage((UInt32)Error));
                }
                if (System.Enum.IsDefined(typeof(RP1210A.ResourceUnavailableException.ErrorCodeType), (UInt32)Error))
                {
                    throw new ResourceUnavailableException((RP1210A.ResourceUnavailableException.ErrorCodeType)Error,
                        "Resource unavailable. " + GetErrorMessage((UInt32)Error));
                }
                if (System.Enum.IsDefined(typeof(RP1210A.InvalidOperationException.ErrorCodeType), (UInt32)Error))
                {
                    throw new InvalidOperationException((RP1210A.InvalidOperationException.ErrorCodeType)Error,
                        "Invalid operation. " + GetErrorMessage((UInt32)Error));
                }
                // Codes from 128 to 192 that no subclass enum lists end up here. Examples are 145
                // (ErrTxMessageStatus) and 154 (ErrCodeNotFound), and also a value such as 170
                // that no enum names, whose ErrorCode then prints as a bare number.
                throw new NetworkException(Error, "RP1210A Error(). " + GetErrorMessage((UInt32)Error));
            }
            // Values below 128 are not errors and are returned unchanged: a client ID, a byte
            // count or a success code, depending on the call.
            return retVal;
        }

        /// <summary>
        /// Holds one wrapper per lowercased DLL name for the life of the process.
        /// </summary>
        static SortedList<String,RP1210A> wrappers=new SortedList<string,RP1210A>();
        /// <summary>
        /// Use this method to return an instance of the RP1210A class.
        /// </summary>
        /// <param name="dllName">Full path to the RP1210A DLL</param>
        /// <returns>Instance to an RP1210A DLL.</returns>
        public static RP1210A GetInstance(String dllName)
        {
            // The null test comes first, because ToLower on null throws NullReferenceException
            // before any lookup.
            if (dllName == null) throw new DriverNotLoadedException(DriverNotLoadedException.ErrorCodeType.ErrArgumentNull, "The 'dllName' parameter to RP1210A.GetInstance is null", new ArgumentNullException("The 'dllName' parameter to RP1210A.GetInstance is null"));
            // Keys are lowercased, so names that differ only in case share one RP1210A and one
            // loaded driver. Only the first request for a name, or the first after its instance
            // was disposed, creates an instance and calls LoadLibrary.
            if (!wrappers.ContainsKey(dllName.ToLower()) || wrappers[dllName.ToLower()].isDisposed)
            {
                wrappers[dllName.ToLower()] = new RP1210A(dllName);
            }
            return wrappers[dllName.ToLower()];
        }
        /// <summary>
        /// 
        /// </summary>
        protected RP1210A()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dllName"></param>
        protected RP1210A(String dllName)
        {
            driver = new Driver(dllName);
        }
        /// <summary>
        /// This lock serializes connect, disconnect and hardware status calls on this instance.
        /// Reads, sends and commands do not take it.
        /// </summary>
        object openCloseLock=new object();
        uint openCloseCount = 0;
        /// <summary>
        /// Connect to RP1210A after specifying the various connection parameters.
        /// </summary>
        /// <param name="deviceID"> RP1210A device identifier. This is the field used to specify applicable additional drivers and hardware.</param>
        /// <param name="protocol">This can be set to either J1939 or J1708.</param>
        /// <param name="txBufferSize">This is the size of the transmit buffer</param>
        /// <param name="rxBufferSize">This is the size of the recieve buffer</param>
        /// <param name="IsAppPacketizingMessage">if true, the application must breakup packets larger than 8 bytes</param>
        /// <returns>Client ID or an exception</returns>
        public UInt32 ClientConnect(UInt32 deviceID, Protocol protocol, UInt32 txBufferSize, UInt32 rxBufferSize, bool IsAppPacketizingMessage)
        {
            UInt32 ReturnVal;
            lock (openCloseLock)
            {
                // No window handle is passed, and packetizing is passed as 1 or 0. deviceID is cut
                // to Int16 and the buffer sizes to Int32, so a deviceID above 32767 wraps.
                ReturnVal = (UInt32)driver.ClientConnect(IntPtr.Zero, (Int16)deviceID, protocol.ToString(), (Int32)txBufferSize, (Int32)rxBufferSize, (Int16)(IsAppPacketizingMessage ? 1 : 0));

                // The driver returns either a client ID or an error code of 128 or more, and
                // buffer has exactly 128 slots. This one test therefore both keeps the index in
                // range and skips error results. A negative Int16 result widens to a value far
                // above 127 and is skipped as well. Example: a result of 3 gives buffer[3] a fresh
                // 1785-byte array, while a result of 134 allocates nothing and the next line
                // throws ArgumentException with ErrInvalidDevice.
                if (ReturnVal < buffer.Length)
                {
                    buffer[ReturnVal] = new Byte[maxBufferSize];
                }
                // This throws for every error result, so openCloseCount and the log line below
                // count only connects that succeeded.
                ProcessRP1210AReturnValue(ReturnVal);
                openCloseCount++;
                Utils.Log(LogCategory.FaultModel_NetworkCommunication, "ClientConnect called: clientID:{0} openCloseCount:{1}", ReturnVal, openCloseCount);
            }
            return (ReturnVal);
        }
        /// <summary>
        /// Close a connection to the client device
        /// </summary>
        /// <param name="clientId">Client ID obtained from ClientConnect call</param>
        public void ClientDisconnect(UInt32 clientId)
        {
            UInt32 ReturnVal;
            lock (openCloseLock)
            {
                // The client ID crosses as Int16.
                ReturnVal = (UInt32)driver.ClientDisconnect((Int16)clientId);
                // This throws on error, so openCloseCount drops only after a disconnect that
                // succeeded.
                ProcessRP1210AReturnValue(ReturnVal);
                openCloseCount--;
                Utils.Log(LogCategory.FaultModel_NetworkCommunication, "ClientDisconnect called: clientID:{0} openCloseCount:{1}", clientId, openCloseCount);
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="message"></param>
        /// <param name="blockOnRead"></param>
        /// <returns></returns>
        public UInt32 ReadMessage(UInt32 clientId, out Byte[] message, BlockingCall blockOnRead)
        {
            // Precondition: clientId came from ClientConnect on this same instance, so
            // buffer[clientId] holds its 1785-byte array. For any other ID below 128 the slot is
            // null, and an ID of 128 or more is outside the array.
            Int32 ReturnVal = driver.ReadMessage((Int16)clientId, buffer[clientId], (Int16)buffer[clientId].Length, (Int16)blockOnRead);
            // A zero result throws ZeroBytesReadException with code None. The overload that takes
            // a caller buffer returns 0 for the same result instead.
            if (ReturnVal == 0)
            {
                ZeroBytesReadException.ErrorCodeType Error = ZeroBytesReadException.ErrorCodeType.None;
                throw new ZeroBytesReadException(Error, "Zero bytes read from the network");
            }
            if (ReturnVal > 0)
            {
                // Only the ReturnVal bytes the driver filled are copied, so the caller gets an
                // array of exact length. Example: a 12-byte frame yields message.Length 12, not
                // 1785.
                message = new Byte[ReturnVal];
                lock (buffer[clientId])
                {
                    Array.Copy(buffer[clientId], message, ReturnVal);
                }
                return (UInt32)ReturnVal;
            }
            message = null;
            // The driver reports a failed read as the negated error code, and negating it restores
            // the code. Example: -141 becomes 141 and raises ArgumentException with
            // ErrMessageTooLong. ReturnVal is negative here, so the value passed is at least 1.
            // Codes of 128 or more throw, and anything below 128 is returned unchanged.
            return ProcessRP1210AReturnValue((UInt32)(-ReturnVal));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="message"></param>
        /// <param name="bytesRead"></param>
        /// <param name="blockOnRead"></param>
        /// <returns></returns>
        public UInt32 ReadMessage(UInt32 clientId, ref Byte[] message, out UInt32 bytesRead, BlockingCall blockOnRead)
        {
            if (message == null)
            {
                throw new ArgumentNullException("Paramerter message is null");
            }
            // The driver writes straight into the caller's array, and message.Length caps the
            // read. The array is not trimmed, so only its first bytesRead bytes hold the message.
            Int32 ReturnVal = driver.ReadMessage((Int16)clientId, message, (Int16)message.Length, (Int16)blockOnRead);

            if (ReturnVal > 0)
            {
                bytesRead = (UInt32)ReturnVal;
                return (UInt32)ReturnVal;
            }
            // A zero result goes to ProcessRP1210AReturnValue as 0, which returns 0 without
            // throwing.
            bytesRead = 0;
            return ProcessRP1210AReturnValue((UInt32)(-ReturnVal));
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="message"></param>
        /// <param name="blockOnSend"></param>
        /// <returns></returns>
        public UInt32 SendMessage(UInt32 clientId, Byte[] message, BlockingCall blockOnSend)
        {
            // message must be non-null, because its Length is read before the call. Transmit
            // notification is always off, so no transmit status is requested. A negative Int16
            // result widens to a value above 193 and is reported as vendor-defined.
            UInt32 ReturnVal = (UInt32)driver.SendMessage((Int16)clientId, message, (Int16)message.Length, 0 /* 0 means don't notify on message status */, (Int16)blockOnSend);
            return ProcessRP1210AReturnValue(ReturnVal);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="commandNumber"></param>
        /// <param name="commandArgs"></param>
        /// <returns></returns>
        public UInt32 SendCommand(UInt32 clientId, Command commandNumber, Byte[] commandArgs)
        {
            // commandArgs must be non-null. Commands without arguments pass an empty array, as
            // ResetDevice and ClearFilters do. The Command value is passed unchanged as the
            // driver's command number, so its members must not be renumbered.
            UInt32 ReturnVal = (UInt32)driver.SendCommand((Int16)commandNumber, (Int16)clientId, commandArgs, (Int16)commandArgs.Length);
            return ProcessRP1210AReturnValue(ReturnVal);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="hardwareStatusBuffer"></param>
        /// <param name="blockOnRequest"></param>
        /// <returns></returns>
        public UInt32 GetHardwareStatus(UInt32 clientId, out Byte[] hardwareStatusBuffer, BlockingCall blockOnRequest)
        {
            // The size is fixed at 16 bytes to match the layout HardwareStatus reads.
            hardwareStatusBuffer = new Byte[16];
            UInt32 ReturnVal;
            lock (openCloseLock)
            {
                ReturnVal = (UInt32)driver.GetHardwareStatus((Int16)clientId, hardwareStatusBuffer, (Int16)hardwareStatusBuffer.Length, (Int16)blockOnRequest);
            }
            return ProcessRP1210AReturnValue(ReturnVal);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="hardwareStatusBuffer"></param>
        /// <param name="hardwareStatusBufferSize"></param>
        /// <param name="blockOnRequest"></param>
        /// <returns></returns>
        public UInt32 GetHardwareStatus(UInt32 clientId, ref Byte[] hardwareStatusBuffer, UInt32 hardwareStatusBufferSize, BlockingCall blockOnRequest)
        {
            UInt32 ReturnVal;
            lock (openCloseLock)
            {
                // The driver may write up to hardwareStatusBufferSize bytes into the array, so
                // that size must not exceed hardwareStatusBuffer.Length.
                ReturnVal = (UInt32)driver.GetHardwareStatus((Int16)clientId, hardwareStatusBuffer, (Int16)hardwareStatusBufferSize, (Int16)blockOnRequest);
            }
            return ProcessRP1210AReturnValue(ReturnVal);
        }
        /// <summary>
        /// Get a textual message of the the error message returned by an RP1210A API call.
        /// </summary>
        /// <param name="errorCode">A valid error returned by an RP1210A API call </param>
        /// <returns>A string message describing the error</returns>
        public String GetErrorMessage(UInt32 errorCode)
        {
            StringBuilder Description = new StringBuilder(1024);
            // Codes above 32767 wrap when cast to Int16, e.g. 4294967295 becomes -1.
            driver.GetErrorMsg((Int16)errorCode, Description);
            return Description.ToString();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public VersionInfo ReadVersion()
        {
            Byte[] dllMajorVersion = new Byte[1];
            Byte[] dllMinorVersion = new Byte[1];
            Byte[] apiMajorVersion = new Byte[1];
            Byte[] apiMinorVersion = new Byte[1];
            driver.ReadVersion(dllMajorVersion, dllMinorVersion, apiMajorVersion, apiMinorVersion);
            // Each byte becomes the character with that code. A byte 0x33 gives "3", while a byte
            // 3 gives the control character U+0003.
            return new VersionInfo(((char)dllMajorVersion[0]).ToString(), ((char)dllMinorVersion[0]).ToString(), ((char)apiMajorVersion[0]).ToString(), ((char)apiMinorVersion[0]).ToString());
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="status"></param>
        /// <param name="blockOnRequest"></param>
        /// <returns></returns>
        public UInt32 GetHardwareStatus(UInt32 clientId, ref HardwareStatus status, BlockingCall blockOnRequest)
        {
            Byte[] hardwareStatusBuffer;
            // If the driver reports an error this throws before decoding, and status keeps its
            // previous contents.
            UInt32 ReturnVal = GetHardwareStatus(clientId, out hardwareStatusBuffer, blockOnRequest);
            HardwareStatus.FromByteArray(hardwareStatusBuffer, ref status);
            return ReturnVal;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <returns></returns>
        public UInt32 ResetDevice(UInt32 clientId)
        {
            return SendCommand(clientId, Command.ResetDevice, new Byte[] { });
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="clearFilter"></param>
        /// <returns></returns>
        public UInt32 ClearFilters(UInt32 clientId, ClearFilter clearFilter)
        {
            // The log line is written before the command, so it also appears when SendCommand
            // throws.
            Utils.Log(LogCategory.FaultModel_NetworkCommunication, "Filters cleared to: " + clearFilter.ToString());
            if (clearFilter == ClearFilter.AcceptAll)
            {
                return SendCommand(clientId, Command.SetAllFiltersToPass, new Byte[] { });
            }
            else if (clearFilter == ClearFilter.DiscardAll)
            {
                return SendCommand(clientId, Command.SetAllFiltersToDiscard, new Byte[] { });
            }
            // This is reached only for a value outside the two members, e.g. a cast
            // (ClearFilter)5.
            throw new Exception("Unreachable code executed!");
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public UInt32 AddMatchFilter(UInt32 clientId, J1939FilterParam filter)
        {
            // Sends the seven-byte layout built by J1939FilterParam.ToBytes.
            return SendCommand(clientId, Command.SetJ1939Filter, filter.ToBytes());
        }
        public UInt32 AddMatchFilter(UInt32 clientId, UInt32 mid)
        {
            // Only the low byte of mid is sent, e.g. 0x1AC sends 0xAC.
            return SendCommand(clientId, Command.SetJ1708Filter, new Byte[]{(Byte)mid});
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public UInt32 SetJ1708Mode(UInt32 clientId, J1708Mode mode)
        {
            // The enum value is sent as a single argument byte. The same holds for SetEcho and
            // SetMessageReceive below, so the values of J1708Mode, Echo and Receive must match
            // what the driver expects.
            return SendCommand(clientId, Command.SetJ1708Mode, new Byte[] { (Byte)mode });
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public UInt32 SetEcho(UInt32 clientId, Echo mode)
        {
            return SendCommand(clientId, Command.SetEchoTransmittedMessages, new Byte[] { (Byte)mode });
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public UInt32 SetMessageReceive(UInt32 clientId, Receive mode)
        {
            return SendCommand(clientId, Command.SetMessageReceive, new Byte[] { (Byte)mode });
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="clientId"></param>
        /// <param name="address"></param>
        /// <param name="j1939Name"></param>
        /// <param name="blockOnRequest"></param>
        /// <returns></returns>
        public UInt32 ProtectJ1939Address(UInt32 clientId, UInt32 address, Byte[] j1939Name, BlockingCall blockOnRequest)
        {
            // Ten-byte argument: source address, eight-byte NAME, then claim type. Only the low
            // byte of address is kept. j1939Name must hold at least 8 bytes, or Array.Copy throws
            // ArgumentException, and bytes past the eighth are ignored. BlockingCall.Yes sends
            // claim type 0 and No sends 2.
            Byte[] Buffer = new Byte[10];
            //(J1939_SourceAddress/0xEE)
            Buffer[0] = (Byte)address;
            //(8 Byte NAME, MSB first)
            Array.Copy(j1939Name, 0, Buffer, 1, 8);
            //(PROTECT J1939 ADDRESS CLAIM TYPE)
            Buffer[9] = (Byte)(blockOnRequest == BlockingCall.Yes ? 0 : 2);
            return SendCommand(clientId, Command.ProtectJ1939Address, Buffer);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool isDisposed = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    // The driver is disposed only on the explicit path. On the finalizer path,
                    // Driver's own finalizer frees the library.
                    driver.Dispose();
                }
            }
            isDisposed = true;
        }
        ~RP1210A()
        {
            Dispose(false);
        }
    }
}
