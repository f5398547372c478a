/*
 * Tests the rules that FaultModel, Fault and FaultProcessor keep, apart from any real read. A
 * nested Processor subclass fills the fault store directly through UpdateData. That lets device
 * ordering and the merging of repeated updates be checked on hand-built faults. A separate test
 * drives a real FaultModel over the simulated adapter to check which calls it refuses before a
 * read and during one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class FaultModelRuleTests
    {
        /// <summary>
        /// Sets the protected lock and dictionary itself, so UpdateData and GetDevices have a store
        /// to work on without a FaultModel or an adapter.
        /// </summary>
        private class Processor : FaultProcessor
        {
            public Processor()
            {
                faultDataLock = new object();
                faultSystem = new Dictionary<uint, DeviceFaultPair>();
            }

            public void Update(IDevice device, IFault[] faults, Dictionary<LampType, LampStatus> lamps = null)
            {
                // A missing lamp set becomes an empty dictionary, so callers may pass faults
                // alone.
                UpdateData(device, faults, lamps ?? new Dictionary<LampType, LampStatus>());
            }
        }

        private static IDevice Device(NetworkProtocol network, uint address)
        {
            return new Device(network) { Address = address };
        }

        [Fact]
        public void RefusesFaultsAndResetBeforeAReadAndASecondReadWhileReading()
        {
            TestVehicle.Install();
            FaultModel model = new FaultModel(TestVehicle.Adapter());

            // Before any read, GetFaults and both ResetInactiveFaults overloads throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => model.GetFaults(Device(NetworkProtocol.J1939, 0)));
            Assert.Throws<InvalidOperationException>(() => model.ResetInactiveFaults(NetworkProtocol.All));
            Assert.Throws<InvalidOperationException>(() => model.ResetInactiveFaults(NetworkProtocol.J1708, 128));
            ModelRun run = new ModelRun(TestVehicle.Adapter());
            Exception secondRead = null;
            // The handler runs once the read has started, so ReadFaults is called while a read is
            // in progress; the ?? keeps only the first exception seen.
            run.Model.FaultReadingStartedEvent += (s, e) => secondRead = secondRead ?? Record.Exception(() => run.Model.ReadFaults(NetworkProtocol.All));
            run.Read();
            Assert.IsType<InvalidOperationException>(secondRead);
        }

        [Fact]
        public void SortsFaultsActiveFirstThenBySourceAndRefusesMixedNetworks()
        {
            // Pid and Sid faults compare with each other, while Spn against Pid throws
            // FaultSourceMismatchException, as the last assertion shows.
            Fault[] faults = { new Fault(5, FaultSource.Pid, 1, 1, false), new Fault(90, FaultSource.Sid, 1, 1, true), new Fault(20, FaultSource.Pid, 1, 1, true) };
            Array.Sort(faults);

            // Active faults come first and are then ordered by source, so 20 comes before 90; the
            // inactive 5 comes last even though its source is lowest.
            Assert.Equal(new uint[] { 20, 90, 5 }, faults.Select(f => f.Source));
            Assert.Throws<FaultSourceMismatchException>(() => new Fault(1, FaultSource.Spn, 1, 1, true).CompareTo(new Fault(1, FaultSource.Pid, 1, 1, true)));
        }

        [Fact]
        public void SortsDevicesByActiveThenTotalFaultsThenAddress()
        {
            Processor processor = new Processor();
            IFault active = new Fault(1, FaultSource.Spn, 1, 1, true), inactive = new Fault(2, FaultSource.Spn, 1, 1, false);
            processor.Update(Device(NetworkProtocol.J1939, 9), new[] { inactive });
            processor.Update(Device(NetworkProtocol.J1939, 7), new[] { active });
            processor.Update(Device(NetworkProtocol.J1939, 5), new[] { inactive });
            processor.Update(Device(NetworkProtocol.J1939, 3), new IFault[0]);
            processor.Update(Device(NetworkProtocol.J1939, 8), new[] { active, inactive });

            // The order is 8 (1 active, 2 total), then 7 (1 active, 1 total), then 5 and 9 (0
            // active, 1 total, lower address first), then 3 with no faults.
            Assert.Equal(new uint[] { 8, 7, 5, 9, 3 }, processor.GetDevices().Select(d => d.Address));
        }

        [Fact]
        public void UpdateKeepsStoredFaultsForAnEmptySetAndMergesLamps()
        {
            Processor processor = new Processor();
            IDevice device = Device(NetworkProtocol.J1939, 0);
            IFault active = new Fault(1, FaultSource.Spn, 1, 1, true), inactive = new Fault(2, FaultSource.Spn, 1, 1, false);
            processor.Update(device, new[] { active, inactive }, new Dictionary<LampType, LampStatus> { { LampType.RedStopLamp, LampStatus.On } });
            IFault newer = new Fault(3, FaultSource.Spn, 1, 1, true);

            // The second update has no inactive faults, so the stored inactive one stays while the
            // active set becomes newer alone.
            processor.Update(device, new[] { newer }, new Dictionary<LampType, LampStatus> { { LampType.AmberWarningLamp, LampStatus.FastFlash } });

            IFaults faults = processor.GetFaults(device);
            Assert.Equal(new[] { newer }, faults.ActiveFaults);
            Assert.Equal(new[] { inactive }, faults.InactiveFaults);
            // Lamps merge across updates: red keeps On from the first update, amber takes
            // FastFlash from the second, and a lamp never reported reads Off.
            Assert.Equal(LampStatus.On, faults.GetLampStatus(LampType.RedStopLamp));
            Assert.Equal(LampStatus.FastFlash, faults.GetLampStatus(LampType.AmberWarningLamp));
            Assert.Equal(LampStatus.Off, faults.GetLampStatus(LampType.ProtectLamp));
        }
    }
}
