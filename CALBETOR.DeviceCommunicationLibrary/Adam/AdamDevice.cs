/*
 * Plain holder for an ADAM module's addressing: IP, gateway, subnet and MAC, all settable with no
 * checks.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace CALBETOR.DeviceCommunicationLibrary.Adam
{
    public class AdamDevice
    {
        #region Properties

        public IPAddress IPAddress { get; set; }
        public IPAddress DefaultGateway { get; set; }
        public IPAddress SubnetAddress { get; set; }
        public PhysicalAddress MacAddress { get; set; }

        #endregion
    }
}
