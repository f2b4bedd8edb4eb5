/*
 * Records one address with a flag marking it as used.
 */
namespace CALBETOR.Simulators.Shared
{
    public class IPInfo
    {
        public int Id { get; set; }
        public string Address { get; set; }
        public bool Used { get; set; }
    }
}
