/*
 * Holds a device's fault lists and lamp states. The active and inactive arrays are kept by
 * reference and can be replaced, while lamp states live in a private dictionary copied on
 * construction. Count adds the two array lengths, and a lamp never set reads as Off. Clone copies
 * both arrays and the dictionary but shares the IFault objects themselves.
 */
using System;
using System.Collections.Generic;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// The active and inactive faults of a device, with its lamps.
    /// </summary>
    public class Faults : IFaults
    {
        private IFault[] activeFaults;
        private IFault[] inactiveFaults;
        private Dictionary<LampType, LampStatus> lampStatus;

        public Faults()
            : this(new IFault[0], new IFault[0], new Dictionary<LampType, LampStatus>())
        {
        }

        public Faults(IFault[] activeFaults, IFault[] inactiveFaults, Dictionary<LampType, LampStatus> lampStatus)
        {
            this.activeFaults = activeFaults;
            this.inactiveFaults = inactiveFaults;
            // Copying the dictionary keeps later changes by the caller, or by a clone, out of this
            // instance's lamps.
            this.lampStatus = new Dictionary<LampType, LampStatus>(lampStatus);
        }

        public long Count
        {
            // A null array makes Count throw; the parameterless constructor starts with two empty
            // arrays, giving 0.
            get { return activeFaults.Length + inactiveFaults.Length; }
        }

        public IFault[] ActiveFaults
        {
            get { return activeFaults; }
            // The setter stores the caller's array as it is, so later changes to that array show
            // here.
            set { activeFaults = value; }
        }

        public IFault[] InactiveFaults
        {
            get { return inactiveFaults; }
            set { inactiveFaults = value; }
        }

        public LampStatus GetLampStatus(LampType lamp)
        {
            LampStatus status;
            return lampStatus.TryGetValue(lamp, out status) ? status : LampStatus.Off;
        }

        public void SetLampStatus(LampType lamp, LampStatus status)
        {
            lampStatus[lamp] = status;
        }

        /// <summary>
        /// Copies the arrays, so that sorting the clone leaves these faults in their order.
        /// </summary>
        public object Clone()
        {
            return new Faults((IFault[])activeFaults.Clone(), (IFault[])inactiveFaults.Clone(), lampStatus);
        }
    }
}
