using System;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    // converts RP12AO exceptions into our exception hierarchy
    public static class ExceptionConverter
    {
        /// <summary>
        /// Returns null when the adapter reports no error, so callers must check for null before
        /// throwing.
        /// </summary>
        public static NetworkException ToNetworkException(string msg, RP1210A.NetworkException ex)
        {
            NetworkException netException = null;

            // no error
            if (ex.ErrorCode == RP1210A.NetworkException.ErrorCodeType.None)
            {
                netException = null;
            }

            // internal use only means we messed up parameters, e.g. null messages
            else if (ex is RP1210A.AddressClaimException ||
                ex is RP1210A.ArgumentException ||
                ex is RP1210A.InvalidOperationException
                )
            {
                netException = new NetworkException(msg, ex);
            }

            // the impl was given a valid but bad GUID which is related to registry settings,
            // or caller passed valid (but bad?) parameters to RP1210A
            else if (ex is RP1210A.ResourceUnavailableException)
            {
                // Only a refused connection gets its own type; any other resource error stays a
                // plain NetworkException.
                if (ex.ErrorCode == RP1210A.NetworkException.ErrorCodeType.ErrConnectNotAllowed)
                {
                    netException = new ConnectionNotAllowedException(msg, ex);
                }
                else
                {
                    netException = new NetworkException(msg, ex);
                }
            }

            // the impl cannot communicate with the adapter
            else if (ex is RP1210A.HardwareException)
            {
                RP1210A.HardwareException hwEx = (RP1210A.HardwareException)ex;
                // Hardware errors other than bus off or not responding stay a plain NetworkException.
                if (hwEx.ErrorCode == RP1210A.HardwareException.ErrorCodeType.ErrBusOff)
                {
                    netException = new InvalidNetworkException(msg, ex);
                }
                
                // if they dont get a response from the dongle, or the bus is off, then
                // there's not much more we can do
                else if (hwEx.ErrorCode == RP1210A.HardwareException.ErrorCodeType.ErrHardwareNotResponding)
                {
                    netException = new InvalidAdapterException(msg, ex);
                }
                else
                {
                    netException = new NetworkException(msg, ex);
                }
            }

            // RP1210 specific things we have to handle that we might be able to recover from
            else if (ex is RP1210A.InternalErrorException)
            {
                RP1210A.InternalErrorException ieEx = (RP1210A.InternalErrorException)ex;
                // Priority and send failures may be retried, so they stay plain NetworkException;
                // every other internal error is treated as fatal.
                if (ieEx.ErrorCode == RP1210A.InternalErrorException.ErrorCodeType.ErrCannotSetPriority ||
                   ieEx.ErrorCode == RP1210A.InternalErrorException.ErrorCodeType.ErrMessageNotSent
                    )
                {
                    netException = new NetworkException(msg, ex);
                }
                // these might be unrecoverable...
                else
                {
                    netException = new FatalNetworkException(msg, ex);
                }
            }

            // impl can't find proper driver
            else if (ex is RP1210A.DriverNotLoadedException)
            {
                netException = new InvalidDriverException(msg, ex);
            }

            // catch all; we didn't know a specific subtype
            else if (ex != null)
            {
                netException = new NetworkException(msg, ex);
            }

            return netException;
        }
    }
}
