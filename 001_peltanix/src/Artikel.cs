/*
 * Record for an Azure Mobile Apps table row with numbers, names, categories, prices and Lohn price
 * parts, plus read-only properties that combine fields for totals, search text and display.
 */
using Newtonsoft.Json;
using System;

using Microsoft.WindowsAzure.MobileServices;
using System.Text.RegularExpressions;

namespace peltanix
{
    public class Artikel
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string Nr { get; set; }
        public string Bezeichnung1 { get; set; }
        public string Bezeichnung2 { get; set; }
        public string Kategorie { get; set; }
        public string Kategorie2 { get; set; }
        public string Kategorie3 { get; set; }
        public string Kategorie4 { get; set; }
        public string Kategorie5 { get; set; }
        public string EAN { get; set; }
        public string Einheit { get; set; }
        public string Langtext { get; set; }
        public string LfKz { get; set; }
        /// <summary>
        /// Not nullable, so a row without this value holds DateTime.MinValue.
        /// </summary>
        public DateTime DatumPreiswartung { get; set; }
        public double Listenpreis { get; set; }
        public double Rabatt { get; set; }
        public double Zuschlag { get; set; }
        public double EP { get; set; }
        public double Faktor1 { get; set; }
        public double VKN { get; set; }
        public double VKB { get; set; }
        /// <summary>
        /// Recomputed on each read as the plain part plus the Lohn part; there is no setter.
        /// </summary>
        public double GesamtVKB => VKB + LohnVKB;
        public double GesamtVKN => VKN + LohnVKN;
        public double LohnEP { get; set; }
        public double LohnFaktor1 { get; set; }
        public double LohnVKN { get; set; }
        public double LohnVKB { get; set; }
        public string Suchbegriff { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }


        /// <summary>
        /// Joins Nr, Suchbegriff and both Bezeichnung fields with spaces, appends each
        /// '|'-separated EAN, then collapses whitespace runs; null parts concatenate as empty text.
        /// Example: Nr "A1", Suchbegriff null, Bezeichnung1 "Kabel", Bezeichnung2 null, EAN
        /// "111|222" builds "A1  Kabel  111 222", which collapses to "A1 Kabel 111 222".
        /// </summary>
        public string SearchString
        {
            get
            {
                string suchstring = Nr 
                    + " " + Suchbegriff + " " + Bezeichnung1 + " " + Bezeichnung2;
                if (!string.IsNullOrEmpty(EAN))
                {
                    string[] EANArray = EAN.Split('|');
                    foreach (string ean in EANArray)
                    {
                        suchstring = suchstring + " " + ean;
                    }                    
                }
                // A single leading or trailing space survives, since runs are replaced, not
                // trimmed.
                return Regex.Replace(suchstring, @"\s+", " ");
            }
        }

        /// <summary>
        /// Bezeichnung1 alone when Bezeichnung2 is null or empty, else both joined by a newline;
        /// can be null.
        /// </summary>
        public string Bezeichnung
        {
            get
            {
                if (string.IsNullOrEmpty(Bezeichnung2))
                {
                    return Bezeichnung1;
                }
                return Bezeichnung1 + "\n" + Bezeichnung2;
            }
        }

        public string BezeichnungView
        {
            get
            {
                // Null becomes empty, and a CR LF pair turns into two spaces, so "A", CR, LF, "B"
                // shows as "A  B".
                return (Bezeichnung ?? string.Empty).Replace("\n", " ").Replace("\r", " ");
            }
        }


    }
}
