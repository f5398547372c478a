/*
 * Checks that the lower-level fault wrappers return the DTCs and lamp states of one simulated ECU
 * without using FaultModel. A device is detected through the simulated adapter. Its PCL connection
 * feeds the fault component's J1939 fault services, and the result is read as a fault list plus
 * lamp queries.
 */
using System.Linq;
using FaultComponentWrapper;
using PCLConnectionWrapper;
using Xunit;

namespace FaultViewer.Tests
{
    public class FaultComponentTests
    {
        [Fact]
        public void RetrievesTheDtcsAndLampsOfAnEcuThroughTheWrappers()
        {
            // Install must run first so that the detector and the driver read a fresh copy of the
            // stub INI files and vehicle.
            TestVehicle.Install();
            J1939DeviceInfo info = new J1939DeviceDetector().GetDeviceInfo(0, 1, "RP1210SIM", 1000, 1);
            IFaultComponent component = new FaultComponent();

            IFaultInfo faultInfo = component.CreateFaultServices(info.GetPCLConnection(), FCProtocolType.PROTOCOL_TYPE_J1939).RetrieveFaultsInfo(1000, 1);

            IFaultList list = faultInfo.GetFaultList();
            // Each fault is cast to IJ1939DTC and flattened to "source/failure mode/count/status",
            // so the whole list can be compared in the driver's order.
            var dtcs = Enumerable.Range(0, list.GetFaultCount()).Select(i => (IJ1939DTC)list.GetFault(i))
                .Select(d => d.GetSource() + "/" + d.GetFailureMode() + "/" + d.GetOccurenceCount() + "/" + d.GetFaultStatus());
            Assert.Equal(new[] { "110/16/3/FC_FAULT_STATUS_ACTIVE", "100/1/1/FC_FAULT_STATUS_ACTIVE", "190/2/5/FC_FAULT_STATUS_INACTIVE" }, dtcs);
            Assert.Equal(FCLampStatus.FC_LAMP_ON, faultInfo.GetLampStatus(FCLampType.FC_LAMP_TYPE_RSL));
            Assert.Equal(FCLampStatus.FC_LAMP_OFF, faultInfo.GetLampStatus(FCLampType.FC_LAMP_TYPE_MIL));
            // Disposes the component once the assertions are done.
            component.DisposeFaultComponent();
        }
    }
}
