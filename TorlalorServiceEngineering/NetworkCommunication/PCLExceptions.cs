/*
 * Declares one exception type derived directly from ApplicationException, outside the
 * NetworkException family, so a catch for NetworkException does not catch it.
 */
using System;


namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    #region Pcl Exceptions
    public class PCLExceptions : ApplicationException
    {
        public PCLExceptions()
        {

        }

        public PCLExceptions(string message)
            : base(message)
        {

        }

        public PCLExceptions(string message, Exception innerException)
            : base(message, innerException)
        {

        }

    }

  #endregion
}
