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
        public unsafe J1939FaultServices(System.IntPtr intptrPclconn,
            pfc.IPFCFaultServices* faultServices)
		{
            // The native pointers are stored as given, with no null check, so callers must pass
            // live objects that outlive this wrapper.
            pfcFaultServices = faultServices;
            connection = (pcl.PCLConnection*)intptrPclconn.ToPointer();
        }
        public void Release()
        {
            // Release only suppresses finalization of this wrapper and leaves both native pointers
            // untouched.
            System.GC.SuppressFinalize(this);
        }
    }
}
