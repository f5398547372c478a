/*
 * Checks the en-US description lookups: a SID's text depends on the MID it belongs to, and FMI
 * texts are looked up separately for J1708 and J1939. In the example, SID 21 has a description
 * under MID 128 and an empty one under MID 130. J1708 FMI 16 falls back to the unknown text, while
 * J1939 FMI 16 has its own.
 */
using Torlalor.FaultViewer.LocaleService;
using Xunit;

namespace FaultViewer.Tests
{
    public class LocaleManagerTests
    {
        [Fact]
        public void SidDescriptionsTakeTheirPrefixFromTheMidAndFailureModesAreBoundedPerNetwork()
        {
            LocaleManager.GetInstance("en-US");

            Assert.Equal("Engine Position Sensor", LocaleManager.GetSIDDescription(128, 21));
            Assert.Equal("", LocaleManager.GetSIDDescription(130, 21));
            Assert.Equal("Reserved for future assignment by SAE", LocaleManager.Get1708FMIDescription(15));
            Assert.Equal("Unknown failure mode", LocaleManager.Get1708FMIDescription(16));
            Assert.Equal("Data valid but above normal operating range - moderately severe level", LocaleManager.GetJ1939FMIDescription(16));
        }
    }
}
