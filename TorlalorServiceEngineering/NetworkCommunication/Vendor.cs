/*
 * Builds a vendor description from that vendor's INI file in the Windows directory. The
 * constructor derives the DLL and INI names from the vendor name, reads the display name and
 * timestamp weight, then the protocol sections and last the device sections. That order matters
 * because each device is given the protocols whose ID lists, collected while reading the protocol
 * sections, contain that device's ID. The Version property is not cached and asks the RP1210A
 * wrapper again on every read.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	using System;
	using System.IO;
    using System.Linq;
	using System.Collections.Generic;

	public class Vendor : IVendor
	{
		private string            name;
		private string            dllFileName;
        private string            iniFileName;
        private uint              timeStampWeight;
        private IVendorDevice[]   devices;
        private NetworkProtocol[] protocols;
        /// <summary>
        /// Maps each recognized protocol to the device IDs listed for it; filled only by
        /// ReadProtocolInformation and read only by ReadDeviceInformation.
        /// </summary>
        private SortedList<NetworkProtocol, uint[]> deviceIDs;
        private IniFileReader     reader;

        //---------------------------------------------------------------------
        // C'tor
        //---------------------------------------------------------------------
        public Vendor( string vendorName )
        {
            this.DLLFileName = vendorName + ".dll";
            this.INIFileName = vendorName + ".ini";

            this.reader = new IniFileReader( );

            // The vendor INI is read from the Windows directory, where VendorsClass found it.
            string pathName =  Environment.GetEnvironmentVariable( "windir" );
            // For example, vendor name ABC gives the path windir followed by \ABC.ini.
            pathName        += @"\" + this.INIFileName;

            // set name of the implementation
            this.Name   = this.reader.GetString( "Name", "VendorInformation", "", pathName );
            
            // set timestamp weight
            this.TimestampWeight  = this.reader.GetInt( "TimestampWeight", "VendorInformation", 1, pathName );
            // Must run before ReadDeviceInformation, which iterates deviceIDs and would fail on a
            // null table.
            this.ReadProtocolInformation( pathName );
            this.ReadDeviceInformation( pathName );
        }

        /// <summary>
        /// Reads information about supported protocols and their
        /// device IDs from the provided ini file.
        /// </summary>
        /// <param name="iniFilePath">Path to a valid Vendor Ini file.</param>
        private void ReadProtocolInformation( string iniFilePath )
        {
            // get a list of supported protocols
            string protocolList     = this.reader.GetString( "Protocols", "VendorInformation", "", iniFilePath );
            // This split keeps empty entries, so an empty list or a double separator yields an
            // empty token; that token looks up a section named plain ProtocolInformation and adds
            // a protocol only if that section's ProtocolString matches.
            string[] protocolSplit  = protocolList.Trim( ).Split( new char[] { ',', ' ' } );
            var tmpProtocols        = new List<NetworkProtocol>( );
            this.deviceIDs          = new SortedList<NetworkProtocol, uint[]>( );
            
            foreach ( string protocol in protocolSplit )
            {
                // check for protocol strings
                string protocolString   = this.reader.GetString( "ProtocolString" , "ProtocolInformation" + protocol, "", iniFilePath );
                string deviceString     = this.reader.GetString( "Devices"        , "ProtocolInformation" + protocol, "", iniFilePath );

                // The comparison ignores case, so J1939 and j1939 both match, and any other
                // ProtocolString is skipped. If two sections name the same protocol, it appears
                // twice in Protocols while the later ID list replaces the earlier one.
                if ( protocolString.ToLower() == NetworkProtocol.J1708.ToString().ToLower() )
                {
                    tmpProtocols.Add( NetworkProtocol.J1708 );
                    // Empty entries, as from ", " or an empty list, are dropped; uint.Parse throws
                    // FormatException on a non-numeric entry, which aborts the whole Vendor
                    // constructor.
                    this.deviceIDs[ NetworkProtocol.J1708 ] = Array.ConvertAll<string, uint>( deviceString.Trim( ).Split( new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries ), uint.Parse );
                }
                else if ( protocolString.ToLower() == NetworkProtocol.J1939.ToString().ToLower() )
                {
                    tmpProtocols.Add( NetworkProtocol.J1939 );
                    this.deviceIDs[ NetworkProtocol.J1939 ] = Array.ConvertAll<string, uint>( deviceString.Trim( ).Split( new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries ), uint.Parse );
                }
            }
            this.Protocols = tmpProtocols.ToArray( );
        }

        /// <summary>
        /// Reads device information from the provided ini file.
        /// </summary>
        /// <param name="iniFilePath">Path to a valid Vendor Ini file.</param>
        private void ReadDeviceInformation( string iniFilePath )
        {
            // get list of devices
            string deviceList           = this.reader.GetString( "Devices", "VendorInformation", "", iniFilePath );
            // Unlike the protocol split, empty tokens are dropped here, so an empty Devices entry
            // gives a vendor with no devices.
            string[] deviceSplit        = deviceList.Trim( ).Split( new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries );
            List<IVendorDevice> tmpDevs = new List<IVendorDevice>( );
            
            foreach ( string dev in deviceSplit )
            {
                // A missing DeviceID reads as 0, which then matches only protocols whose ID lists
                // contain 0.
                uint   id           = this.reader.GetInt   ( "DeviceID"         , "DeviceInformation" + dev, 0, iniFilePath );
                string name         = this.reader.GetString( "DeviceName"       , "DeviceInformation" + dev, ""     , iniFilePath );
                string descr        = this.reader.GetString( "DeviceDescription", "DeviceInformation" + dev, ""     , iniFilePath );
                var protocols       = new List<NetworkProtocol>( );

                // Example: with J1708 listing {1, 2} and J1939 listing {2}, device 2 gets both
                // protocols and device 1 gets J1708 only. SortedList yields keys in enum order, so
                // J1708 comes before J1939.
                foreach ( NetworkProtocol key in this.deviceIDs.Keys )
                {
                    if ( Array.IndexOf( this.deviceIDs[ key ], id ) != -1 )
                    {
                        protocols.Add( key );
                    }
                }

                // The array is empty when the ID is in no protocol list, and its order decides
                // which protocol VendorDevice.GetHardwareVersion connects with.
                NetworkProtocol[] tmpProtocols = protocols.ToArray( );

                // Passing this gives each device a back reference, which GetHardwareVersion uses
                // to reach DLLFileName.
                tmpDevs.Add( new VendorDevice( id, name, descr, tmpProtocols, this ) );
            }
            
            this.Devices  = tmpDevs.ToArray( );
        }

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string DLLFileName
        {
            get { return dllFileName; }
            private set { dllFileName = value; }
        }

        public string INIFileName
        {
            get { return iniFileName; }
            private set { iniFileName = value; }
        }

        public VersionInfo Version
        {
            get
            {
                // Looks up the RP1210A instance by DLL file name and calls ReadVersion on each
                // access; nothing is stored.
                return RP1210A.GetInstance( dllFileName ).ReadVersion( );
            }
        }

        public uint TimestampWeight
        {
            get { return timeStampWeight; }
            private set { timeStampWeight = value; }
        }

        public IVendorDevice[] Devices
        {
            get { return devices; }
            private set { devices = value; }
        }

        public NetworkProtocol[] Protocols
        {
            get { return protocols; }
            private set { protocols = value; }
        }
    }
}
