/*
 * Holds one channel's identity and its separate alarm and fault flags.
 */
namespace CALBETOR.Simulators.Shared
{
    public class Channel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Alarm { get; set; }
        public bool Fault { get; set; }
    }
}
