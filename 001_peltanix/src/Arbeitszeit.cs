/*
 * Plain record for one Azure Mobile Apps table row, serialized with Newtonsoft.Json: string ids
 * pointing at other records, a Stunden value, optional Von and Bis timestamps, price figures and
 * two flags.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Arbeitszeit
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string BelegId { get; set; }
        public string MitarbeiterId { get; set; }
        public string TaetigkeitVorlageId { get; set; }
        public string GeschaeftsfallId { get; set; }
        public string Bezeichnung { get; set; }
        public string Notiz { get; set; }
        public string Info { get; set; }
        /// <summary>
        /// Stunden is stored on its own; nothing here derives it from Von and Bis.
        /// </summary>
        public double Stunden { get; set; }
        public DateTime? Von { get; set; }
        public DateTime? Bis { get; set; }
        public double VKB { get; set; }
        public double VKN { get; set; }
        public double Faktor1 { get; set; }
        public double EP { get; set; }
        public bool NichtVerrechenbar { get; set; }
        public bool Imported { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        /// <summary>
        /// The Mobile Apps client fills this from the server's updatedAt column.
        /// </summary>
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
