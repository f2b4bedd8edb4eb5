/*
 * Contract for devices with indexed float outputs, where separate flags tell whether outputs can
 * be set or read back, and changes raise an event.
 */
using System;

namespace CALBETOR.DeviceSDK.Output
{
    interface IAnalogOutputDevice
    {
         event System.EventHandler<AnalogChangedEventArgs> AnalogOutputChangedEvent;   
     
         int NumberOfAnalogOutputs { get; }
         bool CanSetAnalogOutput { get; }
         bool CanCheckAnalogOutput { get; }
         float CheckAnalogOutput(int outputIndex);
         void SetAnalogOutput(int outputIndex, float newValue);
    }
}
