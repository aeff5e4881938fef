/*
 * Name and Value strings forming a single setting pair.
 */
namespace peltanix
{
    public class MobileSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
