/*
 * Shared test setup for the simulated adapter. TestVehicle copies the stub INI files and vehicle
 * into a fresh temp folder and points windir there, so each test starts from unaltered files; it
 * also edits the vehicle and picks an adapter device. ModelRun wraps one FaultModel, queues its
 * events and blocks with a countdown until each protocol has ended, then waits for the model to
 * become Ready. Parallel runs are disabled for the assembly because windir and the static vehicle
 * settings are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaultViewer.Tests
{
    /// <summary>
    /// A fresh copy of stubs/windows (the INI files and the vehicle) that windir points at.
    /// </summary>
    public static class TestVehicle
    {
        /// <summary>
        /// A new GUID-named folder per call means edits made by one test's Set never reach another
        /// test.
        /// </summary>
        public static string Install()
        {
            string folder = Path.Combine(Path.GetTempPath(), "faultviewer-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "windows")))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }
            Environment.SetEnvironmentVariable("windir", folder);
            return folder;
        }

        public static void Set(string section, string key, string value)
        {
            PCLConnectionWrapper.Vehicle.Set(section, key, value);
        }

        /// <summary>
        /// Takes the first vendor's device with the given ID; First throws if no such device
        /// exists.
        /// </summary>
        public static IVendorDevice Adapter(uint deviceId = 1)
        {
            return new VendorsClass().Vendors[0].Devices.First(d => d.DeviceID == deviceId);
        }
    }

    /// <summary>
    /// Runs a FaultModel operation and collects its events until every protocol has ended.
    /// </summary>
    public class ModelRun
    {
        public readonly FaultModel Model;
        /// <summary>
        /// A concurrent queue, because the handlers may run on threads other than the test's.
        /// </summary>
        public readonly System.Collections.Concurrent.ConcurrentQueue<EventArgs> Events = new System.Collections.Concurrent.ConcurrentQueue<EventArgs>();
        /// <summary>
        /// Counts the protocols still running; every operation sets it anew before starting.
        /// </summary>
        private readonly CountdownEvent ended = new CountdownEvent(2);

        public ModelRun(IVendorDevice adapter)
        {
            Model = new FaultModel(adapter);
            // Read completion, reset completion and an error each end one protocol, so a network
            // that fails still releases the wait.
            Model.FaultReadingCompleteEvent += (s, e) => End(e);
            Model.FaultResetCompleteEvent += (s, e) => End(e);
            Model.ErrorEvent += (s, e) => End(e);
            // Per-device reset updates are only recorded and do not count toward the end.
            Model.FaultResetUpdateEvent += (s, e) => Events.Enqueue(e);
        }

        private void End(EventArgs e)
        {
            Events.Enqueue(e);
            ended.Signal();
        }

        public ModelRun Read(NetworkProtocol protocol = NetworkProtocol.All)
        {
            // All waits for both networks, any single protocol for one.
            ended.Reset(protocol == NetworkProtocol.All ? 2 : 1);
            Model.ReadFaults(protocol);
            Assert.True(ended.Wait(TimeSpan.FromSeconds(60)), "the read did not end");
            WaitReady();
            return this;
        }

        /// <summary>
        /// Protocols is the number of end events to wait for; callers pass 1 when one network is
        /// reset.
        /// </summary>
        public bool Reset(Func<FaultModel, bool> reset, int protocols = 2)
        {
            ended.Reset(protocols);
            bool requested = reset(Model);
            if (requested)
            {
                // On timeout the message lists the event types seen so far.
                Assert.True(ended.Wait(TimeSpan.FromSeconds(90)), "the reset did not end: " + string.Join(", ", Events.Select(e => e.GetType().Name)));
                WaitReady();
            }
            return requested;
        }

        private void WaitReady()
        {
            // FaultModel raises its events asynchronously, so an update may land after its end.
            Thread.Sleep(500);
            // After the fixed half second, the state is polled up to 100 times 50 ms (5 s), and
            // the loop returns even if Ready never comes.
            for (int i = 0; i < 100 && Model.State != FaultModelState.Ready; i++)
            {
                Thread.Sleep(50);
            }
        }

        public T[] Of<T>() where T : EventArgs
        {
            // Returns a snapshot of the queue filtered by type, so later events do not change it.
            return Events.OfType<T>().ToArray();
        }

        /// <summary>Each device as "address:code/fmi/count active|inactive ...", in the model's order.</summary>
        public string[] Describe(NetworkProtocol protocol)
        {
            // Inactive faults follow active ones, and a device without faults gives just
            // "address:", such as "3:".
            return Model.GetDevices(protocol).Select(d =>
            {
                IFaults faults = Model.GetFaults(d);
                return d.Address + ":" + string.Join(" ", faults.ActiveFaults.Concat(faults.InactiveFaults)
                    .Select(f => f.SourceType + "" + f.Source + "/" + f.FailureMode + "/" + f.OccurrenceCount + (f.IsActive ? "A" : "I")));
            }).ToArray();
        }
    }
}
