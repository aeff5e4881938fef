/*
 * Record for one Azure Mobile Apps table row that belongs to a Beleg through BelegId, holding a
 * quantity, unit, list and net prices, discount and Lohn price parts.
 */
using System;

using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Belegzeile
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string BelegId { get; set; }
        public string ArtikelId { get; set; }
        /// <summary>
        /// Artikelnummer is stored as text beside ArtikelId; nothing here keeps them consistent.
        /// </summary>
        public string Artikelnummer { get; set; }
        public double Menge { get; set; }
        public string Einheit { get; set; }
        /// <summary>
        /// VKNListe, Rabatt and VKN are stored independently; no formula links them here.
        /// </summary>
        public double VKNListe { get; set; }
        public double Rabatt { get; set; }
        public double VKN { get; set; }
        public double VKB { get; set; }
        public double EP { get; set; }
        public double Faktor1 { get; set; }
        public double Zuschlag { get; set; }
        public double LohnEP { get; set; }
        public double LohnFaktor1 { get; set; }
        public double LohnVKN { get; set; }
        public double LohnVKB { get; set; }
        public string Bezeichnung { get; set; }
        public string Typ { get; set; }
        public int Sortiernummer { get; set; }
        /// <summary>
        /// DeletedMonteur is a flag on the row; setting it does not remove the row.
        /// </summary>
        public bool DeletedMonteur { get; set; }
        public string ExternId { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]  
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
