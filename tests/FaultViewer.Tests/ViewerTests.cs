using System.Linq;
using Xunit;

namespace FaultViewer.Tests
{
    public class ViewerTests
    {
        [Fact]
        public void TheWindowReadsBothNetworksIntoItsGridsAtStart()
        {
            TestVehicle.Install();
            using (ViewerWindow viewer = new ViewerWindow())
            {
                Assert.True(viewer.Until(() => viewer.Status == "Fault reading completed"), viewer.Status + string.Join("/", viewer.Messages));

                Assert.Equal(new[] { "0", "0", "0", "0", "3", "3" }, viewer.Grid("J1939Grid").DataRows.Select(r => r.Cells["Address"].Value + ""));
                Assert.Equal(new[] { "128", "128", "128", "128", "130", "130" }, viewer.Grid("J1708Grid").DataRows.Select(r => r.Cells["Address"].Value + ""));
            }
        }
    }
}
