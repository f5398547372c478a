/*
 * Reads values from Windows INI files through the Win32 profile functions, one native call per
 * lookup, reusing a single 512-character buffer for strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public class IniFileReader
    {
        public const Int32 MaxStringLength = 512;
        /// <summary>
        /// Shared by every GetString call on this instance, so one instance should not serve two
        /// threads at once.
        /// </summary>
        StringBuilder buffer;

        public IniFileReader()
        {
            buffer = new StringBuilder(MaxStringLength);
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 GetPrivateProfileString(String section, String key, String defaultVal,
            [Out] StringBuilder outBuffer, Int32 outBufferSize,String fileName);

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern UInt32 GetPrivateProfileInt(String section, String key, UInt32 defaultVal,
            String fileName);

        /// <summary>
        /// Takes key before section, the reverse of the native call; the returned text is whatever
        /// the API wrote into the buffer, cut to its capacity.
        /// </summary>
        public String GetString(String key, String section, String defaultValue,
            String fileName)
        {
            GetPrivateProfileString(section, key, defaultValue, buffer, buffer.Capacity, fileName);
            return buffer.ToString();
        }

        /// <summary>
        /// Returns defaultValue when the key is absent, as GetPrivateProfileInt does.
        /// </summary>
        public uint GetInt(String key, String section, UInt32 defaultValue,
            String fileName)
        {
            return GetPrivateProfileInt(section, key, defaultValue, fileName);
        }
    }
}
