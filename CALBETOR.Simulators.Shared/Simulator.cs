/*
 * Describes one simulator: its own address and port, series, channel count, running state, a
 * remote endpoint, tamper flags, and its channels and hyperzones.
 */
namespace CALBETOR.Simulators.Shared
{
    public enum APUSeries
    {
        Apu3xxSeries,
        Apu5xxSeries,
    }

	public class Simulator
	{
        public int Id { get; set; }
		public string IPAddress { get; set; }
		public int Port { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public APUSeries Series { get; set; }
		/// <summary>
		/// NumberOfChannels is stored apart from Channels, and nothing in this class keeps the two
		/// in step.
		/// </summary>
		public int NumberOfChannels { get; set; }
		public bool IsRunning { get; set; }
		public bool ActiveConnect { get; set; }
		public string RemoteIP { get; set; }
		public int RemotePort { get; set; } 
		public bool Tamper { get; set; }
        public bool UseInstantaneousTamper { get; set; }
		public Channel[] Channels { get; set; }
		public Hyperzone[] Hyperzones { get; set; }
	}
}
