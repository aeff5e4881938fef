/*
 * Pairs a Token string with a Container string, without logic.
 */
namespace peltanix
{
    public class SASToken
    {
        public string Token { get; set; }
        public string Container { get; set; }
    }
}
