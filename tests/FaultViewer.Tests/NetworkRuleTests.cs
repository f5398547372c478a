/*
 * Covers network-layer rules outside a full read. BAMFilter reassembles one source's broadcast
 * multi-frame message. ExceptionConverter maps adapter errors, RP1210A instances can be disposed
 * and reloaded, and the logger can append to an existing log. Each test drives its class directly
 * with hand-made frames or files.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xunit;

namespace FaultViewer.Tests
{
    public class NetworkRuleTests
    {
        /// <summary>
        /// Builds a frame from the given source and PGN, sent to the global address; the other
        /// constructor arguments are the same for every frame.
        /// </summary>
        private static J1939Packet Frame(uint source, uint pgn, params byte[] data)
        {
            return new J1939Packet(0, false, pgn, true, 7, source, J1939Network.GlobalDestinationAddress, data);
        }

        [Fact]
        public void ABroadcastIsRebuiltFromItsOwnSourceFramesOnly()
        {
            // The filter follows only address 0x10.
            BAMFilter filter = new BAMFilter(0x10);

            // A 9-byte DM1 (0xFECA) in two frames, while address 0x20 sends its own broadcast.
            Assert.True(filter.Filter(Frame(0x10, J1939Network.PgnConnectionManagement, 0x20, 9, 0, 2, 0xFF, 0xCA, 0xFE, 0)));
            // A frame from another source returns false and leaves the tracked broadcast
            // untouched.
            Assert.False(filter.Filter(Frame(0x20, J1939Network.PgnConnectionManagement, 0x20, 5, 0, 1, 0xFF, 0xCB, 0xFE, 0)));
            Assert.True(filter.Filter(Frame(0x10, J1939Network.PgnTransportData, 1, 1, 2, 3, 4, 5, 6, 7)));
            Assert.False(filter.Filter(Frame(0x20, J1939Network.PgnTransportData, 2, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE, 0xEE)));
            // The announce gave a length of 9, so of this frame only 8 and 9 are kept: 7 bytes
            // from frame 1 plus 2 here makes 9, and the 0xFF padding is dropped.
            Assert.True(filter.Filter(Frame(0x10, J1939Network.PgnTransportData, 2, 8, 9, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF)));

            Assert.True(filter.IsComplete);
            Assert.Equal(0xFECAu, filter.Message.Pgn);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, filter.Message.Data);
        }

        [Fact]
        public void AnyOtherHardwareErrorIsStillANetworkError()
        {
            // The converted error must be exactly NetworkException, since IsType does not accept a
            // subclass.
            NetworkException error = ExceptionConverter.ToNetworkException("read", new RP1210A.HardwareException((RP1210A.HardwareException.ErrorCodeType)143));

            Assert.IsType<NetworkException>(error);
        }

        [Fact]
        public void ADisposedDriverIsLoadedAnewByTheNextCaller()
        {
            TestVehicle.Install();
            RP1210A first = RP1210A.GetInstance("RP1210SIM.dll");
            first.Dispose();

            // After Dispose, GetInstance must build a new driver rather than hand back the
            // disposed one.
            RP1210A second = RP1210A.GetInstance("RP1210SIM.dll");

            Assert.NotSame(first, second);
            Assert.Equal("2", new VendorsClass().Vendors[0].Version.DllMajorVersion);
        }

        [Fact]
        public void AnAppendingLoggerKeepsTheEarlierLog()
        {
            // The config turns on appending and file logging; the log is seeded with a line the
            // logger must not overwrite.
            File.WriteAllText("logger.config", "<logger><Append>true</Append><LogToFile>true</LogToFile></logger>");
            File.WriteAllText("FaultViewer.log", "earlier run\n");
            try
            {
                Utils.OpenLogger();
                Utils.CloseLogger();

                Assert.StartsWith("earlier run\n", File.ReadAllText("FaultViewer.log"));
                // More than one line means the logger added to the seeded text.
                Assert.True(File.ReadAllLines("FaultViewer.log").Length > 1);
            }
            finally
            {
                // Listeners are cleared before the files are deleted, so later tests do not write
                // to a log this test removes.
                Trace.Listeners.Clear();
                File.Delete("logger.config");
                File.Delete("FaultViewer.log");
            }
        }
    }
}
