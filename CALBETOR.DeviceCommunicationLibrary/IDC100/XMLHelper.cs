using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace CALBETOR.DeviceCommunicationLibrary.IDC100 {
	/// <summary>
	/// This static class provides helper functions and static strings
	/// for the kind of XML messages the IDC100 server understands.
	/// </summary>
	public static class XMLHelper {

		public static readonly string XML_Declaration = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";

		private static readonly string XML_SimpleCommand = XML_Declaration +
@"<CommandMessage MessageType=""Request"">
  <DeviceIdentification>
    <DeviceName>{0}</DeviceName>
  </DeviceIdentification>
  <Command>
    <SimpleCommand>{1}</SimpleCommand>
  </Command>
</CommandMessage>
";
		private static readonly string XML_ConfigRequest = XML_Declaration +
@"<DeviceConfiguration MessageType=""Request"">
  <DeviceIdentification>
    <DeviceName>{0}</DeviceName>
  </DeviceIdentification>
  {1}
</DeviceConfiguration>
";
		private static readonly string XML_ConfigSetting = @"  <ConfigurationSetting Name=""{0}"" {1}/>" + "\r\n";
		private static readonly string XML_ConfigOption = @"  <ConfigurationOption Option=""{0}"" Selected=""{1}"" />" + "\r\n";
		private static readonly string XML_ConfigOptionBlock = @"  <ConfigurationOptionBlock Name=""{0}"" {1}>" +
@"
    {2}
  </ConfigurationOptionBlock>
";


		/// <summary>
		/// Creates an XML request ping message.
		/// </summary>
		/// <param name="APUName">The APU name to ping.</param>
		/// <returns>The XML ping request message string.</returns>
		public static string PingMessage(string APUName = "APUNAME") {
			return XMLHelper.SimpleCommand(APUName, "Ping");
		}


		/// <summary>
		/// Creates an XML simple command message message.
		/// </summary>
		/// <param name="APUName">The APU name for the command.</param>
		/// <param name="command">The simple command to send.</param>
		/// <returns>The XML simple command message.</returns>
		public static string SimpleCommand(string APUName = "APUNAME", string command = "Ping") {
			return string.Format(XML_SimpleCommand, APUName, command);
		}


		/// <summary>
		/// Creates an XML request message for a requesting a configuration.
		/// </summary>
		/// <param name="Name">The name of the device, GEN, APU, or APU.CH. (i.e. APU04.CHA)</param>
		/// <returns>The XML configuration request command.</returns>
		public static string ConfigRequest(string Name = "APUNAME.CHA") {
			return string.Format(XML_ConfigRequest, Name, "");
		}


		/// <summary>
		/// (Experimental)
		/// Creates a change configuration request message.
		/// </summary>
		/// <param name="Name">The name of the device, GEN, APU, or APU.CH. (i.e. APU04.CHA)</param>
		/// <param name="configSettings">A dictionary with the configuration settings keys and values.</param>
		/// <param name="configOptions">A dictionary with configuration options keys and values.</param>
		/// <returns></returns>
		public static string ChangeConfigRequest(	string Name = "APUNAME.CHA",
													Dictionary<string, Dictionary<string, string>> configSettings = null,
													Dictionary<string, Dictionary<string, string>> configOptions = null ) {

			// The capacity is only a sizing hint; the builder grows as needed, so an underestimate
			// costs a reallocation, not correctness.
			StringBuilder sbConfig = new StringBuilder(
				XML_ConfigRequest.Length +  //# of chars in the XML header
				Name.Length +  //# of chars in the configuration
				(configSettings != null ? XML_ConfigSetting.Length * configSettings.Count : 0) + 
				(configOptions != null ? (XML_ConfigOptionBlock.Length + XML_ConfigOption.Length) * configOptions.Count : 0) +
				128 //a little extra for good luck
				);

			StringBuilder sbTemp = new StringBuilder(sbConfig.Capacity / 2); //a little extra for good luck

			//add any configSettings
			if (configSettings != null) {
				// Each setting becomes one self-closing element whose attributes are the inner
				// dictionary's pairs, e.g. {"Rate": {"Value": "9600"}} gives Name="Rate"
				// Value="9600" . Keys and values are inserted without XML escaping.
				foreach (var configSetting in configSettings) {
					foreach (var kv in configSetting.Value) {
						sbTemp.Append(kv.Key);
						sbTemp.Append("=\"");
						sbTemp.Append(kv.Value);
						sbTemp.Append("\" ");
					}
					sbConfig.AppendFormat(XML_ConfigSetting, configSetting.Key, sbTemp.ToString());
					// Cleared after each setting so the next element does not inherit this
					// setting's attributes.
					sbTemp.Clear();
				}
			}

			//add any configOptions
			if (configOptions != null) {
				foreach (var configOption in configOptions) {
					string units = "";
					// Cleared before each block, so text left by the settings loop or a previous
					// block never leaks into this block.
					sbTemp.Clear();
					foreach (var kv in configOption.Value) {
						// A "Units" key is not emitted as an option; its value is placed into the
						// block's opening tag in the attribute slot, so it must already be
						// attribute text.
						if (kv.Key == "Units") {
							units = kv.Value;
						} else {
							sbTemp.AppendFormat(XML_ConfigOption, kv.Key, kv.Value);
						}
					}
					sbConfig.AppendFormat(XML_ConfigOptionBlock, configOption.Key, units, sbTemp.ToString());
				}
			}

			// The settings and blocks fill the second slot of the request template, which
			// ConfigRequest leaves empty.
			return string.Format(XML_ConfigRequest, Name, sbConfig.ToString());
		}


		/// <summary>
		/// Attempts to create an XElement from str.
		/// </summary>
		/// <param name="str">A string containing the XML to be parsed into an XElement.</param>
		/// <returns>The XElement on success, or null if the string could not be parsed.</returns>
		public static XElement CheckString(string str) {
			XElement xRoot = null;
			// Null and empty input return null without parsing, matching the result for malformed
			// XML.
			if (str == null || str == string.Empty) {
				return null;
			}
			try {
				System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
				// DTDs are ignored and no resolver is set, so parsing never fetches external
				// entities or documents.
				settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
				settings.XmlResolver = null;
				settings.IgnoreWhitespace = true;
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new StringReader(str), settings)) {
					xRoot = XElement.Load(reader);
				}
			} catch (System.Xml.XmlException) {
				// Only XmlException is caught; other exceptions from the reader still propagate.
				return null;
			}
			return xRoot;
		}

	}
}
