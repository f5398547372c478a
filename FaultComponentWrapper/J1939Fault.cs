/*
 * Forwards each call straight to a native fault object, so values are read live and nothing is
 * cached. GetPFCFault hands the pointer back, for example to FaultList.RemoveFault, so the native
 * list can find its own entry.
 */
using System;
namespace FaultComponentWrapper
{
    class J1939Fault : IJ1939DTC
    {
        unsafe private pfc.IPFCFault* pfcFault;
        public unsafe J1939Fault(pfc.IPFCFault* fault)
        {
            pfcFault = fault;
        }
        public virtual unsafe pfc.IPFCFault* GetPFCFault()
        {
            return pfcFault;
        }
        public virtual unsafe void SetFailureMode(int dtcFailureMode)
        {
            pfcFault->SetFailureMode(dtcFailureMode);
        }
        public virtual unsafe void SetSource(int dtcSource)
        {
            pfcFault->SetSource(dtcSource);
        }
        public virtual unsafe int GetFailureMode()
        {
            return pfcFault->GetFailureMode();
        }
        public virtual unsafe int GetSource()
        {
            return pfcFault->GetSource();
        }
        public virtual unsafe int GetOccurenceCount()
        {
            return pfcFault->GetOccurenceCount();
        }
        public virtual unsafe FCFaultStatus GetFaultStatus()
        {
            // IsActive gives a two-way mapping: true becomes FC_FAULT_STATUS_ACTIVE and false
            // becomes FC_FAULT_STATUS_INACTIVE, and no other status can come out.
            return pfcFault->IsActive() ? FCFaultStatus.FC_FAULT_STATUS_ACTIVE : FCFaultStatus.FC_FAULT_STATUS_INACTIVE;
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
