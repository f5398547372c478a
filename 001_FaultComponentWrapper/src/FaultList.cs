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
            // The native pointer is kept but never read here.
            this.pfcFaultList = pfcFaultList;
            // A new list always starts empty, so the count begins at zero.
            this.faultList = new List<IFault>();
        }
        #endregion
        #region Methods
        /// <summary>
        /// The count comes from the managed list, not the native one, so a new instance reports 0.
        /// </summary>
        public virtual int GetFaultCount()
        {
            return (faultList.Count);
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
