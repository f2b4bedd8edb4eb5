using System;
using System.Runtime.InteropServices;

namespace CALBETOR.DeviceSDK.Input
{
    /// <summary>
    /// NotifyAlarmStatus Event Arguments
    /// </summary>
    [ComVisible(true),
     ClassInterface(ClassInterfaceType.None)]
    [Guid("F544D689-EA62-4BCC-BC0F-ADB39CFA9839")]
    [Serializable]
    public class AlarmEventArgs : EventArgs
    {
      public IGeneralDevice Device { get; private set; }
      public AlarmType Type { get; private set; }
      public AlarmStatus Status { get; private set; }
      public DateTime Time { get; private set; }
      public string ChildDeviceName { get; private set; }

      /// <summary>
      /// Only the device is required; the type defaults to Alarm and the status to
      /// AlarmInstant.
      /// </summary>
      public AlarmEventArgs(IGeneralDevice device, AlarmType type = AlarmType.Alarm, AlarmStatus status = AlarmStatus.AlarmInstant, DateTime time = default(DateTime),  string childDeviceName = null)
      {
        this.Device = device;
        this.Type = type;
        this.Status = status;
        // Default time is DateTime.MinValue, not the current time.
        this.Time = time;
        // Null when the event is for the device itself rather than a named channel.
        this.ChildDeviceName = childDeviceName;
      }
    }
}
