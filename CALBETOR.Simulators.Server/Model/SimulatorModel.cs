using System;
using System.Collections.Generic;
using System.Linq;
using CALBETOR.Simulators.Shared;

namespace CALBETOR.Simulators.Server.Model
{
    /// <summary>
    /// The simulators the server holds, each run by its own simulated unit on its own address.
    /// </summary>
    public class SimulatorModel
    {
        #region Data

        private static readonly SimulatorModel s_Instance = new SimulatorModel();

        /// <summary>
        /// The running units by simulator id; also locked by every request, since the self-host
        /// serves requests on several threads.
        /// </summary>
        private readonly Dictionary<int, APUSimulator> m_Units = new Dictionary<int, APUSimulator>();

        private int m_NextId;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the one model the controllers share.
        /// </summary>
        public static SimulatorModel Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// Gets every simulator as its unit now reports it.
        /// </summary>
        public List<Simulator> Simulators
        {
            get
            {
                lock (m_Units)
                    return m_Units.Values.Select(x => x.Simulator).ToList();
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Returns the simulator with this id, or null if there is none.
        /// </summary>
        public Simulator getSimulator(int id)
        {
            APUSimulator unit;
            lock (m_Units)
                return m_Units.TryGetValue(id, out unit) ? unit.Simulator : null;
        }

        /// <summary>
        /// Gives the simulator an id and starts its unit; false if the unit cannot start, such as
        /// when another unit holds its address.
        /// </summary>
        public bool AddSimulator(Simulator simulator)
        {
            lock (m_Units)
            {
                simulator.Id = m_NextId;
                var unit = new APUSimulator(simulator);
                try
                {
                    unit.Start();
                }
                catch (Exception)
                {
                    return false;
                }

                m_NextId++;
                m_Units.Add(simulator.Id, unit);
                SetUsed(simulator.IPAddress, true);
                return true;
            }
        }

        /// <summary>
        /// Hands the changed alarms, faults and tamper to the simulator's unit; false for an
        /// unknown id.
        /// </summary>
        public bool UpdateSimulator(Simulator simulator)
        {
            APUSimulator unit;
            lock (m_Units)
            {
                if (!m_Units.TryGetValue(simulator.Id, out unit))
                {
                    return false;
                }

                unit.Update(simulator);
                return true;
            }
        }

        /// <summary>
        /// Stops the simulator's unit and frees its address; false for an unknown id.
        /// </summary>
        public bool DeleteSimulator(int id)
        {
            APUSimulator unit;
            lock (m_Units)
            {
                if (!m_Units.TryGetValue(id, out unit))
                {
                    return false;
                }

                unit.Stop();
                m_Units.Remove(id);
                SetUsed(unit.Simulator.IPAddress, false);
                return true;
            }
        }

        /// <summary>
        /// Marks the pool entry of an address, if the pool holds it.
        /// </summary>
        private static void SetUsed(string address, bool used)
        {
            var ip = IPModel.Instance.IPs.FirstOrDefault(x => x.Address == address);
            if (ip != null)
            {
                ip.Used = used;
            }
        }
        #endregion
    }
}
