/*
 * Builds the XML messages a simulated sensor sends: configuration reports, ping responses, status
 * reports, tamper reports, detection reports and platform status reports. Shared static XElement
 * templates hold each message's fixed shape and default values. Every Get method deep-copies a
 * template through the XElement copy constructor before writing the device name and type into it,
 * so the shared templates keep their empty placeholders for later calls.
 * GetFullConfigurationReport assembles a configuration report from the setting templates, fills
 * per-processor names from a "{0}" placeholder, and appends the list from
 * GetGlobalConfigurationSettings as its last block. GetXElementStringWithDeclaration turns any
 * finished element into text with an XML declaration in front.
 */
namespace CALBETOR.Simulators
{
    using System;
    using System.Xml.Linq;

    public static class ICDMessages
    {
        /// <summary>
        /// Attribute names that match the literal names the templates below are built with.
        /// ATTRIBUTE_NAME is the one read back by GetFullConfigurationReport, so it must stay equal
        /// to the "Name" used in the templates.
        /// </summary>
        public const string ATTRIBUTE_CURRENT_VALUE = "CurrentValue";
        public const string ATTRIBUTE_MESSAGE_TYPE = "MessageType";
        public const string ATTRIBUTE_MAXIMUM_VALUE = "MaximumValue";
        public const string ATTRIBUTE_MINIMUM_VALUE = "MinimumValue";
        public const string ATTRIBUTE_NAME = "Name";
        public const string ATTRIBUTE_OPTION = "Option";
        public const string ATTRIBUTE_SELECTED = "Selected";
        public const string ATTRIBUTE_STATUS = "Status";
        public const string ATTRIBUTE_UNITS = "Units";
        public const string ATTRIBUTE_ZONE = "Zone";

        /// <summary>
        /// Configuration templates come in two shapes. A ConfigurationOptionBlock carries a Name,
        /// Units of None, and two ConfigurationOption children, Enabled and Disabled, each with a
        /// Selected flag; in every block here exactly one of the two is true. A
        /// ConfigurationSetting carries a range in MinimumValue and MaximumValue and a CurrentValue
        /// default inside it, e.g. Gain runs from 1 to 50 and starts at 20. The fields are
        /// readonly, but the XElement objects are mutable, so all edits are made on copies.
        /// </summary>
        public static readonly XElement CONFIG_ALARM_A_RELAY = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Alarm A Relay"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", false) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", true) }) });
        public static readonly XElement CONFIG_ALARM_B_RELAY = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Alarm B Relay"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", false) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", true) }) });
        public static readonly XElement CONFIG_COMB_REJECT_FILTER = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Comb Reject Filter"), new XAttribute("Units", "Hz"), new XAttribute("MinimumValue", 0), new XAttribute("MaximumValue", 300), new XAttribute("CurrentValue", 0) });
        public static readonly XElement CONFIG_FAULT_RELAY = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Fault Relay"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", false) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", true) }) });
        public static readonly XElement CONFIG_GAIN = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Gain"), new XAttribute("Units", "None"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 50), new XAttribute("CurrentValue", 20) });
        /// <summary>
        /// The Proc templates hold "{0}" in their Name. GetFullConfigurationReport replaces it with
        /// the processor number on each copy, so these originals must keep the placeholder.
        /// </summary>
        public static readonly XElement CONFIG_PROC_DURATION_OF_SIGNAL = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Duration of Signal"), new XAttribute("Units", "Deciseconds"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 25), new XAttribute("CurrentValue", 3) });
        public static readonly XElement CONFIG_PROC_EVENT_COUNT = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Event Count"), new XAttribute("Units", "None"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 100), new XAttribute("CurrentValue", 3) });
        public static readonly XElement CONFIG_PROC_EVENT_MASK = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Event Mask"), new XAttribute("Units", "Deciseconds"), new XAttribute("MinimumValue", 0), new XAttribute("MaximumValue", 100), new XAttribute("CurrentValue", 2) });
        public static readonly XElement CONFIG_PROC_EVENT_WINDOW = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Event Window"), new XAttribute("Units", "Deciseconds"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 200), new XAttribute("CurrentValue", 50) });
        public static readonly XElement CONFIG_PROC_HIGH_FREQ_LIMIT = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} High Freq Limit"), new XAttribute("Units", "Hz"), new XAttribute("MinimumValue", 10), new XAttribute("MaximumValue", 600), new XAttribute("CurrentValue", 600) });
        public static readonly XElement CONFIG_PROC_LEVEL_OF_SIGNAL = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Level of Signal"), new XAttribute("Units", "dB"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 40), new XAttribute("CurrentValue", 10) });
        public static readonly XElement CONFIG_PROC_LOW_FREQ_LIMIT = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Low Freq Limit"), new XAttribute("Units", "Hz"), new XAttribute("MinimumValue", 10), new XAttribute("MaximumValue", 600), new XAttribute("CurrentValue", 200) });
        public static readonly XElement CONFIG_PROC_LOW_LEVEL_TOLERANCE = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Proc {0} Low Level Tolerance"), new XAttribute("Units", "db"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 10), new XAttribute("CurrentValue", 5) });
        public static readonly XElement CONFIG_PROCESSOR_1 = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Processor 1"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", true) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", false) }) });
        public static readonly XElement CONFIG_PROCESSOR_2 = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Processor 2"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", true) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", false) }) });
        public static readonly XElement CONFIG_SENSITIVITY = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Sensitivity"), new XAttribute("Units", "None"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 100), new XAttribute("CurrentValue", 20) });
        public static readonly XElement CONFIG_SHOW_ADVANCED_PARAMETERS = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Show advanced parameters"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", true) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", false) }) });
        public static readonly XElement CONFIG_TAMPER = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Tamper"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", false) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", true) }) });
        public static readonly XElement CONFIG_USER_CONTROLLED_RELAY_MODE = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "User controlled relay mode"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", false) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", true) }) });
        public static readonly XElement CONFIG_WIND_PROCESSING = new XElement("ConfigurationOptionBlock", new object[] { new XAttribute("Name", "Wind Processing"), new XAttribute("Units", "None"), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Enabled"), new XAttribute("Selected", true) }), new XElement("ConfigurationOption", new object[] { new XAttribute("Option", "Disabled"), new XAttribute("Selected", false) }) });
        public static readonly XElement CONFIG_WIND_REJECT_FACTOR = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "Wind Reject Factor"), new XAttribute("Units", "MilesPerHour"), new XAttribute("MinimumValue", 20), new XAttribute("MaximumValue", 80), new XAttribute("CurrentValue", 50) });
        public static readonly XElement CONFIG_XML_REPORT_INTERVAL = new XElement("ConfigurationSetting", new object[] { new XAttribute("Name", "XML report interval"), new XAttribute("Units", "Deciseconds"), new XAttribute("MinimumValue", 1), new XAttribute("MaximumValue", 600), new XAttribute("CurrentValue", 10) });
        /// <summary>
        /// Element names the Get methods use to walk the templates, e.g. DeviceIdentification and
        /// then DeviceName. Each must equal the literal used when the templates are built, or
        /// Element returns null and the following Value write throws.
        /// </summary>
        public const string NODE_COMMAND = "Command";
        public const string NODE_COMMAND_MESSAGE = "CommandMessage";
        public const string NODE_COMMAND_PING = "Ping";
        public const string NODE_COMMAND_SIMPLE = "SimpleCommand";
        public const string NODE_COMMUNICATION_STATE = "CommunicationState";
        public const string NODE_CONFIGURATION_OPTION = "ConfigurationOption";
        public const string NODE_CONFIGURATION_OPTION_BLOCK = "ConfigurationOptionBlock";
        public const string NODE_CONFIGURATION_SETTING = "ConfigurationSetting";
        public const string NODE_DETAILS = "Details";
        public const string NODE_DETECTION = "Detection";
        public const string NODE_DETECTION_EVENT = "DetectionEvent";
        public const string NODE_DETECTION_RECORD = "DeviceDetectionRecord";
        public const string NODE_DEVICE_CATEGORY = "DeviceCategory";
        public const string NODE_DEVICE_CONFIGURATION = "DeviceConfiguration";
        public const string NODE_DEVICE_DETECTION_REPORT = "DeviceDetectionReport";
        public const string NODE_DEVICE_IDENTIFICATION = "DeviceIdentification";
        public const string NODE_DEVICE_NAME = "DeviceName";
        public const string NODE_DEVICE_STATE = "DeviceState";
        public const string NODE_DEVICE_SUBSTATE = "DeviceSubState";
        public const string NODE_DEVICE_TYPE = "DeviceType";
        public const string NODE_ID = "ID";
        public const string NODE_PLATFORM_IDENTIFICATION = "PlatformIdentification";
        public const string NODE_PLATFORM_STATUS_REPORT = "PlatformStatusReport";
        public const string NODE_STATUS = "Status";
        public const string NODE_STATUS_REPORT = "DeviceStatusReport";
        public const string NODE_UPDATE_TIME = "UpdateTime";
        /// <summary>
        /// Uses PlatformIdentification rather than DeviceIdentification for its name block.
        /// GetPlatformStatusReport appends the device status reports after that block. DeviceName
        /// and DeviceType stay empty until a copy is filled.
        /// </summary>
        public static readonly XElement PLATFORM_STATUS_REPORT = new XElement("PlatformStatusReport", new XElement("PlatformIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }));
        /// <summary>
        /// Ping reply with MessageType Response. The Status attribute is empty in the template, and
        /// GetPingResponse fills only DeviceName, so Status is still empty in what it returns.
        /// </summary>
        public static readonly XElement PING_RESPONSE = new XElement("CommandMessage", new object[] { new XAttribute("MessageType", "Response"), new XAttribute("Status", ""), new XElement("DeviceIdentification", new XElement("DeviceName", "")), new XElement("Command", new XElement("SimpleCommand", "Ping")) });
        /// <summary>
        /// Configuration report shell that holds only identification. GetFullConfigurationReport
        /// appends every ConfigurationSetting and ConfigurationOptionBlock child to a copy of it.
        /// </summary>
        public static readonly XElement DEVICE_CONFIGURATION_REPORT = new XElement("DeviceConfiguration", new object[] { new XAttribute("MessageType", "Report"), new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }) });
        /// <summary>
        /// Identification sits one level deeper here, inside DeviceDetectionRecord, so
        /// GetDetectionReport has to step through that element first. ID, DetectionEvent and
        /// UpdateTime are empty. LINQ to XML ignores the null passed with the Zone attribute, so
        /// UpdateTime holds only Zone="GMT".
        /// </summary>
        public static readonly XElement DEVICE_DETECTION_REPORT = new XElement("DeviceDetectionReport", new XElement("DeviceDetectionRecord", new object[] { new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }), new XElement("Detection", new object[] { new XElement("ID", ""), new XElement("DetectionEvent", ""), new XElement("UpdateTime", new XAttribute("Zone", "GMT"), null) }) }));
        /// <summary>
        /// Normal status: DeviceState is Secure, CommunicationState is OK, and UpdateTime carries
        /// only its Zone attribute.
        /// </summary>
        public static readonly XElement DEVICE_STATUS_REPORT = new XElement("DeviceStatusReport", new object[] { new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }), new XElement("Status", new object[] { new XElement("DeviceState", "Secure"), new XElement("CommunicationState", "OK"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }) });
        /// <summary>
        /// Built with exactly the same content as DEVICE_STATUS_REPORT, so a tamper end report
        /// reads as a return to the Secure state.
        /// </summary>
        public static readonly XElement DEVICE_TAMPER_END_REPORT = new XElement("DeviceStatusReport", new object[] { new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }), new XElement("Status", new object[] { new XElement("DeviceState", "Secure"), new XElement("CommunicationState", "OK"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }) });
        /// <summary>
        /// Tamper start without a DeviceSubState element. DeviceState is Tamper, and a Detection
        /// block with DetectionEvent Tamper follows Status. Both UpdateTime elements are empty
        /// apart from Zone.
        /// </summary>
        public static readonly XElement DEVICE_TAMPER_OLD_START_REPORT = new XElement("DeviceStatusReport", new object[] { new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }), new XElement("Status", new object[] { new XElement("DeviceState", "Tamper"), new XElement("CommunicationState", "OK"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }), new XElement("Detection", new object[] { new XElement("DetectionEvent", "Tamper"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }) });
        /// <summary>
        /// Same as DEVICE_TAMPER_OLD_START_REPORT, except Status also holds DeviceSubState Open,
        /// placed between DeviceState and CommunicationState.
        /// </summary>
        public static readonly XElement DEVICE_TAMPER_START_REPORT = new XElement("DeviceStatusReport", new object[] { new XElement("DeviceIdentification", new object[] { new XElement("DeviceName", ""), new XElement("DeviceCategory", "Sensor"), new XElement("DeviceType", "") }), new XElement("Status", new object[] { new XElement("DeviceState", "Tamper"), new XElement("DeviceSubState", "Open"), new XElement("CommunicationState", "OK"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }), new XElement("Detection", new object[] { new XElement("DetectionEvent", "Tamper"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) }) });
        public const string STATUS_FAILED = "Failed";
        public const string STATUS_OK = "OK";
        /// <summary>
        /// Separate Status block with the same Secure and OK defaults as the one inside
        /// DEVICE_STATUS_REPORT.
        /// </summary>
        public static readonly XElement STATUS_BLOCK = new XElement("Status", new object[] { new XElement("DeviceState", "Secure"), new XElement("CommunicationState", "OK"), new XElement("UpdateTime", new object[] { new XAttribute("Zone", "GMT"), null }) });
        /// <summary>
        /// MessageType attribute values. The templates use Response for PING_RESPONSE and Report
        /// for DEVICE_CONFIGURATION_REPORT.
        /// </summary>
        public const string TYPE_REQUEST = "Request";
        public const string TYPE_RESPONSE = "Response";
        public const string TYPE_REPORT = "Report";
        /// <summary>
        /// Texts used inside the templates: Enabled and Disabled name the two ConfigurationOption
        /// entries, and None is the Units of unitless settings.
        /// </summary>
        public const string VALUE_DISABLED = "Disabled";
        public const string VALUE_ENABLED = "Enabled";
        public const string VALUE_NONE = "None";

        /// <summary>
        /// Returns new copies of the global option blocks. For the 300 series the array holds five
        /// blocks in this order: Tamper, user controlled relay mode, Alarm A relay, Alarm B relay,
        /// Fault relay. Otherwise it holds only Tamper. Every one of these blocks starts with
        /// Disabled selected, as in its template.
        /// </summary>
        public static XElement[] GetGlobalConfigurationSettings(bool is300Series)
        {
            // The flag fixes the size, and every slot is filled below, so no null entry reaches
            // the report.
            XElement[] globalConfigurationSettings = new XElement[is300Series ? 5 : 1];
            // Tamper goes in slot 0 in both cases. Copying keeps any later edits by the caller
            // away from CONFIG_TAMPER.
            globalConfigurationSettings[0] = new XElement(CONFIG_TAMPER);

            if (is300Series)
            {
                globalConfigurationSettings[1] = new XElement(CONFIG_USER_CONTROLLED_RELAY_MODE);
                globalConfigurationSettings[2] = new XElement(CONFIG_ALARM_A_RELAY);
                globalConfigurationSettings[3] = new XElement(CONFIG_ALARM_B_RELAY);
                globalConfigurationSettings[4] = new XElement(CONFIG_FAULT_RELAY);
            }

            return globalConfigurationSettings;
        }

        /// <summary>
        /// Builds a complete configuration report for one channel. The child order is
        /// DeviceIdentification, Sensitivity, Gain, eight settings per processor, seven fixed
        /// settings and blocks, then globalSettings. With two processors and the five 300-series
        /// blocks, that gives 1 + 2 + 16 + 7 + 5 = 31 children.
        /// </summary>
        public static XElement GetFullConfigurationReport(string channelName, string channelType, XElement[] globalSettings, bool is300Series = true, int numberOfProcessors = 2)
        {
            // Deep copy of the shell. Writing into DEVICE_CONFIGURATION_REPORT itself would carry
            // one call's names into every later report.
            XElement report = new XElement(DEVICE_CONFIGURATION_REPORT);
            // Both writes go through DeviceIdentification, which the template always contains, so
            // Element does not return null on this path.
            report.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = channelName;
            report.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = channelType;

            report.Add(new XElement(CONFIG_SENSITIVITY));
            report.Add(new XElement(CONFIG_GAIN));

            // Processors are numbered from 1, so names read "Proc 1 …" and "Proc 2 …". A count of
            // zero or less skips the loop and leaves no per-processor settings. The Processor 1
            // and Processor 2 blocks below are added whatever the count.
            for (int i = 1; i <= numberOfProcessors; i++)
            {
                // Fresh copies are taken on each pass because the Name is rewritten on the copy.
                // That leaves "{0}" in the template for the next processor and for the next call.
                XElement levelOfSignal = new XElement(CONFIG_PROC_LEVEL_OF_SIGNAL);
                XElement lowFreqLimit = new XElement(CONFIG_PROC_LOW_FREQ_LIMIT);
                XElement highFreqLimit = new XElement(CONFIG_PROC_HIGH_FREQ_LIMIT);
                XElement durationOfSignal = new XElement(CONFIG_PROC_DURATION_OF_SIGNAL);
                XElement lowLevelTolerance = new XElement(CONFIG_PROC_LOW_LEVEL_TOLERANCE);
                XElement eventCount = new XElement(CONFIG_PROC_EVENT_COUNT);
                XElement eventWindow = new XElement(CONFIG_PROC_EVENT_WINDOW);
                XElement eventMask = new XElement(CONFIG_PROC_EVENT_MASK);

                // string.Format swaps "{0}" for i, e.g. "Proc {0} Low Freq Limit" with i = 2 gives
                // "Proc 2 Low Freq Limit". A Name without "{0}" comes back unchanged.
                levelOfSignal.Attribute(ATTRIBUTE_NAME).Value = string.Format(levelOfSignal.Attribute(ATTRIBUTE_NAME).Value, i);
                lowFreqLimit.Attribute(ATTRIBUTE_NAME).Value = string.Format(lowFreqLimit.Attribute(ATTRIBUTE_NAME).Value, i);
                highFreqLimit.Attribute(ATTRIBUTE_NAME).Value = string.Format(highFreqLimit.Attribute(ATTRIBUTE_NAME).Value, i);
                durationOfSignal.Attribute(ATTRIBUTE_NAME).Value = string.Format(durationOfSignal.Attribute(ATTRIBUTE_NAME).Value, i);
                lowLevelTolerance.Attribute(ATTRIBUTE_NAME).Value = string.Format(lowLevelTolerance.Attribute(ATTRIBUTE_NAME).Value, i);
                eventCount.Attribute(ATTRIBUTE_NAME).Value = string.Format(eventCount.Attribute(ATTRIBUTE_NAME).Value, i);
                eventWindow.Attribute(ATTRIBUTE_NAME).Value = string.Format(eventWindow.Attribute(ATTRIBUTE_NAME).Value, i);
                eventMask.Attribute(ATTRIBUTE_NAME).Value = string.Format(eventMask.Attribute(ATTRIBUTE_NAME).Value, i);

                // Each processor's settings go out in this fixed order, and all eight of processor
                // 1's come before processor 2's.
                report.Add(levelOfSignal);
                report.Add(lowFreqLimit);
                report.Add(highFreqLimit);
                report.Add(durationOfSignal);
                report.Add(lowLevelTolerance);
                report.Add(eventCount);
                report.Add(eventWindow);
                report.Add(eventMask);
            }

            // These fixed settings and blocks follow all processor entries. Each is copied, so its
            // defaults stay as in the template.
            report.Add(new XElement(CONFIG_COMB_REJECT_FILTER));
            report.Add(new XElement(CONFIG_WIND_REJECT_FACTOR));
            report.Add(new XElement(CONFIG_XML_REPORT_INTERVAL));
            report.Add(new XElement(CONFIG_WIND_PROCESSING));
            report.Add(new XElement(CONFIG_PROCESSOR_1));
            report.Add(new XElement(CONFIG_PROCESSOR_2));
            report.Add(new XElement(CONFIG_SHOW_ADVANCED_PARAMETERS));
            // The array is added as content in one step, so its elements are appended at the end
            // of the report in array order, and a null array adds nothing. Elements from
            // GetGlobalConfigurationSettings have no parent yet, so they are attached directly
            // rather than copied.
            report.Add(globalSettings);

            return report;
        }

        /// <summary>
        /// Copies PING_RESPONSE and fills only DeviceName under DeviceIdentification. MessageType
        /// stays Response and Status stays empty.
        /// </summary>
        public static XElement GetPingResponse(string deviceName)
        {
            XElement response = new XElement(PING_RESPONSE);
            response.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = deviceName;
            return response;
        }

        /// <summary>
        /// Status report in the Secure and OK state for one channel. DeviceType is filled along
        /// with DeviceName, and UpdateTime keeps only its Zone attribute.
        /// </summary>
        public static XElement GetDeviceStatusReport(string channelName, string channelType)
        {
            XElement report = new XElement(DEVICE_STATUS_REPORT);
            report.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = channelName;
            report.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = channelType;

            return report;
        }

        /// <summary>
        /// Tamper start report in the form without DeviceSubState. Only name and type are filled,
        /// so both UpdateTime elements come back with no value.
        /// </summary>
        public static XElement GetDeviceTamperOldStartReport(string deviceName, string deviceType)
        {
            XElement oldStartReport = new XElement(DEVICE_TAMPER_OLD_START_REPORT);
            oldStartReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = deviceName;
            oldStartReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = deviceType;
            return oldStartReport;
        }

        /// <summary>
        /// Tamper start report that also carries DeviceSubState Open. Apart from the template it
        /// copies, it is filled exactly like GetDeviceTamperOldStartReport.
        /// </summary>
        public static XElement GetDeviceTamperStartReport(string deviceName, string deviceType)
        {
            XElement tamperStartedReport = new XElement(DEVICE_TAMPER_START_REPORT);
            tamperStartedReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = deviceName;
            tamperStartedReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = deviceType;
            return tamperStartedReport;
        }

        /// <summary>
        /// Tamper end report. Its template matches DEVICE_STATUS_REPORT, so the result equals
        /// GetDeviceStatusReport called with the same arguments.
        /// </summary>
        public static XElement GetDeviceTamperEndReport(string deviceName, string deviceType)
        {
            XElement tamperEndReport = new XElement(DEVICE_TAMPER_END_REPORT);
            tamperEndReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = deviceName;
            tamperEndReport.Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = deviceType;
            return tamperEndReport;
        }

        /// <summary>
        /// Detection report for one channel. Name and type are written inside
        /// DeviceDetectionRecord, while the Detection ID, DetectionEvent and UpdateTime stay empty
        /// in the returned copy.
        /// </summary>
        public static XElement GetDetectionReport(string channelName, string channelType)
        {
            XElement report = new XElement(DEVICE_DETECTION_REPORT);
            report.Element(NODE_DETECTION_RECORD).Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = channelName;
            report.Element(NODE_DETECTION_RECORD).Element(NODE_DEVICE_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = channelType;

            return report;
        }

        /// <summary>
        /// The platform's name and type go into PlatformIdentification. Each element of
        /// deviceStatusReports is then appended after it in argument order. With no reports the
        /// result holds only the identification, and a null array adds nothing. Add copies a report
        /// that already belongs to another parent rather than moving it.
        /// </summary>
        public static XElement GetPlatformStatusReport(string deviceName, string deviceType, params XElement[] deviceStatusReports)
        {
            XElement platformStatus = new XElement(PLATFORM_STATUS_REPORT);
            platformStatus.Element(NODE_PLATFORM_IDENTIFICATION).Element(NODE_DEVICE_NAME).Value = deviceName;
            platformStatus.Element(NODE_PLATFORM_IDENTIFICATION).Element(NODE_DEVICE_TYPE).Value = deviceType;

            platformStatus.Add(deviceStatusReports);

            return platformStatus;
        }

        public static string GetXElementStringWithDeclaration(XElement element)
        {
            // Puts a CRLF, then an XML 1.0 declaration naming UTF-8, then another CRLF, in front
            // of element.ToString(). That call formats the element with indentation and includes
            // no declaration of its own. The declaration here is only text; the returned string
            // itself is not encoded.
            return "\r\n<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n" + element.ToString();
        }
    }
}
