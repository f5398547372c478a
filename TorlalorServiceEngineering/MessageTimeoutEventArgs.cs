/*
 * Event data for a message timeout: the device address and request ID, both fixed at construction
 * and read-only.
 */
using System;

internal class MessageTimeoutEventArgs : EventArgs
{
    uint deviceAddress;
    uint requestID;

    public uint DeviceAddress
    {
        get { return deviceAddress; }
    }
    public uint RequestID
    {
        get { return requestID; }
    }

    public MessageTimeoutEventArgs(uint deviceAddress, uint requestID)
    {
        this.deviceAddress = deviceAddress;
        this.requestID = requestID;
    }
}
