/*
 * Holds no state and implements no interface, and Release only suppresses finalization.
 */
using System;
namespace FaultComponentWrapper
{
    class J1939FaultStatusMonitor
    {
        public J1939FaultStatusMonitor() { 
        }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
