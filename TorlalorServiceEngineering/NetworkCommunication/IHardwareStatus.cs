/*
 * Declares a read-only snapshot of adapter hardware state, returned by INetwork.GetHardwareStatus,
 * with a three-valued location enum.
 */
namespace Torlalor.ServiceEngineering.NetworkCommunication
{
    using System;

    public enum DeviceLocationEnum
    {
        Internal,
        External,
        Unknown
    };

	public interface IHardwareStatus
	{
        bool DeviceLocated { get; }

        DeviceLocationEnum DeviceLocation { get; }

        UInt32 NumClients { get; }

        bool LinkActive { get; }

        bool TrafficDetected { get; }

        bool BusOff { get; }
    }
}
