/*
 * Reads the simulated vehicle through FaultModel and checks the devices, faults and lamps it
 * reports. It covers a read of both networks, with an extra event subscriber, and a read of J1939
 * alone. Results are compared through ModelRun.Describe, which lists each device's active faults
 * and then its inactive ones.
 */
using System.Linq;
using System.Threading;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class ReadTests
    {
        [Fact]
        public void ReadsBothNetworksDevicesFaultsAndLamps()
        {
            TestVehicle.Install();
            ModelRun run = new ModelRun(TestVehicle.Adapter());
            int secondClient = 0;
            // Completion events may be raised on other threads, so the second subscriber counts
            // with Interlocked.
            run.Model.FaultReadingCompleteEvent += (s, e) => Interlocked.Increment(ref secondClient);
            run.Read();

            // Each client hears each network's completion once.
            Assert.Equal(new[] { NetworkProtocol.J1939, NetworkProtocol.J1708 }.OrderBy(p => p),
                run.Of<FaultReadEventArgs>().Select(e => e.Protocol).OrderBy(p => p));
            // A count of two means one completion per network reached this subscriber as well.
            Assert.Equal(2, secondClient);
            Assert.Equal(new[] { "0:Spn100/1/1A Spn110/16/3A Spn190/2/5I", "3:Spn177/0/2I" }, run.Describe(NetworkProtocol.J1939));
            Assert.Equal(new[] { "128:Sid21/3/1A Pid110/0/2A Pid100/1/4I", "130:Pid300/4/2I" }, run.Describe(NetworkProtocol.J1708));
            // Index 0 is the J1939 device at address 0, as the Describe order above shows.
            IDevice engine = run.Model.GetDevices(NetworkProtocol.J1939)[0];
            Assert.Equal(new object[] { "TORLA", "ENGINE", "E1234" }, new object[] { engine.Make, engine.Model, engine.SerialNumber });
            IFaults j1939 = run.Model.GetFaults(engine);
            Assert.Equal(new[] { LampStatus.On, LampStatus.Off, LampStatus.On },
                new[] { LampType.AmberWarningLamp, LampType.MalfunctionIndicatorLamp, LampType.RedStopLamp }.Select(j1939.GetLampStatus).ToArray());
            IFaults j1708 = run.Model.GetFaults(run.Model.GetDevices(NetworkProtocol.J1708)[0]);
            Assert.Equal(new[] { LampStatus.On, LampStatus.Off }, new[] { LampType.AmberWarningLamp, LampType.RedStopLamp }.Select(j1708.GetLampStatus).ToArray());
        }

        [Fact]
        public void ReadsTheJ1939NetworkAlone()
        {
            TestVehicle.Install();
            // Read with a single protocol waits for one end event only, and exactly one completion
            // must arrive.
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read(NetworkProtocol.J1939);

            Assert.Equal(NetworkProtocol.J1939, Assert.Single(run.Of<FaultReadEventArgs>()).Protocol);
            Assert.Equal(new[] { "0:Spn100/1/1A Spn110/16/3A Spn190/2/5I", "3:Spn177/0/2I" }, run.Describe(NetworkProtocol.J1939));
        }
    }
}
