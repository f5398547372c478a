using System;

namespace FaultComponentWrapper
{
    public enum FCProtocolType
    {
        PROTOCOL_TYPE_J1939
    }

    public enum FCResetType
    {
        FC_RESET_TYPE_WARNING,
        FC_RESET_TYPE_SERVICE,
        FC_RESET_TYPE_ALL
    }

    /// <summary>
    /// The lamps, in the order the native fault info holds them.
    /// </summary>
    public enum FCLampType
    {
        FC_LAMP_TYPE_AWL,
        FC_LAMP_TYPE_MIL,
        FC_LAMP_TYPE_PL,
        FC_LAMP_TYPE_RSL
    }

    public enum FCLampStatus
    {
        FC_LAMP_OFF,
        FC_LAMP_ON,
        FC_LAMP_SLOW_FLASH,
        FC_LAMP_FAST_FLASH,
        FC_LAMP_CDT,
        FC_LAMP_RESERVED,
        FC_LAMP_ERROR,
        FC_LAMP_NOT_AVAILABLE
    }

    public enum FCFaultStatus
    {
        FC_FAULT_STATUS_ACTIVE,
        FC_FAULT_STATUS_INACTIVE
    }

    /// <summary>
    /// The result codes of the native fault component; apart from the RP1210 and PCL codes.
    /// </summary>
    public enum FCErrorCodes_t
    {
        FC_REQUEST_NOT_SUPPORTED = 0x301,
        FC_ACCESS_DENIED_SECURITY = 0x302,
        FC_DEVICE_BUSY = 0x303,
        FC_RESET_NO_ERROR = 0x304,
        FC_RESPONSE_PENDING = 0x305,
        FC_SPEED_DETECTED = pfc.PFCResult.SpeedDetected
    }

    public class FCException : Exception
    {
        private readonly int errorCode;

        public FCException(int errorCode) : base(((FCErrorCodes_t)errorCode).ToString())
        {
            this.errorCode = errorCode;
        }

        public int getErrorCode()
        {
            return errorCode;
        }
    }
}
