/*
 * Contract for devices with indexed analog inputs that are read as floats and report changes
 * through an event.
 */
using System;

namespace CALBETOR.DeviceSDK.Input
{
    interface IAnalogInputDevice
    {
        event System.EventHandler<AnalogChangedEventArgs> AnalogInputChangedEvent;

        int NumberOfAnalogInputs { get; }
        bool CanReadAnalogInput { get; }
        float ReadAnalogInput(int inputIndex);
    }
}
