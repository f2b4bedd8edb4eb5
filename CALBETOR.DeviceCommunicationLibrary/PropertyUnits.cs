using System;

namespace CALBETOR.DeviceCommunicationLibrary
{
    /// <summary>
    /// Units for this property. Used when this property needs a unit
    /// like meters when dealing with the APU Version and Section properties
    /// </summary>
    public enum PropertyUnits
    {
        /// <summary>
        /// Unit attached to a property value. None means no unit is shown.
        /// </summary>
        None, Second, Meter, Decibel
    }
}
