/*
 * Event data for a state change: pairs a network protocol with the fault model state reported for
 * it, both fixed when the object is built and exposed read-only.
 */
using System;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    internal class StateChangeEventArgs : EventArgs
    {
        private NetworkCommunication.NetworkProtocol protocol;
        private FaultModelState state;

        public StateChangeEventArgs(NetworkCommunication.NetworkProtocol protocol, FaultModelState state)
        {
            this.protocol = protocol;
            this.state = state;
        }

        public NetworkCommunication.NetworkProtocol Protocol
        {
            get
            {
                return protocol;
            }
        }

        public FaultModelState State
        {
            get
            {
                return state;
            }
        }
    }
}
