/*
 * Holds shared constants: a default server port, relative paths for the IP and simulator
 * controllers with format variants taking an address, id or name, and route templates.
 */
namespace CALBETOR.Simulators.Shared
{
    /// <summary>
    /// Defines constant values used in the simulators. 
    /// </summary>
    public class SimulatorConstants
    {
        public const int SimulatorServerDefaultPort = 8180;

        public const string IPController = "galnevel/simulatorcontrol/ip";
        /// <summary>
        /// Format strings for string.Format, e.g. IPControllerWithId with 5 gives
        /// "galnevel/simulatorcontrol/ip/5".
        /// </summary>
        public const string IPControllerWithAddress = IPController + "?address={0}";
        public const string IPControllerWithId = IPController + "/{0}";

        public const string SimulatorController = "galnevel/simulatorcontrol/simulator";
        public const string SimulatorControllerWithAddress = SimulatorController + "?address={0}";
        public const string SimulatorControllerWithId = SimulatorController + "/{0}";
        public const string SimulatorControllerWithName = SimulatorController + "?name={0}";

        /// <summary>
        /// Matches the prefix shared by both controller paths.
        /// </summary>
        public const string SimulatorServerBase = "galnevel/simulatorcontrol";
        public const string SimulatorRouteTemplate = "{controller}/{id}";
        /// <summary>
        /// Channel routes nest under a simulator, so simulator/3/{controller}/7 fills simulatorid
        /// with 3 and channelid with 7.
        /// </summary>
        public const string SimulatorChannelRouteTemplate = "simulator/{simulatorid}/{controller}/{channelid}";
    }
}
