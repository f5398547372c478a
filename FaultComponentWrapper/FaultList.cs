/*
 * Wraps a native fault list with a managed list of J1939Fault wrappers that mirrors it.
 * InitialiseFaultList rebuilds the managed list from the native entries, and AddFault and
 * RemoveFault change both lists together. GetFaultCount and GetFault read only the managed copy,
 * so they match the native list only as far as these three methods have kept it in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FaultComponentWrapper
{
    /// <summary>
    /// FaultList class for J1939 protocol.
    /// This class provides the fault count.
    /// </summary>
    class FaultList : IFaultList
    {
        #region Native Pointers
        private unsafe pfc.IPFCFaultList * pfcFaultList;
        private List<IFault> faultList;
        #endregion
        #region Constructor
        public unsafe FaultList(pfc.IPFCFaultList  *pfcFaultList)
        {
            this.pfcFaultList = pfcFaultList;
            this.faultList = new List<IFault>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// The count of the managed list, which InitialiseFaultList fills from the native one.
        /// </summary>
        public virtual int GetFaultCount()
        {
            return faultList.Count;
        }
        public virtual IFault GetFault(int dtcIndex)
        {
            // An index outside 0 to count minus one throws ArgumentOutOfRangeException from List.
            return faultList[dtcIndex];
        }
        public virtual unsafe IFault AddFault()
        {
            // The native list creates the entry first, and the wrapper around it is then appended,
            // so the managed and native orders stay aligned.
            IFault fault = new J1939Fault(pfcFaultList->AddFault());
            faultList.Add(fault);
            return fault;
        }
        public virtual unsafe int RemoveFault(IFault dtc)
        {
            // The managed copy is updated first, and the native call's result code is returned
            // unchecked.
            faultList.Remove(dtc);
            return pfcFaultList->RemoveFault(((J1939Fault)dtc).GetPFCFault());
        }
        public virtual unsafe void InitialiseFaultList()
        {
            faultList.Clear();
            // The native count is read again on each pass rather than cached.
            for (int index = 0; index < pfcFaultList->GetFaultCount(); index++)
            {
                faultList.Add(new J1939Fault(pfcFaultList->GetFault(index)));
            }
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
