/*
 * Checks ResetInactiveFaults against the simulated vehicle. The vehicle is read first, then reset
 * for all devices or for one. Per-device update events show which devices were reset and which
 * refused. A later read, by a new or the same model, proves the inactive faults are gone from the
 * vehicle itself.
 */
using System.Linq;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class ResetTests
    {
        /// <summary>
        /// Updates are sorted by protocol and address so that events arriving in any order give a
        /// fixed string; a failed device shows its ErrorCode.
        /// </summary>
        private static string Updates(ModelRun run)
        {
            return string.Join(" ", run.Of<FaultResetUpdateEventArgs>().OrderBy(e => e.Protocol).ThenBy(e => e.DeviceAddress)
                .Select(e => e.Protocol + ":" + e.DeviceAddress + ":" + (e.IsSucceeded ? "ok" : e.ErrorCode.ToString())));
        }

        [Fact]
        public void ResetAllClearsTheInactiveFaultsOfEveryDevice()
        {
            TestVehicle.Install();
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read();

            // Run.Reset returns what ResetInactiveFaults returned, and waits for two end events
            // only when that is true.
            Assert.True(run.Reset(m => m.ResetInactiveFaults(NetworkProtocol.All)));

            Assert.Equal("J1708:128:ok J1708:130:ok J1939:0:ok J1939:3:ok", Updates(run));
            // Besides one update per device, each network raises one reset-complete event.
            Assert.Equal(2, run.Of<FaultResetCompleteEventArgs>().Length);
            // A new model over the same vehicle no longer sees the inactive faults; devices 3 and
            // 130 had only inactive faults and now list none.
            ModelRun next = new ModelRun(TestVehicle.Adapter()).Read();
            Assert.Equal(new[] { "0:Spn100/1/1A Spn110/16/3A", "3:" }, next.Describe(NetworkProtocol.J1939));
            Assert.Equal(new[] { "128:Sid21/3/1A Pid110/0/2A", "130:" }, next.Describe(NetworkProtocol.J1708));
        }

        [Fact]
        public void ADeviceResetClearsOnlyThatDevice()
        {
            TestVehicle.Install();
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read();

            // Only J1708 takes part, so one end event is awaited.
            Assert.True(run.Reset(m => m.ResetInactiveFaults(NetworkProtocol.J1708, 130), 1));

            Assert.Equal("J1708:130:ok", Updates(run));
            // The same model reads the device anew, without the faults it held before.
            Assert.Equal(new[] { "128:Sid21/3/1A Pid110/0/2A Pid100/1/4I", "130:" }, run.Read().Describe(NetworkProtocol.J1708));
            ModelRun next = new ModelRun(TestVehicle.Adapter()).Read();
            Assert.Equal(new[] { "128:Sid21/3/1A Pid110/0/2A Pid100/1/4I", "130:" }, next.Describe(NetworkProtocol.J1708));
            // The other J1708 device and the whole J1939 network keep their inactive faults.
            Assert.Equal(new[] { "0:Spn100/1/1A Spn110/16/3A Spn190/2/5I", "3:Spn177/0/2I" }, next.Describe(NetworkProtocol.J1939));
        }

        [Fact]
        public void ARunningEngineRefusesTheResetOnEachNetwork()
        {
            TestVehicle.Install();
            // An engine speed on devices 0 and 128 makes those two refuse with SpeedDetected,
            // while the other devices still reset and the request is still accepted.
            TestVehicle.Set("J1939 0", "EngineSpeed", "800");
            TestVehicle.Set("J1708 128", "EngineSpeed", "800");
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read();

            Assert.True(run.Reset(m => m.ResetInactiveFaults(NetworkProtocol.All)));

            Assert.Equal("J1708:128:SpeedDetected J1708:130:ok J1939:0:SpeedDetected J1939:3:ok", Updates(run));
        }

        [Fact]
        public void ADeviceWithoutInactiveFaultsIsNotReset()
        {
            TestVehicle.Install();
            // With device 3's inactive list empty, the request is refused up front, and Run.Reset
            // does not wait for any event.
            TestVehicle.Set("J1939 3", "Inactive", "");
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read();

            Assert.False(run.Reset(m => m.ResetInactiveFaults(NetworkProtocol.J1939, 3), 1));
        }
    }
}
