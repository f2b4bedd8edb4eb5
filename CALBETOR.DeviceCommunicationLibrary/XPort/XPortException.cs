/*
 * Thrown for XPort packets that are too short for a header or carry an unknown or unexpected
 * command code.
 */
using System;

namespace CALBETOR.DeviceCommunicationLibrary.XPort {
    [Serializable]
    public class XPortException : Exception {
        public XPortException() : base() { }
        public XPortException(String message) : base(message) { }
    }
}
