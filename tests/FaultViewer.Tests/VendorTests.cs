/*
 * Checks how VendorsClass builds its vendor list from the RP1210 INI files in the folder that
 * TestVehicle.Install returns. Each test installs that folder, may rewrite one INI file, then
 * builds a new VendorsClass and reads its vendors, devices, protocols and versions.
 */
using System.IO;
using System.Linq;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class VendorTests
    {
        [Fact]
        public void ListsTheInstalledAdapterWithItsDevicesAndVersions()
        {
            TestVehicle.Install();
            // Single also checks that the installed folder yields exactly one vendor.
            IVendor vendor = new VendorsClass().Vendors.Single();

            Assert.Equal("Simulated RP1210 Adapter", vendor.Name);
            Assert.Equal(new uint[] { 1, 2 }, vendor.Devices.Select(d => d.DeviceID));
            Assert.Equal("SIM-USB", vendor.Devices[0].DeviceName);
            Assert.Equal(new[] { NetworkProtocol.J1708, NetworkProtocol.J1939 }, vendor.Devices[0].SupportedProtocols);
            Assert.Equal("2", vendor.Version.DllMajorVersion);
            IHardwareVersion hardware = vendor.Devices[0].GetHardwareVersion();
            Assert.Equal(new uint[] { 3, 2 }, new[] { hardware.FirmwareMajor, hardware.FirmwareMinor });
        }

        [Fact]
        public void LeavesOutAListedVendorWithoutItsIniFile()
        {
            string windir = TestVehicle.Install();
            // RP121032.ini names the implementations, and MISSING has no MISSING.ini of its own.
            // Only RP1210SIM, listed as RP1210SIM.dll, is expected to remain.
            File.WriteAllText(Path.Combine(windir, "RP121032.ini"), "[RP1210Support]\nAPIImplementations=MISSING, RP1210SIM\n");

            Assert.Equal(new[] { "RP1210SIM.dll" }, new VendorsClass().Vendors.Select(v => v.DLLFileName));
        }

        [Fact]
        public void GivesADeviceOnlyTheProtocolsThatListIt()
        {
            string windir = TestVehicle.Install();
            string ini = Path.Combine(windir, "RP1210SIM.ini");
            // Only the J1939 section drops device 2, so device 1 keeps both protocols and device 2
            // keeps J1708 alone.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("[ProtocolInformation2]\nProtocolString=J1939\nDevices=1,2", "[ProtocolInformation2]\nProtocolString=J1939\nDevices=1"));

            IVendorDevice[] devices = new VendorsClass().Vendors[0].Devices;

            Assert.Equal(new[] { NetworkProtocol.J1708, NetworkProtocol.J1939 }, devices[0].SupportedProtocols);
            Assert.Equal(new[] { NetworkProtocol.J1708 }, devices[1].SupportedProtocols);
        }

        [Fact]
        public void ReadsDeviceListsWithSpacesAfterTheCommas()
        {
            string windir = TestVehicle.Install();
            string ini = Path.Combine(windir, "RP1210SIM.ini");
            // Replace changes every Devices=1,2 line, so each protocol's list gets the space and
            // both devices must still carry both protocols.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("Devices=1,2", "Devices=1, 2"));

            IVendorDevice[] devices = new VendorsClass().Vendors.Single().Devices;

            Assert.Equal(new uint[] { 1, 2 }, devices.Select(d => d.DeviceID));
            Assert.All(devices, d => Assert.Equal(new[] { NetworkProtocol.J1708, NetworkProtocol.J1939 }, d.SupportedProtocols));
        }
    }
}
