using System;

namespace FaultComponentWrapper
{
    /// <summary>
    /// Creates the fault services for a PCL connection.
    /// </summary>
    public interface IFaultComponent
    {
        /// <summary>
        /// Creates the fault services of the given protocol on a PCL connection.
        /// </summary>
        /// <param name="pclConnection">the native PCL connection</param>
        /// <param name="protocolType">the protocol of the services</param>
        /// <returns>the fault services, null for an unsupported protocol</returns>
        IFaultServices CreateFaultServices(IntPtr pclConnection, FCProtocolType protocolType);

        /// <summary>
        /// Releases the fault services created by this component.
        /// </summary>
        void DisposeFaultComponent();
    };
}
