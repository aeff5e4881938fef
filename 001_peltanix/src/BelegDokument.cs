/*
 * Record for an Azure Mobile Apps table row tying a Filename to a Beleg by BelegId and to a
 * Mandant and Benutzer by id, with an optional Aufnahmedatum and Type and Status strings.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class BelegDokument
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string MandantId { get; set; }
        public string BelegId { get; set; }
        public string BenutzerId { get; set; }
        public string Bezeichnung { get; set; }
        public DateTime? Aufnahmedatum { get; set; }
        public string Filename  { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Status is free text; no values are defined here.
        /// </summary>
        public string Status { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
