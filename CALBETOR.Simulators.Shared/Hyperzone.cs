/*
 * Groups several Channel objects as zones under one id and name.
 */
namespace CALBETOR.Simulators.Shared
{
    public class Hyperzone
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public Channel[] Zones { get; set; }
    }
}
