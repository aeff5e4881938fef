/*
 * Record for an Azure Mobile Apps table row with links to Kunde, Benutzer and Geschaeftsfall by
 * id, type and status strings, several notes, four optional dates, two address blocks, signature
 * and notification data, and completion and price-display flags.
 */
using System;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices;

namespace peltanix
{
    public class Beleg
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        public string ExternId { get; set; }
        public string KundeId { get; set; }
        public string BenutzerId { get; set; }
        /// <summary>
        /// Kundennummer is kept as text next to KundeId; nothing here keeps the two in step, and
        /// Kunde.Nr is an int.
        /// </summary>
        public string Kundennummer { get; set; }
        public string GeschaeftsfallId { get; set; }
        public string Belegtyp { get; set; }
        public string Belegstatus { get; set; }
        /// <summary>
        /// InArbeit is a flag separate from the Belegstatus string.
        /// </summary>
        public bool InArbeit { get; set; }
        public string Belegart { get; set; }
        public string Bearbeitungsnummer { get; set; }
        public string Belegnummer { get; set; }
        public string Betreff { get; set; }
        public string Bearbeiter { get; set; }
        public string BemerkungIntern { get; set; }
        public string Bemerkung { get; set; }
        public string BemerkungMonteur { get; set; }
        public string BemerkungMonteurOffen { get; set; }
        /// <summary>
        /// All four dates are nullable and can stay unset.
        /// </summary>
        public DateTime? Datum { get; set; }
        public DateTime? Termindatum { get; set; }
        public DateTime? TermindatumEnde { get; set; }
        public DateTime? Belegdatum { get; set; }
        /// <summary>
        /// GanzerTag is stored apart from Termindatum and TermindatumEnde; nothing here adjusts
        /// their times.
        /// </summary>
        public bool GanzerTag { get; set; }
        public string ReTitel { get; set; }
        /// <summary>
        /// The Re and Lief fields form two parallel address blocks; only the Re block has a Handy
        /// field.
        /// </summary>
        public string ReName1 { get; set; }
        public string ReName2 { get; set; }
        public string ReName3 { get; set; }
        public string ReName4 { get; set; }
        public string ReAdr1 { get; set; }
        public string ReAdr2 { get; set; }
        public string RePLZ { get; set; }
        public string ReOrt { get; set; }
        public string ReTel { get; set; }
        public string ReHandy { get; set; }
        public string ReFax { get; set; }
        public string ReMail { get; set; }
        public string LiefTitel { get; set; }
        public string LiefName1 { get; set; }
        public string LiefName2 { get; set; }
        public string LiefName3 { get; set; }
        public string LiefName4 { get; set; }
        public string LiefAdr1 { get; set; }
        public string LiefAdr2 { get; set; }
        public string LiefPLZ { get; set; }
        public string LiefOrt { get; set; }
        public string LiefTel { get; set; }
        public string LiefFax { get; set; }
        public string LiefMail { get; set; }
        public string UnterschriftName { get; set; }
        public bool DatenschutzAkzeptiert { get; set; }
        public string NotificationEmail { get; set; }
        /// <summary>
        /// Abgeschlossen and AbschlussDatum are independent; setting one does not set the other.
        /// </summary>
        public bool Abgeschlossen { get; set; }
        public DateTime? AbschlussDatum { get; set; }
        /// <summary>
        /// Two separate flags; this class does not enforce any combination of them.
        /// </summary>
        public bool KeinePreise { get; set; }
        public bool KeinePreiseNurGesamtsumme { get; set; }

        // System properties
        [JsonProperty(PropertyName = "createdAt")]
        public DateTimeOffset? CreatedAt { get; set; }
        [UpdatedAt]
        public DateTimeOffset? UpdatedAt { get; set; }
        [Version]
        public string Version { get; set; }
    }
}
