namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    ///  Utility class for finding the hardware and firmware version numbers of the INLC and INCAL adapters.
    /// </summary>
    public class TorlalorAdapterVersionFinder : IHardwareVersion
    {
        /// <summary>
        /// Bytes 10 and 11 of the status array must hold 10 and 200, or the adapter is rejected.
        /// </summary>
        const uint torlalorIdentifierMajor = 10;
        const uint torlalorIdentifierMinor = 200;
        private byte[] encodedStatus;

        /// <summary>
        /// Creates a TorlalorAdapterVersionFinder object with the specified JStat byte array.
        /// </summary>
        /// <param name="encodedStatus"></param>
        public TorlalorAdapterVersionFinder(byte[] encodedStatus)
        {
            // The array must hold at least 16 bytes, or the version getters will throw
            // IndexOutOfRange.
            this.encodedStatus = encodedStatus;

            // check to make sure that we're dealing with valid torlalor adapter (ie inlc or incal)
            if (encodedStatus[(int)Offset.TorlalorIdentifier] != torlalorIdentifierMajor ||
                 encodedStatus[(int)Offset.TorlalorIdentifier + 1] != torlalorIdentifierMinor)
            {
                throw new InvalidAdapterException("Cannot retrieve hardware information for non Torlalor adapters");
            }
        }

        /// <summary>
        /// returns the major firmware number of the INCAL adapter
        /// </summary>
        public uint FirmwareMajor
        {
            get { return encodedStatus[(int)Offset.FirmwareVersionMajor]; }
        }
        /// <summary>
        /// returns the minor firmware number of the adapter
        /// </summary>
        public uint FirmwareMinor
        {
            get { return encodedStatus[(int)Offset.FirmwareVersionMinor]; }
        }
        /// <summary>
        /// returns the major hardware number of the INCAL adapter
        /// </summary>
        public uint HardwareMajor
        {
            get { return encodedStatus[(int)Offset.HardwareVersionMajor]; }
        }
        /// <summary>
        /// returns the minor hardware number of the INCAL adapter
        /// </summary>
        public uint HardwareMinor
        {
            get { return encodedStatus[(int)Offset.HardwareVersionMinor]; }
        }

        /// <summary>
        /// Layout: identifier at 10 and 11, firmware major and minor at 12 and 13, hardware major
        /// and minor at 14 and 15.
        /// </summary>
        private enum Offset : int
        {
            TorlalorIdentifier = 10,
            FirmwareVersionMajor = TorlalorIdentifier + 2,
            FirmwareVersionMinor = FirmwareVersionMajor + 1,
            HardwareVersionMajor = FirmwareVersionMinor + 1,
            HardwareVersionMinor = HardwareVersionMajor + 1,
        };

        enum Size : int
        {
            TorlalorIdentifier = 2,
        };
    }
}
