using System;
using System.Collections.Generic;
using System.Linq;
using CALBETOR.DeviceCommunicationLibrary.Devices;

namespace CALBETOR.DeviceCommunicationLibrary.Devices {
    /// <summary>
    /// This class represents a Device database containing all of the devices supervised by the current
    /// DeviceSupervisor
    /// </summary>
    public class DeviceDatabase {

        private Dictionary<string, Device> m_database;


        /// <summary>
        /// Builds a new device database.
        /// </summary>
        public DeviceDatabase() {
            m_database = new Dictionary<string, Device>();
        }


        /// <summary>
        /// Attempts to add a device into the database.
        /// </summary>
        /// <param name="device">The device to add.</param>
        /// <returns>True if the device was added successfully, false if the device already existed.</returns>
        public bool Add(Device device) {
            bool success = false;
            if (device == null) {
                throw new ArgumentNullException("device");
            }
            try {
                lock (m_database) {
                    // The key is the UID's string form, so two UID objects with equal supervisor
                    // and device IDs collide; a duplicate makes Dictionary.Add throw
                    // ArgumentException, reported as false.
                    m_database.Add(device.UID.ToString(), device);
                }
                success = true;
            } catch (ArgumentException) {
                //key already exists, fail gracefully
            }
            return success;
        }


        /// <summary>
        /// Attempts to remove a device from the database.
        /// </summary>
        /// <param name="deviceUID">The unique identifier of the device to remove from the database.</param>
        /// <returns>True if the device was successfully removed; otherwise, false.</returns>
        public bool Remove(DeviceUID deviceUID) {
            bool success = false;
            if (deviceUID == null) {
                throw new ArgumentNullException("deviceUID");
            }
            lock (m_database) {
                // Returns false when the key is absent; no exception.
                success = m_database.Remove(deviceUID.ToString());
            }
            return success;
        }


        /// <summary>
        /// Retrieves the device with the following unique identifier, or null if the
        /// device doesn't exist.
        /// </summary>
        /// <param name="deviceUID">The unique identifier of the device to get.</param>
        /// <returns>The device attached to the specified id, or null if the 
        /// device could not be retrieved.</returns>
        public Device Get(DeviceUID deviceUID) {
            Device device = null;
            if (deviceUID == null) {
                throw new ArgumentNullException("deviceUID");
            }
            try {
                lock (m_database) {
                    // A missing key throws KeyNotFoundException, which is turned into a null
                    // return.
                    device = m_database[deviceUID.ToString()];
                }
            } catch (KeyNotFoundException) {
                // fail gracefully
            }
            return device;
        }


        /// <summary>
        /// Provides LINQ type functionality into the database.  To retrieve
        /// a custom database, specify a function that returns true or false to sort
        /// one element in the database.  All elements that return true are collected
        /// into a List and returned.
        /// 
        /// Example: Find all devices currently connected

        ///   List&lt;Device&gt; dList = Find(device => device.Status == DeviceStatuses.Connected);
        /// 
        /// </summary>
        /// <param name="match">A lambda method that takes a device as input and returns true or false on that device.</param>
        /// <returns>A list of devices (possibly empty) that has been created by the mathcing lambda method.</returns>
        public List<Device> Find(Func<Device, bool> match) {
            List<Device> deviceList = new List<Device>();
            // The predicate runs while the lock is held, so it must not call back into this
            // database from another thread or block for long.
            lock (m_database) {
                foreach (var kvPair in m_database) {
                    if (match(kvPair.Value) == true) {
                        deviceList.Add(kvPair.Value);
                    }
                }
            }
            return deviceList;
        }


        /// <summary>
        /// Gets all devices in the database.
        /// </summary>
        /// <returns>All of the devices registered in the database.</returns>
        public List<Device> GetAll() {
            lock (m_database) {
                // Returns a snapshot list; later adds or removes do not affect it.
                return m_database.Values.ToList();
            }
        }


        /// <summary>
        /// Gets the number of devices in the database.
        /// </summary>
        /// <returns></returns>
        public int Count() {
            lock (m_database) {
                return m_database.Count;
            }
        }
    }
}
