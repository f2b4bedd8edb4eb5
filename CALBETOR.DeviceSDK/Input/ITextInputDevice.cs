/*
 * Contract for devices with indexed text inputs that are read as strings and report changes
 * through an event.
 */
using System;

namespace CALBETOR.DeviceSDK.Input
{
    interface ITextInputDevice
    {
        event System.EventHandler<TextChangedEventArgs> TextInputChangedEvent;

        int NumberOfTextInputs { get; }
        bool CanReadTextInputs { get; }
        string ReadTextInput(int inputIndex);
    }
}
