/*
 * A stateless IJ1939SnapshotParameter whose Release only tells the garbage collector to skip
 * finalization.
 */
using System;
namespace FaultComponentWrapper
{
    class J1939FaultSnapshotElement : IJ1939SnapshotParameter

    {
        public J1939FaultSnapshotElement() { }
        public void Release()
        {
            System.GC.SuppressFinalize(this);
        }
    }
}
