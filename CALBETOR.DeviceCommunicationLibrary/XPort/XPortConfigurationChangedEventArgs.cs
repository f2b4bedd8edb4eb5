/*
 * Event data naming the XPort device whose configuration changed, exposed through the read-only
 * Device property.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    public class XPortConfigurationChangedEventArgs : EventArgs {
        public IXPort Device { get; private set; }
        public XPortConfigurationChangedEventArgs(IXPort device) {
            this.Device = device;
        }
    }
}
