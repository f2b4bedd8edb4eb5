/*
 * Shared constants: timeouts in milliseconds, default names and identifiers, and marker strings
 * for unknown channels.
 */
namespace CALBETOR.DeviceCommunicationLibrary
{
    public static class CALBETORConstants
    {
        //should not be changed
        public const int DefaultOperationTimeout_ms = 5000;
        /// <summary>
        /// 140000 ms is 140 seconds, 28 times the default operation timeout.
        /// </summary>
        public const int APUXMLConnectionTimeout_ms = 140000;
        public const string DefaultFD3XXName = "APUNAME";
        public const string DefaultFiberDefenderFactoryID = "fiberdefenderdevicefactory";
        public const string ShowAdvancedParameters = "Show advanced parameters";
        public const string CurrentValueProperty = "CurrentValue";
        public const string UNKNOWN_CHANNEL_FAULT_OFF_FLAG = "-FAULTOFF:";
        public const string UNKNOWN_CHANNEL_IDENTIFIER = "-UNKNOWNCHANNEL:";
    }

    
}
