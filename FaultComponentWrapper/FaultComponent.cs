/*
 * Opens native fault services on a PCL connection for the J1939 protocol only, wraps each in a
 * J1939FaultServices, and records the native pointer so that DisposeFaultComponent can destroy
 * every one it created. The list of pointers is shared between these two methods and guarded by a
 * lock. Disposal destroys the native objects that earlier wrappers were given.
 */
using System;
using System.Collections.Generic;

namespace FaultComponentWrapper
{
    /// <summary>
    /// Creates the native fault services and wraps them.
    /// </summary>
    public class FaultComponent : IFaultComponent
    {
        private readonly List<IntPtr> pfcFaultServices = new List<IntPtr>();

        public unsafe virtual IFaultServices CreateFaultServices(IntPtr pclConnection, FCProtocolType protocolType)
        {
            // Any other protocol gets null, and nothing native is created or recorded.
            if (FCProtocolType.PROTOCOL_TYPE_J1939 != protocolType)
            {
                return null;
            }
            pfc.IPFCFaultServices* faultServices = pfc.IPFCFaultServices.Create((pcl.PCLConnection*)pclConnection.ToPointer());
            lock (pfcFaultServices)
            {
                // The pointer is recorded before the wrapper is returned, so disposal destroys it
                // even if the caller never releases the wrapper.
                pfcFaultServices.Add((IntPtr)faultServices);
            }
            return new J1939FaultServices(pclConnection, faultServices);
        }

        public unsafe virtual void DisposeFaultComponent()
        {
            lock (pfcFaultServices)
            {
                foreach (IntPtr faultServices in pfcFaultServices)
                {
                    pfc.IPFCFaultServices.Destroy((pfc.IPFCFaultServices*)faultServices.ToPointer());
                }
                // Clearing the list keeps a second call from destroying the same pointers twice.
                pfcFaultServices.Clear();
            }
        }
    }
}
