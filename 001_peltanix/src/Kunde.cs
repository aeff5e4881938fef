/*
 * Record for an Azure Mobile Apps table row with an integer Nr, four name lines, address, region,
 * three phone numbers, fax, two mail fields and a web field; Beleg refers to it through KundeId.
 */
using Newtonsoft.Json;
using System;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Kunde
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        /// <summary>
        /// Nr is an int while Beleg keeps Kundennummer as a string, so comparing them needs a
        /// conversion.
        /// </summary>
        public int Nr { get; set; }
        public string UID { get; set; }
        public string Kommentar { get; set; }
        public string Titel { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string Name4 { get; set; }
        public string Adr1 { get; set; }
        public string Adr2 { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public string Bundesland { get; set; }
        public string Staat { get; set; }
        public string Telefon1 { get; set; }
        public string Telefon2 { get; set; }
        public string Telefon3 { get; set; }
        public string Fax { get; set; }
        public string Mail1 { get; set; }
        public string Mail2 { get; set; }
        public string Web { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
