/*
 * Record for an Azure Mobile Apps table row with an external id, a Bezeichnung and four price
 * figures; Arbeitszeit refers to it through MitarbeiterId and carries the same four price fields.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Mitarbeiter
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string ExternId { get; set; }
        public string Bezeichnung { get; set; }
        public double VKB { get; set; }
        public double VKN { get; set; }
        public double Faktor1 { get; set; }
        public double EP { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }

    }
}
