/*
 * Record for an Azure Mobile Apps table row tied to a TaetigkeitVorlage by id, carrying the same
 * Typ, Berechnungstyp, Menge and Bezeichnung fields that Zulage holds alongside its
 * ZulageVorlageId.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace peltanix
{
    public class ZulageVorlage
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string TaetigkeitVorlageId { get; set; }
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
