/*
 * Contract for devices with indexed on/off inputs that can be read by index and report changes
 * through an event.
 */
using System;


namespace CALBETOR.DeviceSDK.Input
{
    public interface IDigitalInputDevice
    {
         event System.EventHandler<DigitalChangedEventArgs> DigitalInputChangedEvent;   
     
         int NumberOfDigitalInputs { get; }
         bool CanReadDigitalInputs { get; }
         bool ReadDigitalInput(int inputIndex);
    }
}
