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
        public unsafe FaultInfo(pfc.IPFCFaultInfo* faultInfo)
        {
            this.faultInfo = faultInfo;
            this.faultList = new FaultList(faultInfo->GetFaultList());
            this.faultList.InitialiseFaultList();
        }
        /// <summary>
        /// Returns the managed list built from the native one.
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
            return faultInfo;
        }
        public virtual unsafe FCLampStatus GetLampStatus(FCLampType lampType)
        {
            return (FCLampStatus)faultInfo->GetLampStatus((int)lampType);
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
