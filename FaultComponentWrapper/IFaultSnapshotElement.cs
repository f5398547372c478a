using System;

namespace FaultComponentWrapper
{
    /// <summary>
    /// Single element within a snapshot.
    /// </summary>
    public interface IFaultSnapshotElement
    {
        /// <summary>
        /// Retrieves the protocol type
        /// </summary>
        /// <returns>Protocol type</returns>
        FCProtocolType GetProtocolType();

        /// <summary>
        /// Retrieves the parameter unit
        /// </summary>
        /// <returns>Unit of the element</returns>
        string GetParameterUnit();

        /// <summary>
        /// Retrieves the parameter value
        /// </summary>
        /// <returns>Value of the element</returns>
        string GetParameterValue();

        /// <summary>
        /// Retrieves the parameter name
        /// </summary>
        /// <returns>Name of the element</returns>
        string GetParameterName();
    };
}
