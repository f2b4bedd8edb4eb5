/*
 * Defines the device error types: DeviceException is the base, with subclasses for a device that
 * is not connected, a failed exchange and an unsupported device. Each parameterless constructor
 * supplies a fixed default message, and a handler that catches DeviceException also catches all
 * three subclasses.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary {
    [Serializable]
    public class DeviceException : Exception {
        public DeviceException()
            : base("Device Exception") {
        }
        /// <summary>
        /// Passes the caller's text through unchanged as the exception Message.
        /// </summary>
        public DeviceException(String message)
            : base(message) {
        }
    }

    [Serializable]
    public class DeviceNotConnectedException : DeviceException {
        public DeviceNotConnectedException()
            : base("Device Not Connected Exception") {
        }
        public DeviceNotConnectedException(String message)
            : base(message) {
        }
    }

    [Serializable]
    public class DeviceCommunicationFailureException : DeviceException {
        public DeviceCommunicationFailureException()
            : base("Device Communication Failure Exception") {
        }
        public DeviceCommunicationFailureException(String message)
            : base(message) {
        }
    }

    [Serializable]
    public class DeviceNotSupportedException : DeviceException {
        public DeviceNotSupportedException()
            : base("Device Not Supported Exception") {
        }
        public DeviceNotSupportedException(String message)
            : base(message) {
        }
    }
}
