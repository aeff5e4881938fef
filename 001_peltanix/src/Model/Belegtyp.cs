/*
 * Plain data record for one document type, as read from the settings JSON.
 */
namespace peltanix.Model
{
    public class Belegtyp
    {
        public string Typ { get; set; }
        public string Bezeichnung { get; set; }
        public bool MitPreisen { get; set; }
    }
}
