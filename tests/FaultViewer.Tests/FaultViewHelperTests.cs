/*
 * Tests FaultViewHelper, which turns FaultModel update events into rows of a real grid control.
 * Each event carries one device and its faults. The helper must group a device row with its fault
 * rows, order devices by their faults, and drive a per-device reset button. Clicks are simulated
 * through a grid subclass, and the shared ToolTip lets the hover text be checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Torlalor.FaultViewer.LocaleService;
using Torlalor.ServiceEngineering.FaultProcessing;
using Torlalor.ServiceEngineering.FaultViewer;
using Torlalor.ServiceEngineering.NetworkCommunication;
using Xceed.Grid;
using Xunit;

namespace FaultViewer.Tests
{
    public class FaultViewHelperTests
    {
        /// <summary>
        /// Exposes the protected mouse handlers. Move, down and up are sent in that order so the
        /// grid sees a hover before the press, as with a real click.
        /// </summary>
        private class ClickableGrid : GridControl
        {
            public void Click(Point point)
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0);
                OnMouseMove(e);
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        /// <summary>
        /// Splits the given faults into the active and inactive arrays that Faults expects, and
        /// gives every device an amber lamp that is on.
        /// </summary>
        private static FaultUpdateEventArgs Update(uint address, params Fault[] faults)
        {
            Device device = new Device(NetworkProtocol.J1939) { Address = address, Make = "TORLA", Model = "ENGINE", SerialNumber = "S" + address };
            return new FaultUpdateEventArgs(device, new Faults(faults.Where(f => f.IsActive).ToArray(), faults.Where(f => !f.IsActive).ToArray(),
                new Dictionary<LampType, LampStatus> { { LampType.AmberWarningLamp, LampStatus.On } }));
        }

        /// <summary>
        /// Held as a field so the test can read back the text the helper sets on the grid.
        /// </summary>
        private readonly ToolTip toolTip = new ToolTip();

        private ClickableGrid FilledGrid(out FaultViewHelper helper, ResetEvent onReset = null)
        {
            // The locale is loaded before the helper is built, so its texts, including the tooltip
            // checked later, are English.
            LocaleManager.GetInstance("en-US");
            // A fixed client size gives the grid a layout, which the click coordinates depend on.
            ClickableGrid grid = new ClickableGrid { ClientSize = new Size(1000, 600) };
            helper = new FaultViewHelper(grid, toolTip, NetworkProtocol.J1939);
            helper.ResetClick += onReset;
            // Updates arrive for devices 3, 0 and 5 in that order. The grid must still place 0
            // first (two active faults), then 3 (one inactive), then 5 (none).
            helper.model_FaultUpdateEventHandler(null, Update(3, new Fault(177, FaultSource.Spn, 0, 2, false)));
            helper.model_FaultUpdateEventHandler(null, Update(0, new Fault(190, FaultSource.Spn, 2, 5, false), new Fault(110, FaultSource.Spn, 16, 3, true), new Fault(100, FaultSource.Spn, 1, 1, true)));
            helper.model_FaultUpdateEventHandler(null, Update(5));
            return grid;
        }

        [Fact]
        public void GroupsEachDeviceWithItsFaultsMostActiveDeviceFirst()
        {
            FaultViewHelper helper;
            ClickableGrid grid = FilledGrid(out helper);

            // Address, then fault code (device rows show none) and whether the row is active.
            Assert.Equal(new[] { "0:0:2", "0:100:1", "0:110:1", "0:190:0", "3:0:2", "3:177:0", "5:0:2" },
                grid.DataRows.Select(r => r.Cells["Address"].Value + ":" + r.Cells["FaultCode"].Value + ":" + r.Cells["ActiveInactive"].Value));
        }

        [Fact]
        public void EnablesTheResetButtonOfDevicesWithInactiveFaultsAndRaisesItsClick()
        {
            FaultViewHelper helper;
            List<uint> clicked = new List<uint>();
            ClickableGrid grid = FilledGrid(out helper, (s, e) => clicked.Add(e.Address));

            // Button state is computed only by this call, so it must follow the updates.
            helper.UpdateResetButton();

            Func<DataRow, ButtonInfo> button = r => (ButtonInfo)r.Cells["ResetButton"].Value;
            // Only devices 0 and 3 hold inactive faults, so theirs are the only visible and
            // enabled buttons; device 5 sits on the last row and stays disabled.
            Assert.Equal(new uint[] { 0, 3 }, grid.DataRows.Where(r => button(r).Visible && button(r).Enable).Select(r => button(r).Address));
            Assert.False(button(grid.DataRows.Last()).Enable);
            // Fault rows carry a hidden button, which must never be enabled either.
            Assert.All(grid.DataRows.Where(r => !button(r).Visible), r => Assert.False(button(r).Enable));
            // The x coordinate is the total width of the visible columns left of the reset column
            // plus half its width, which is that column's centre.
            int x = grid.Columns.Where(c => c.Visible && c.Index < grid.Columns["ResetButton"].Index).Sum(c => c.Width) + grid.Columns["ResetButton"].Width / 2;
            // The y coordinate is the height of the rows before device 3's row (device 0 and its
            // three faults) plus 10, which lands inside device 3's row.
            int y = grid.DataRows.TakeWhile(r => !r.Cells["Address"].Value.Equals(3u)).Sum(r => r.Height) + 10;
            grid.Click(new Point(x, y));
            Assert.Equal(new uint[] { 3 }, clicked);
            // The move sent by Click sets this tooltip on the grid.
            Assert.Equal("Reset the inactive faults of this device", toolTip.GetToolTip(grid));
        }
    }
}
