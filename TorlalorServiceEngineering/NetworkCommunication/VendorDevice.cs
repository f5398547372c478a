/*
 * Holds one adapter device's ID, name, description, protocols and owning vendor, as built by
 * Vendor from its INI file or copied from another IVendorDevice. GetHardwareVersion opens a
 * temporary RP1210 client on the first supported protocol, reads the hardware status bytes and
 * wraps them in a version object. It disconnects that client whether or not the read succeeds.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	using System;

    /// <summary>
    /// Base device definition.
    /// </summary>
    public class VendorDevice : IVendorDevice
    {
        #region Fields

        protected uint            deviceID;
        protected string          deviceName;
        protected string          deviceDescription;
        protected NetworkProtocol[] supportedProtocols;
        protected IVendor         vendor;
        protected IniFileReader   reader;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// C'tor
        /// </summary>
        public VendorDevice(uint deviceID, string deviceName, string deviceDescription, NetworkProtocol[] supportedProtocols, IVendor vendor)
        {
            this.deviceID        = deviceID;
            this.deviceName        = deviceName;
            this.deviceDescription = deviceDescription;
            // The array is stored by reference without copying, so the copy constructor shares it
            // with the source device.
            this.supportedProtocols     = supportedProtocols;
            this.vendor            = vendor;
            this.reader            = new IniFileReader( );
        }

        /// <summary>
        /// Copy c'tor
        /// </summary>
        public VendorDevice(IVendorDevice device)
            : this (device.DeviceID, device.DeviceName, device.DeviceDescription, device.SupportedProtocols, device.Vendor)
        {
        }

        #endregion

        #region IVendorDevice implementation

        /// <see cref="IVendorDevice"/>
        public uint DeviceID
        {
            get { return this.deviceID; }
        }

        /// <see cref="IVendorDevice"/>
        public string DeviceName
        {
            get { return this.deviceName; }
        }

        /// <see cref="IVendorDevice"/>
        public string DeviceDescription
        {
            get { return this.deviceDescription; }
        }

        /// <see cref="IVendorDevice"/>
        public NetworkProtocol[] SupportedProtocols
        {
            get { return this.supportedProtocols; }
        }

        /// <see cref="IVendorDevice"/>
        public IHardwareVersion GetHardwareVersion( )
        {
            RP1210A RP1210 = RP1210A.GetInstance( this.vendor.DLLFileName );
            // Nullable so the finally block can tell whether ClientConnect succeeded; if
            // ClientConnect threw, there is no client to disconnect.
            uint? clientID  = null;

            try
            {
                // The cast keeps the numeric value, so J1708 (0) and J1939 (1) map to whichever
                // RP1210A.Protocol members hold those values.
                clientID =  RP1210.ClientConnect( this.DeviceID, (RP1210A.Protocol)this.SupportedProtocols[ 0 ], 0, 0, false );

                Byte[] version;
                // Passes BlockingCall.No and hands the returned status bytes to
                // TorlalorAdapterVersionFinder.
                RP1210.GetHardwareStatus( clientID.Value, out version, RP1210A.BlockingCall.No );

                // The finally block still runs after this return, so the client is disconnected
                // before the caller receives the version.
                return new TorlalorAdapterVersionFinder( version );
            }
            catch ( RP1210A.NetworkException ne )
            {
                Utils.Log( LogCategory.FaultModel_NetworkCommunication, ne );
                // Only RP1210A.NetworkException is logged and converted; any other exception
                // propagates unchanged, still after the disconnect in finally.
                throw ExceptionConverter.ToNetworkException( "Exceptpion caught while querying adapter version.", ne );
            }
            finally
            {
                // cleanup
                if ( clientID.HasValue == true )
                {
                    RP1210.ClientDisconnect( clientID.Value );
                }
            }
        }

        /// <see cref="IVendorDevice"/>
        public IVendor Vendor
        {
            get { return this.vendor; }
        }

        #endregion
    }
}
