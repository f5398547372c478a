/*
 * Checks how a read fails and how raw J1708 fault data is parsed. Two tests alter the simulated
 * setup and read through ModelRun, then inspect the error events, one per network. A third test
 * reaches the internal J1708FaultProcessor by reflection and feeds its packet parser a hand-built
 * byte array.
 */
using System;
using System.Linq;
using System.Reflection;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class ReadErrorTests
    {
        /// <summary>
        /// Ordering by protocol gives a stable list, whichever network ends first.
        /// </summary>
        private static Exception[] Errors(ModelRun run)
        {
            return run.Of<ErrorEventArgs>().OrderBy(e => e.Protocol).Select(e => e.Error).ToArray();
        }

        [Fact]
        public void AVehicleOnAnotherAdapterDeviceIsAnInvalidAdapterOnBothNetworks()
        {
            TestVehicle.Install();
            // Using adapter device 2 instead of the default 1 must give InvalidAdapterException on
            // both J1939 and J1708.
            ModelRun run = new ModelRun(TestVehicle.Adapter(2)).Read();

            Assert.Equal(new[] { NetworkProtocol.J1939, NetworkProtocol.J1708 }.OrderBy(p => p), run.Of<ErrorEventArgs>().Select(e => e.Protocol).OrderBy(p => p));
            Assert.All(Errors(run), e => Assert.IsType<InvalidAdapterException>(e));
        }

        [Fact]
        public void NoEcuAnsweringIsADetectionTimeout()
        {
            TestVehicle.Install();
            // With empty device lists on both networks no ECU answers, so each network ends with
            // DetectionTimedOutException.
            TestVehicle.Set("J1939", "Devices", "");
            TestVehicle.Set("J1708", "Devices", "");
            ModelRun run = new ModelRun(TestVehicle.Adapter()).Read();

            Assert.Equal(2, Errors(run).Length);
            Assert.All(Errors(run), e => Assert.IsType<DetectionTimedOutException>(e));
        }

        [Fact]
        public void ParsesPage2PidsSidsAndStopsAtAMissingCountByte()
        {
            // The first non-public constructor is called with two nulls; parsing needs neither.
            object processor = typeof(FaultModel).Assembly.GetType("Torlalor.ServiceEngineering.FaultProcessing.J1708FaultProcessor")
                .GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] { null, null });
            // The overload whose first parameter is byte[] is chosen; the null in the arguments
            // array is the out parameter, which Invoke fills in place.
            MethodInfo parse = processor.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
                .Single(m => m.Name == "ParsePacket" && m.GetParameters()[0].ParameterType == typeof(byte[]));
            // PID 44 on page 2 without a count, SID 21 active with count 7, then an entry whose count byte is missing.
            object[] arguments = { new byte[] { 0xC2, 7, 44, 0x43, 21, 0xB3, 7, 110, 0xA5 }, null };

            parse.Invoke(processor, arguments);

            // Page-2 PID 44 comes out as source 300 (44 + 256) with count 1, since none is sent.
            // The entry missing its count byte yields no fault.
            Assert.Equal(new[] { "Pid300/3/1I", "Sid21/3/7A" },
                ((J1708Fault[])arguments[1]).Select(f => f.SourceType + "" + f.Source + "/" + f.FailureMode + "/" + f.OccurrenceCount + (f.IsActive ? "A" : "I")));
        }
    }
}
