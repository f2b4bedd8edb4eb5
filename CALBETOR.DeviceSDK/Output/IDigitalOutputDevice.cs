/*
 * Contract for devices with indexed on/off outputs, where separate flags tell whether outputs can
 * be set or read back, and changes raise an event.
 */
using System;

namespace CALBETOR.DeviceSDK.Output
{
    public interface IDigitalOutputDevice
    {
         event System.EventHandler<DigitalChangedEventArgs> DigitalOutputChangedEvent;   
     
         int NumberOfDigitalOutputs { get; }
         bool CanSetDigitalOutput { get; }
         bool CanCheckDigitalOutput { get; }
         bool CheckDigitalOutput(int outputIndex);
         void SetDigitalOutput(int outputIndex, bool newValue);
    }
}
