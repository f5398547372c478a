namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    /// <summary>
    /// Supported protocols.
    /// </summary>
    public enum NetworkProtocol
    {
        /// <summary>
        /// J1708
        /// </summary>
        J1708 = 0,
        /// <summary>
        /// J1939
        /// </summary>
        J1939 = 1,
        /// <summary>
        /// All protocols.
        /// </summary>
        All = 2
    }
}
