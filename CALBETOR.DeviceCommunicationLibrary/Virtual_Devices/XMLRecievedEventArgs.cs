/*
 * Carries one parsed XML message from the received-data handler to the dispatcher, which switches
 * on the element's name.
 */
namespace CALBETOR.DeviceCommunicationLibrary.Virtual_Devices
{
    using System;
    using System.Xml.Linq;

    public class XMLRecievedEventArgs : EventArgs
    {
        public XElement XmlElement { get; private set; }
        public string   XmlString  { get; private set; }

        /// <summary>
        /// Both arguments are optional; a caller passing only the element leaves XmlString empty.
        /// </summary>
        public XMLRecievedEventArgs(XElement xmlElement = null, string xmlString = "")
        {
            XmlString = xmlString;
            XmlElement = xmlElement;
        }
    }
}
