/*
 * Supplies the list of document types, read as JSON from the Settings.Belegtypen value, and falls
 * back to three built-in entries when that value yields nothing; the lookup by Bezeichnung
 * rebuilds the list on each call.
 */
using peltanix.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace peltanix.Helpers
{
    public static class BelegtypHelper
    {
        public static List<Belegtyp> GetBelegtypen()
        {
            List<Belegtyp> list = null;
            // A parse failure is swallowed so that it, like null or an empty array, ends in the
            // defaults.
            try
            {
                list = JsonConvert.DeserializeObject<List<Belegtyp>>(Settings.Belegtypen);
            }  
            catch(Exception)
            {

            }
            if (list == null || list.Count == 0)
            {
                list = GetDefaultBelegtypen();
            }
            return list;
        }

        public static Belegtyp GetBelegtypByBezeichnung(string Bezeichnung)
        {
            // Exact, case-sensitive match; returns null if no entry matches.
            return GetBelegtypen()
                .Where(b => b.Bezeichnung == Bezeichnung)
                .FirstOrDefault();
        }

        private static List<Belegtyp> GetDefaultBelegtypen()
        {
            return new List<Belegtyp>() {
                new Belegtyp() {Typ="AGBT", Bezeichnung="Angebot",      MitPreisen=true },
                new Belegtyp() {Typ="AUFTR", Bezeichnung="Auftrag",     MitPreisen=true },
                new Belegtyp() {Typ="LIEFS", Bezeichnung="Lieferschein",MitPreisen=false }
            };
        }
    }
}
