using System;
namespace FaultComponentWrapper
{
    /// <summary>
    /// FaultInfo class for J1939 protocol.
    /// This class provides property calls to get the list of DTCs related to J1939.
    /// </summary>
    class FaultInfo : IFaultInfo
    {
        unsafe private pfc.IPFCFaultInfo* faultInfo;
        private IFaultList faultList ;
        /// <summary>
        /// Returns the stored managed list as is, which may be null.
        /// </summary>
        public virtual IFaultList GetFaultList()
        {
            return faultList;
        }
        /// <summary>
        /// Hands out the raw native pointer, so the caller must not use it after the native object
        /// is gone.
        /// </summary>
        unsafe public virtual  pfc.IPFCFaultInfo* GetPFCFaultInfo()
        {
            return (faultInfo);
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
