/*
 * Record for an Azure Mobile Apps table row tied to an Arbeitszeit by ArbeitszeitId and to a
 * ZulageVorlage by ZulageVorlageId, with Typ and Berechnungstyp strings, a Menge and a
 * Bezeichnung.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace peltanix
{
    public class Zulage
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string ArbeitszeitId { get; set; }
        public string ZulageVorlageId { get; set; }
        public string Typ { get; set; }
        public string Berechnungstyp { get; set; }
        public double Menge { get; set; }
        public string Bezeichnung { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
