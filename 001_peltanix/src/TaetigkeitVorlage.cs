/*
 * Record for an Azure Mobile Apps table row with a Bezeichnung, two integer external ids and a
 * NichtVerrechenbar flag; Arbeitszeit and ZulageVorlage refer to it through TaetigkeitVorlageId.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix

{
    public class TaetigkeitVorlage
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string Bezeichnung { get; set; }
        public int ExternId1 { get; set; }
        public int ExternId2 { get; set; }
        public bool NichtVerrechenbar { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
