namespace CALBETOR.Simulators
{
    /// <summary>
    /// Shared names, detection states and formats used by the simulated alarm processing units and
    /// their zones.
    /// </summary>
    public static class APUConstants
    {
        // device type names
        public const string FD3XX_APU = "FD34x APU";
        public const string FD3XX_CHANNEL = "FD34x Channel";
        public const string FD3XX_DEFAULT_CHANNEL_NAME = "CH";
        public const string FD5XX_APU = "SPIDR APU";
        public const string FD5XX_HYPERZONE = "SPIDR Hyperzone";
        public const string FD5XX_ZONE = "SPIDR Zone";

        public const string FD5XX_DEFAULT_HYPERZONE_NAME = "HZONE-";
        public const string FD5XX_DEFAULT_ZONE_NAME = "ZONE-";

        /// <summary>
        /// Upper limit on hyperzones for an FD5XX APU.
        /// </summary>
        public const int FD5XX_MAXHZONES = 25;

        // detection states (part of the state machine).
        public const string DETECTION_FAULT = "Fault";
        public const string DETECTION_INTRUSION = "Intrusion";
        public const string DETECTION_SECURE = "Secure";
        public const string DETECTION_TAMPER = "Tamper";
        /// <summary>
        /// A tamper-state value; it is named differently from its constant name.
        /// </summary>
        public const string DETECTION_TAMPER_OPEN = "Open";

        // Different states indication a detection state
        public const string SENSOR = "Sensor";
        public const string STATE_FAIL = "Fail";
        public const string STATE_OK = "OK";
        public const string STATE_SECURE = "Secure";

        // general constants

        /// <summary>
        /// Gets the the string that comes before the Alarm ID number.
        /// </summary>
        /// <remarks>
        /// "DSU" = Discrete Sensor Unit (channel).
        /// Now it is the SmartZone (SZ), even though the serial numbers are different.
        /// </remarks>
        public const string APU_ALARM_ID_PREFIX = "SZ";
        /// <summary>
        /// Zero-padded to three digits, so alarm 7 becomes "SZ007" with the prefix. Numbers above
        /// 999 are not truncated.
        /// </summary>
        public const string APU_ALARM_ID_NUMBER_FORMAT = "000";
        /// <summary>
        /// Millisecond ISO-style timestamp without an offset; the zone is carried separately as
        /// APU_TIME_ZONE.
        /// </summary>
        public const string APU_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        public const string APU_TIME_ZONE = "GMT";

    }
}
