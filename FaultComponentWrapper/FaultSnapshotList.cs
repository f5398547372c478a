/*
 * An empty IFaultSnapshotList whose Release only suppresses finalization of the instance.
 */
using System;

namespace FaultComponentWrapper
{
    class FaultSnapshotList : IFaultSnapshotList
    {
        public FaultSnapshotList() { }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
