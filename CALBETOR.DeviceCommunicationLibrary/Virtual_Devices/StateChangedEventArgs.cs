/*
 * Read-only snapshot of a device's state text, link flag and update time, passed with
 * ChannelStateChangedEvent by channels and by the platform that re-raises zone events.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    public class StateChangedEventArgs : EventArgs
    {
        public String State { get; private set; }
        public Boolean IsCommunicating { get; private set; }
        public DateTime UpdateTime { get; private set; }

        public StateChangedEventArgs(String state, Boolean isCommunicating, DateTime updateTime)
        {
            State = state;
            IsCommunicating = isCommunicating;
            UpdateTime = updateTime;
        }
    }
}
