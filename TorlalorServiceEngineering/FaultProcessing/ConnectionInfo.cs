/*
 * Bundles the settings for one connection (an ECU address, a device ID, a driver prefix, a
 * read-message timeout, a retry count and a reset event) into an object that the constructor fills
 * once and that is read afterwards through getters only.
 */
using System.Threading;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    class ConnectionInfo
    {
        private int ecuAddress;

        private int deviceID;

        private string driverPrefix;

        private int pclReadMessageTimeout;

        private int pclRetryCount;

        /// <summary>
        /// This is the caller's own event instance, not a copy, so signals on it are shared with
        /// whoever else holds it.
        /// </summary>
        private ManualResetEvent manualEvent;

        /// <summary>
        /// No argument is checked, so a null prefix or event, or a zero or negative count, is
        /// stored and returned as given.
        /// </summary>
        public ConnectionInfo(
           int ecuAddress,
           int deviceID,
           string driverPrefix,
           int pclReadMessageTimeout,
           int pclRetryCount,
           ManualResetEvent manualEvent
            )
        {
            this.ecuAddress = ecuAddress;
            this.deviceID = deviceID;
            this.driverPrefix = driverPrefix;
            this.pclReadMessageTimeout = pclReadMessageTimeout;
            this.pclRetryCount = pclRetryCount;
            this.manualEvent = manualEvent;
        }

        public int EcuAddress
        {
            get
            {
                return this.ecuAddress;
            }
        }

        public int DeviceID
        {
            get
            {
                return this.deviceID;
            }
        }

        public string DriverPrefix
        {
            get
            {
                return this.driverPrefix;
            }
        }

        public int PclReadMessageTimeout
        {
            get
            {
                return this.pclReadMessageTimeout;
            }
        }

        public int PclRetryCount
        {
            get
            {
                return this.pclRetryCount;
            }
        }

        public ManualResetEvent ManualEvent
        {
            get
            {
                return this.manualEvent;
            }
        }

    }
}
