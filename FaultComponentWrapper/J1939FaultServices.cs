/*
 * Routes J1939 fault operations to a native fault-services object. RetrieveFaultsInfo returns a
 * FaultInfo whose fault list is filled as it is constructed. SetBlockedFaults and
 * ClearBlockedFaults pass that FaultInfo's native pointer back with flag 1 or 0. The two reset
 * methods turn a non-Ok native result into an FCException, while the monitoring and blocked-fault
 * calls ignore result codes.
 */
using System;
namespace FaultComponentWrapper
{
    /// <summary>
    /// J1939FaultServices
    /// This class wraps all the methods and property calls for J1939 functionalities. 
    /// </summary>
    class J1939FaultServices : IJ1939FaultServices
    {
        unsafe private pfc.IPFCFaultServices* pfcFaultServices ;
        unsafe private pcl.PCLConnection * connection;
        /// <summary>
        /// Holds the handler from StartFaultStatusMonitoring until StopFaultStatusMonitoring clears
        /// it.
        /// </summary>
        private IFaultStatusMonitor faultStatusMonitor;
        public unsafe J1939FaultServices(System.IntPtr pclConnection,
            pfc.IPFCFaultServices* faultServices)
		{
            pfcFaultServices = faultServices;
            // IntPtr.ToPointer yields the raw address, which is cast to the connection type.
            connection = (pcl.PCLConnection*)pclConnection.ToPointer();
        }
        public virtual unsafe void StartFaultStatusMonitoring(IFaultStatusMonitor responseHandler)
        {
            faultStatusMonitor = responseHandler;
            pfcFaultServices->StartFaultStatusMonitoring();
        }
        public virtual unsafe void StopFaultStatusMonitoring()
        {
            // Native monitoring is stopped before the handler reference is dropped.
            pfcFaultServices->StopFaultStatusMonitoring();
            faultStatusMonitor = null;
        }
        public virtual unsafe IFaultInfo RetrieveFaultsInfo(int timeOutMsec, int retryCount)
        {
            return new FaultInfo(pfcFaultServices->RetrieveFaultsInfo(timeOutMsec, retryCount));
        }
        public virtual unsafe void SetBlockedFaults(IFaultInfo dtcCollection)
        {
            // The cast requires a FaultInfo instance; flag 1 blocks the listed faults.
            pfcFaultServices->SetBlockedFaults(((FaultInfo)dtcCollection).GetPFCFaultInfo(), 1);
        }
        public virtual unsafe void ClearBlockedFaults(IFaultInfo dtcCollection)
        {
            // Same native call as blocking, with flag 0 to unblock.
            pfcFaultServices->SetBlockedFaults(((FaultInfo)dtcCollection).GetPFCFaultInfo(), 0);
        }
        public virtual unsafe void ResetAllFaults(FCResetType resetType)
        {
            CheckResult(pfcFaultServices->ResetAllFaults((int)resetType));
        }
        public virtual unsafe bool ResetAllInactiveFaults()
        {
            CheckResult(pfcFaultServices->ResetAllInactiveFaults());
            // True is returned only when the check passes; a failure throws, so false is never
            // returned.
            return true;
        }
        private static void CheckResult(int result)
        {
            if (pfc.PFCResult.Ok != result)
            {
                throw new FCException(result);
            }
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
