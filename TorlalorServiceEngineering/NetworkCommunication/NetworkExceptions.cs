/*
 * Declares a family of network exceptions rooted at NetworkException, itself an
 * ApplicationException. Each subclass only forwards the usual three constructor forms to its base
 * and adds no state, so the type name alone tells which failure happened. Catching
 * NetworkException catches every one of them, but not FaultComponentException, PCLExceptions or
 * WrapperDLExceptions, which derive straight from ApplicationException.
 */
using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    #region NetworkException
    /// <summary>
    /// Common base for the nine types below; handlers that do not care which network failure
    /// occurred can catch this one type.
    /// </summary>
    public class NetworkException : ApplicationException
    {
        public NetworkException()
        {

        }

        public NetworkException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// The inner exception form keeps the underlying error reachable through InnerException
        /// instead of losing its stack trace.
        /// </summary>
        public NetworkException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion

    #region SourceAddressInUseException
    /// <summary>
    /// Thrown when another device already has the specified SA.
    /// </summary>
    class SourceAddressInUseException : NetworkException
    {
        /// <summary>
        /// This class has no access modifier, so it is internal: code outside this assembly sees it
        /// only as a NetworkException, while its constructors are public within the assembly.
        /// </summary>
        public SourceAddressInUseException()
        {

        }

        public SourceAddressInUseException(string message)
            : base(message)
        {

        }

        public SourceAddressInUseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    #endregion

    #region AddressClaimException
    /// <summary>
    /// Thrown when another device attempts to claim our SA and wins
    /// the challenge.
    /// </summary>
    class AddressClaimException : NetworkException
    {
        /// <summary>
        /// Internal like SourceAddressInUseException, so outside this assembly a handler must catch
        /// NetworkException to see it.
        /// </summary>
        public AddressClaimException()
        {

        }

        public AddressClaimException(string message)
            : base(message)
        {

        }

        public AddressClaimException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion

    #region FatalNetworkException
    /// <summary>
    /// Carries no extra data; any special treatment of a fatal failure must come from a catch
    /// clause that names this type, placed before any catch for NetworkException as C# requires.
    /// </summary>
    public class FatalNetworkException : NetworkException
    {
        public FatalNetworkException()
        {

        }

        public FatalNetworkException(string message)
            : base(message)
        {

        }

        public FatalNetworkException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion

    #region InvalidAdapterException
    /// <summary>
    /// InvalidAdapterException, InvalidNetworkException and InvalidDriverException share this same
    /// shape and are not derived from one another, so catching one does not catch the others.
    /// </summary>
    public class InvalidAdapterException : NetworkException
    {
        public InvalidAdapterException()
        {

        }

        public InvalidAdapterException(string message)
            : base(message)
        {

        }

        public InvalidAdapterException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    #endregion

    #region InvalidNetworkException
    public class InvalidNetworkException : NetworkException
    {
        public InvalidNetworkException()
        {

        }

        public InvalidNetworkException(string message)
            : base(message)
        {

        }

        public InvalidNetworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    #endregion

    #region InvalidDriverException
    public class InvalidDriverException : NetworkException
    {
        public InvalidDriverException()
        {

        }

        public InvalidDriverException(string message)
            : base(message)
        {

        }

        public InvalidDriverException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    #endregion

    #region DetectionAbortedException
    /// <summary>
    /// DetectionAbortedException and DetectionTimedOutException are siblings under NetworkException
    /// with no common detection base, so code handling both must catch each or catch
    /// NetworkException.
    /// </summary>
    public class DetectionAbortedException : NetworkException
    {
        public DetectionAbortedException()
        {
        }

        public DetectionAbortedException(string message)
            : base(message)
        {
        }

        public DetectionAbortedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
    #endregion

    #region DetectionTimedOutException
    public class DetectionTimedOutException : NetworkException
    {
        public DetectionTimedOutException()
        {

        }

        public DetectionTimedOutException(string message)
            : base(message)
        {

        }

        public DetectionTimedOutException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion

    #region ConnectionNotAllowed
    /// <summary>
    /// Same three constructors as its siblings; the parameterless one leaves Message to the default
    /// text supplied by the base exception classes.
    /// </summary>
    public class ConnectionNotAllowedException : NetworkException
    {
        public ConnectionNotAllowedException()
        {

        }

        public ConnectionNotAllowedException(string message)
            : base(message)
        {

        }

        public ConnectionNotAllowedException(string message, Exception innerException)
            : base(message, innerException)
        {

        }
    }
    #endregion
}
