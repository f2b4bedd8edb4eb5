/*
 * Holds one detection's ID, event name, details and time. The constructor parses the time string,
 * reads it as local when it has no zone, and converts it to UTC, so a null or unparseable time
 * throws.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    public class DetectionEventArgs : EventArgs
    {
        public String ID { get; private set; }
        public String Event { get; private set; }
        public DateTime UpdateTime { get; private set; }
        public String Details { get; private set; }

        public DetectionEventArgs(String id, String detectionEvent, String time, String details)
        {
            ID = id;
            Event = detectionEvent;
            UpdateTime = DateTime.Parse(time, null, (System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeLocal));
            Details = details;
        }
    }
}
