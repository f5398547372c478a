using System;

namespace FaultComponentWrapper
{
    // provides fault snapshot info for J1939 protocol.
    class FaultSnapshot : IFaultSnapshot
    {
        public FaultSnapshot() { }
        /// <summary>
        /// Release only suppresses finalization, and this class holds no native state.
        /// </summary>
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
