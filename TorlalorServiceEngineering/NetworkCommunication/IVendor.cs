/*
 * Describes one vendor adapter implementation: its DLL and INI file names, version, timestamp
 * weight, devices and protocols.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    public interface IVendor
    {
        string Name { get; }

        string DLLFileName { get; }

        string INIFileName { get; }

        VersionInfo Version { get; }

        uint TimestampWeight { get; }

        IVendorDevice[] Devices { get; }

        NetworkProtocol[] Protocols { get; }
    }
}
