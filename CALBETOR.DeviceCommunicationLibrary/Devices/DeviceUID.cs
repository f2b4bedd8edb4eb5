using System.Linq;
using System.Text;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class defines a Device Unique Identifier by wrapping the Supervisor ID with the Device Address, providing
    /// an applicable scope for the location of the device identifier.
    /// </summary>
    public class DeviceUID {

        private readonly string m_SupervisorID;
        private readonly string m_DeviceID;


        /// <summary>
        /// Defines a unique device identifier.
        /// </summary>
        /// <param name="supervisorID">The ID of the supervisor for the device.</param>
        /// <param name="deviceID">The ID of the device within the current supervisor.</param>
        public DeviceUID(string supervisorID, string deviceID) {
            m_SupervisorID = supervisorID;
            m_DeviceID = deviceID;
        }


        /// <summary>
        /// Gets the supervisor ID for the device corresponding to this UID.
        /// </summary>
        public string SupervisorID {
            get {
                return m_SupervisorID;
            }
        }


        /// <summary>
        /// Gets the address of the device within the current supervisor.
        /// </summary>
        public string DeviceID {
            get {
                return m_DeviceID;
            }
        }


        /// <summary>
        /// An override for the ToString method.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder(m_SupervisorID.Length + m_DeviceID.Length + 8);
            sb.Append(m_SupervisorID);
            sb.Append("://");
            sb.Append(m_DeviceID);
            return sb.ToString();
        }
    }
}
