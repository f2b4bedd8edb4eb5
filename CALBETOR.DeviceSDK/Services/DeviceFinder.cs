/*
 * Holds device factories keyed by FactoryID and scans through them, so factories must be
 * registered before ScanForDevices or GetFactory finds anything. A scan either queries one named
 * factory or combines the results of all registered factories.
 */
using System.Collections.Generic;

namespace CALBETOR.DeviceSDK.Services
{
    public class DeviceFinder
    {
        private IDictionary<string, IDeviceFactory> m_DeviceFactories;

        public DeviceFinder()
        {
            m_DeviceFactories = new Dictionary<string, IDeviceFactory>();
        }

        public IList<IGeneralDevice> ScanForDevices(string type = "all", int timeout_ms = 5000)
        {
            List<IGeneralDevice> devices = new List<IGeneralDevice>();

            switch (type)
            {
                // Only this ID queries a single factory, and the indexer throws
                // KeyNotFoundException if it is unregistered. Any other string, even a registered
                // ID, falls to the branch that scans every factory.
                case "adam6060devicefactory":
                    devices.AddRange(m_DeviceFactories[type].ScanForDevices(timeout_ms));
                    break;
                default:
                case "all":
                    foreach (var kvp in m_DeviceFactories)
                    {
                        devices.AddRange(kvp.Value.ScanForDevices(timeout_ms));
                    }
                    break;
            }

            return devices;
        }

        public IDeviceFactory GetFactory(string type)
        {
            // Throws KeyNotFoundException for an unregistered type.
            return m_DeviceFactories[type];
        }
        
        public void RegisterFactory(IDeviceFactory factory)
        {
            lock (m_DeviceFactories)
            {
                // A duplicate ID is ignored, so the first registration wins.
                if (!m_DeviceFactories.ContainsKey(factory.FactoryID))
                    m_DeviceFactories.Add(factory.FactoryID, factory);
            }
        }
    }
}
