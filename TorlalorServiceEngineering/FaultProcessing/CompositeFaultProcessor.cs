using System;
using Torlalor.ServiceEngineering.NetworkCommunication;

namespace Torlalor.ServiceEngineering.FaultProcessing
{
    /// <summary>
    /// Class for composite protocol fault processor.
    /// </summary>
    class CompositeFaultProcessor : FaultProcessor
    {
        /// <summary>
        /// The available fault processor array.
        /// </summary>
        private FaultProcessor[] faultProcessorArray;

        /// <summary>
        /// Constructor for SAE J1939 and CAN protocol fault processor.
        /// </summary>
        /// <param name="faultProcessorArray">The fault processor array containing SAE J1939 fault processor and CAN fault processor.</param>
        internal CompositeFaultProcessor(params FaultProcessor[] faultProcessorArray)
        {
            // The array is used as given, and every call below is forwarded to each processor in
            // array order.
            this.faultProcessorArray = faultProcessorArray;
        }

        /// <summary>
        /// Starts a read fault process for composite protocol.
        /// </summary>
        public override void ReadFaults()
        {
            // The J1939 read waits at this gate until the J1708 read has opened its network.
            FaultProcessor.faultReadingEvent.Reset();
            // scan through all available fault processors to read faults
            foreach (FaultProcessor faultProcessor in faultProcessorArray)
            {
                // Each processor queues its own pool read, so the reads run concurrently and each
                // one raises events on its own processor.
                faultProcessor.ReadFaults();
            }
        }

        /// <summary>
        /// Gets devices with support from composite fault processor.
        /// </summary>
        /// <returns>The device array available.</returns>
        public override IDevice[] GetDevices()
        {
            // Devices cannot be merged across processors, because CompareTo throws for devices on
            // different networks; callers must ask each processor directly.
            throw new ArgumentException("Protocol not supported");
        }

        /// <summary>
        /// Gets faults with support from composite fault processor.
        /// </summary>
        /// <param name="device">The device specified to retrieve faults from.</param>
        /// <returns>Faults on the device specified.</returns>
        public override IFaults GetFaults(IDevice device)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Requests to reset all inactive faults on all devices in both networks.
        /// </summary>
        /// <returns>True if there is inactive fault, false otherwise.</returns>
        public override bool ResetInactiveFaults()
        {
            bool requested = false;
            foreach (FaultProcessor faultProcessor in faultProcessorArray)
            {
                // The call comes first, so the || does not short-circuit; every processor is asked
                // to reset even after one has returned true.
                requested = faultProcessor.ResetInactiveFaults() || requested;
            }

            return requested;
        }

        /// <summary>
        /// Requests to reset all inactive faults on the device corresponding to the specified address.
        /// </summary>
        /// <param name="deviceAddress">The device address.</param>
        /// <returns>True if there is inactive fault, false otherwise.</returns>
        public override bool ResetInactiveFaults(uint deviceAddress)
        {
            bool requested = false;
            foreach (FaultProcessor faultProcessor in faultProcessorArray)
            {
                // Each processor is asked about the same address. ResetInactiveFaults(uint) throws
                // KeyNotFoundException for an address it has not recorded, which stops the loop.
                requested = faultProcessor.ResetInactiveFaults(deviceAddress) || requested;
            }

            return requested;
        }
    }
}
