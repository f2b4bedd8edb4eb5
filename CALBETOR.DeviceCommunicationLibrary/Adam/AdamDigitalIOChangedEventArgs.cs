/*
 * Carries one digital input change: the device, its 0-based channel and the new value. Adam6000
 * raises it only when the stored value differs.
 */
using System;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    public class AdamDigitalIOChangedEventArgs : EventArgs
    {
        public IAdam6000 Device { get; private set; }
        public int Channel { get; private set;}
        public bool Value { get; private set; }

        public AdamDigitalIOChangedEventArgs(IAdam6000 device, int channel, bool value)
        {
            this.Device = device;
            this.Channel = channel;
            this.Value = value;
        }
    }
}
