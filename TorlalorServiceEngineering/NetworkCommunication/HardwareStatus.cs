/*
 * Mutable holder for an adapter's reported state: whether and where the device was found, how many
 * clients use it, and link, traffic and bus-off flags. Values come in through the full constructor
 * or the setters and are read through IHardwareStatus; nothing here checks or derives them.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    internal class HardwareStatus : IHardwareStatus
    {
        private bool deviceLocated;
        private DeviceLocationEnum deviceLocation;
        private uint numClients;
        private bool linkActive;
        private bool trafficDetected;
        private bool busOff;

        /// <summary>
        /// The default instance describes an adapter not yet found: location Unknown, no clients
        /// and every flag false.
        /// </summary>
        public HardwareStatus()
        {
            deviceLocated = false;
            deviceLocation = DeviceLocationEnum.Unknown;
            numClients = 0;
            linkActive = false;
            trafficDetected = false;
            busOff = false;
        }

        /// <summary>
        /// Copies each argument unchanged; no combination of flags is rejected.
        /// </summary>
        public HardwareStatus(
            bool deviceLocated,
            DeviceLocationEnum deviceLocation,
            uint numClients,
            bool linkActive,
            bool trafficDetected,
            bool busOff)
        {
            this.deviceLocated = deviceLocated;
            this.deviceLocation = deviceLocation;
            this.numClients = numClients;
            this.linkActive = linkActive;
            this.trafficDetected = trafficDetected;
            this.busOff = busOff;
        }

        public bool DeviceLocated
        {
            get { return deviceLocated; }
            set { deviceLocated = value; }
        }

        public DeviceLocationEnum DeviceLocation
        {
            get { return deviceLocation; }
            set { deviceLocation = value; }
        }

        public uint NumClients
        {
            get { return numClients; }
            set { numClients = value; }
        }

        public bool LinkActive
        {
            get { return linkActive; }
            set { linkActive = value; }
        }

        public bool TrafficDetected
        {
            get { return trafficDetected; }
            set { trafficDetected = value; }
        }

        public bool BusOff
        {
            get { return busOff; }
            set { busOff = value; }
        }
    }
}
