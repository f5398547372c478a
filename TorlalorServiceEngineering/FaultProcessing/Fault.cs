using System;
using System.Collections.Generic;

using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Defines a fault code.
    /// </summary>
    public class Fault : IFault, IComparable, ICloneable
    {
        #region Fields

        private uint source;
        private FaultSource sourceType;
        private uint failureMode;
        private uint occurrenceCount;
        private bool isActive;

        /// <summary>
        /// Maps each source kind to the network protocol it is reported on; two faults are
        /// comparable only when both kinds map to the same protocol.
        /// </summary>
        Dictionary<FaultSource, NetworkProtocol> network;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the Fault class.
        /// </summary>
        public Fault()
        {
            // Every constructor must build the protocol map, because CompareTo looks up both
            // source kinds in it and would fail on a null map.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the Fault class.
        /// </summary>
        public Fault(uint source, FaultSource sourceType, uint failureMode, uint occurrenceCount, bool isActive)
        {
            this.source = source;
            this.sourceType = sourceType;
            this.failureMode = failureMode;
            this.occurrenceCount = occurrenceCount;
            this.isActive = isActive;
            // Initialize touches only the protocol map, so calling it after the field assignments
            // leaves them unchanged.
            Initialize();
        }

        #endregion

        #region IFaultProperties Implementation

        /// <summary>
        /// Gets or sets the source of the fault.
        /// </summary>
        public uint Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// Gets or sets the type of the source of the fault.
        /// </summary>
        public FaultSource SourceType
        {
            get { return sourceType; }
            set { sourceType = value; }
        }

        /// <summary>
        /// Gets or sets the failure mode of the fault.
        /// </summary>
        public uint FailureMode
        {
            get { return failureMode; }
            set { failureMode = value; }
        }

        public uint OccurrenceCount
        {
            get { return occurrenceCount; }
            set { occurrenceCount = value; }
        }

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        #endregion

        #region IComparable Implementation

        /// <summary>
        /// Compares this fault to the specified object.  This method implements
        /// the IComparable interface.
        /// </summary>
        /// <param name="comparee">The object to compare to.</param>
        /// <returns>Integer that is less that zero if this instance precedes 
        /// the specified fault in the sort order, zero if this fault is equal 
        /// to the specified fault, and greater than zero if this instance follows the
        /// specified fault in sort order.</returns>
        public int CompareTo(object comparee)
        {
            int retVal = 0;

            if (comparee is IFault)
            {
                IFault faultComparee = (IFault)comparee;
                
                if (AreFaultsComparable(this, faultComparee))
                {
                    // Activity outranks source: an active fault sorts before an inactive one
                    // whatever their source numbers.
                    if (IsActive  && !faultComparee.IsActive)
                    {
                        retVal = -1;
                    }
                    else if (!IsActive && faultComparee.IsActive)
                    {
                        retVal = 1;
                    }
                    else
                    {
                        // Both faults share the same active state, so order by source number; for
                        // example, 100 against 40 gives 60 and this fault sorts after.
                        retVal = (int)Source - (int) faultComparee.Source;
                    }
                }
                else
                {
                    // Thrown without expected or actual kinds, so both of those properties keep
                    // their default values.
                    throw new FaultSourceMismatchException();
                }
            }
            else
            {
                // A null argument also ends up here, since null is not an IFault.
                throw new ArgumentException("object is not a valid Fault");
            }

            return retVal;
        }

        #endregion

        #region ICloneable Implementation

        /// <summary>
        /// Creates a deep copy of this instance of a Fault by cloning
        /// its public properties.
        /// </summary>
        /// <returns>A deep copy of this instance.</returns>
        public object Clone()
        {
            // The new instance builds its own protocol map through the constructor, so no map is
            // shared with this one.
            return new Fault(Source, SourceType, FailureMode, OccurrenceCount, IsActive);
        }

        #endregion

        #region Methods

        private bool AreFaultsComparable(IFault comparer, IFault comparee)
        {
            bool retVal = false;

            // A source kind missing from the map makes the Dictionary indexer throw
            // KeyNotFoundException rather than return false.
            if (network[comparer.SourceType] == network[comparee.SourceType])
            {
                retVal = true;
            }
            
            return retVal;
        }

        private void Initialize()
        {
            network = new Dictionary<FaultSource, NetworkProtocol>();
            // Pid and Sid both map to J1708, so those two kinds compare with each other but never
            // with Spn.
            network[FaultSource.Spn] = NetworkProtocol.J1939;
            network[FaultSource.Pid] = NetworkProtocol.J1708;
            network[FaultSource.Sid] = NetworkProtocol.J1708;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Overrides the base class to_string method content.
        /// </summary>
        /// <returns>A string representation of this fault</returns>
        public override string ToString()
        {
            string retValue = "Source:{0} SourceType:{1} FMI:{2} OC:{3} Active:{4}";

            return string.Format(retValue, source, sourceType, failureMode, occurrenceCount, isActive);
        }

        /// <summary>
        /// This method compares this fault to the specified object.
        /// The method only compares the non-literal member field data.
        /// </summary>
        /// <param name="obj">The fault being compared.</param>
        /// <returns>True if the objects are of equal.</returns>
        public override bool Equals(object obj)
        {
            bool retVal = false;
            IFault comparee = obj as IFault;

            // Null or non-fault objects are never equal to this one.
            if (comparee != null)
            {
                // Occurrence count and active state take part, so faults with the same source and
                // failure mode but different counts are unequal.
                if ((isActive == comparee.IsActive) &&
                    (occurrenceCount == comparee.OccurrenceCount) &&
                    (source == comparee.Source) &&
                    (sourceType == comparee.SourceType) &&
                    (failureMode == comparee.FailureMode))
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a hash value based upon the member field data.
        /// </summary>
        /// <returns>32 bit hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes exactly the five fields Equals compares, so two equal Fault instances get the
            // same hash code; the bool contributes 0 or 1.
            return (Convert.ToInt16(isActive) ^
                    (Int32)occurrenceCount ^
                    (Int32)source ^
                    Convert.ToInt16(sourceType) ^
                    (Int32)failureMode);
        }

        #endregion
    }
}
