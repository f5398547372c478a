using System;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Stored per address in FaultProcessor.faultSystem; the sort order is defined by CompareTo.
    /// </summary>
    class DeviceFaultPair : IComparable
    {
        private IDevice device;

        private IFaults faults;

        /// <summary>
        /// Gets or sets the device to be stored.
        /// </summary>
        public IDevice Device
        {
            get
            {
                return device;
            }
            set
            {
                device = value;
            }
        }

        /// <summary>
        /// Gets or sets the faults to be stored.
        /// </summary>
        public IFaults Faults
        {
            get
            {
                return faults;
            }
            set
            {
                faults = value;
            }
        }

        /// <summary>
        /// Compares the device to the comparee. 
        /// Active fault comes first.
        /// Lower device address comes first if tie.
        /// </summary>
        /// <param name="comparee"></param>
        /// <returns>
        /// result 
        /// -1, if LHS device comes first.
        /// 0, if ties
        /// 1, if RHS device comes first
        /// </returns>
        public int CompareTo(object comparee)
        {
            int result = 0;

            if (comparee is DeviceFaultPair)
            {
                DeviceFaultPair pair = comparee as DeviceFaultPair;
                // Network is read through this.Device, so a pair with a null device throws
                // NullReferenceException instead of a mismatch.
                if (Device.Network == pair.device.Network)
                {
                    // Descending by active count, then by total count, then ascending by address.
                    // For example, (2 active, 5 total) comes before (2 active, 3 total), which
                    // comes before (1 active, 9 total).
                    if (this.Faults.ActiveFaults.Length < pair.Faults.ActiveFaults.Length)
                    {
                        result = 1;
                    }
                    else if (this.Faults.ActiveFaults.Length > pair.Faults.ActiveFaults.Length)
                    {
                        result = -1;
                    }
                    else if (this.Faults.ActiveFaults.Length + this.Faults.InactiveFaults.Length < pair.Faults.ActiveFaults.Length + pair.Faults.InactiveFaults.Length)
                    {
                        result = 1;
                    }
                    else if (this.Faults.ActiveFaults.Length + this.Faults.InactiveFaults.Length > pair.Faults.ActiveFaults.Length + pair.Faults.InactiveFaults.Length)
                    {
                        result = -1;
                    }
                    else if (device.Address < pair.device.Address)
                    {
                        result = -1;
                    }
                    else if (device.Address > pair.device.Address)
                    {
                        result = 1;
                    }
                    else
                    {
                        result = 0;
                    }
                }
                else
                {
                    // cannot compare devices from two different networks
                    throw new DeviceMismatchException();
                }
            }

            // A comparee that is not a DeviceFaultPair, including null, compares as equal instead
            // of throwing.
            return result;
        }
    }
}
