/*
 * Contract for devices with indexed string outputs, where separate flags tell whether outputs can
 * be set or read back, and changes raise an event.
 */
using System;

namespace CALBETOR.DeviceSDK.Output
{
    interface ITextOutputDevice
    {
        event System.EventHandler<TextChangedEventArgs> TextOutputChangedEvent;

        int NumberOfTextOutputs { get; }
        bool CanSetTextOutput { get; }
        bool CanCheckTextOutput { get; }
        string CheckTextOutput(int outputIndex);
        void SetTextOutput(int outputIndex, string newValue);
    }
}
