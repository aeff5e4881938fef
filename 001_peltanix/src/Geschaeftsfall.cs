/*
 * Record for an Azure Mobile Apps table row that Beleg and Arbeitszeit refer to through
 * GeschaeftsfallId, with an external id, texts, an optional date and a GueltigFuer string.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Geschaeftsfall
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string ExternId { get; set; }
        public string Bezeichnung { get; set; }
        public string Betreff { get; set; }
        public DateTime? Datum { get; set; }
        public string GueltigFuer { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
