using System;
namespace FaultComponentWrapper
{
    class J1939Fault : IJ1939DTC
    {
        unsafe private pfc.IPFCFault* pfcFault;
        public unsafe J1939Fault(pfc.IPFCFault* fault)
        {
            // The native fault pointer is stored without a null check and returned unchanged.
            pfcFault = fault;
        }
        public virtual unsafe pfc.IPFCFault* GetPFCFault()
        {
            return pfcFault;
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
