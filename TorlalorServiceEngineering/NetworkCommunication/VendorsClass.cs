/*
 * Discovers installed vendor implementations by reading the comma- or space-separated
 * APIImplementations list from RP121032.ini in the Windows directory. It builds a Vendor for each
 * listed name whose own INI file exists in that directory.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
	using System;
    using System.IO;
    using System.Collections.Generic;

	public class VendorsClass : IVendors
	{
        private IVendor[] vendors;
        private IniFileReader reader;

        public VendorsClass( )
        {
            this.reader = new IniFileReader( );

            string winDir          = Environment.GetEnvironmentVariable( "windir" );
            string rp121032INIFile = winDir + @"\RP121032.ini";
            List<IVendor> vendors  = new List<IVendor>( );

            // read known APIs from RP121032.ini file
            string apiList          = this.reader.GetString( "APIImplementations", "RP1210Support", "", rp121032INIFile );
            var possibleAPIs        = apiList.Trim( ).Split( new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries );
            // Names without an INI file are skipped silently, but a Vendor constructor that
            // throws, for example on a non-numeric device ID, aborts the whole scan.
            foreach ( string api in possibleAPIs )
            {
                // check for ini file
                if ( File.Exists( winDir + @"\" + api + ".ini" ) == true )
                {
                    vendors.Add( new Vendor( api ) );
                }
            }

            // create array
            this.Vendors = vendors.ToArray( );
        }

        public IVendor[] Vendors
        {
            get { return vendors; }
            private set { vendors = value; }
        }
	}
}
