/*
 * Carries the XML text of a settings change request raised through RequestChangeSettingsEvent.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    class ChangeSettingsEventArgs : EventArgs
    {
        internal String SettingsXML { get; private set; }
        internal ChangeSettingsEventArgs(String xml)
        { SettingsXML = xml; }
    }
}
