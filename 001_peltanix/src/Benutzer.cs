/*
 * Record for an Azure Mobile Apps table row that ties to a Mandant and a Mitarbeiter by id and
 * carries OId, external id, Mandant and password strings, email, Rolle, an IsActive flag and a
 * User string.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Benutzer
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string MandantId { get; set; }
        public string OId { get; set; }
        public string MitarbeiterId { get; set; }
        public string ExternalId { get; set; }
        public string ExternalMandant { get; set; }
        public string ExternalPassword { get; set; }
        public string Bezeichnung { get; set; }
        public string Email { get; set; }
        public string Rolle { get; set; }
        /// <summary>
        /// A plain flag; nothing in this class checks it.
        /// </summary>
        public bool IsActive { get; set; }
        public string User { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
