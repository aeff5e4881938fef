/*
 * Declares the data operations the pages rely on: read, save and delete for work times, orders,
 * their documents and lines, and allowances. It also covers lookups of customers, staff, business
 * cases and templates, plus sign-out and sync. Lists come back as ObservableCollection, so a view
 * bound to one sees later inserts and removals. Most lookups are keyed by string ids such as a
 * BelegId. Every method returns a Task and has to be awaited.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using static peltanix.Helpers.ErrorCodes;

namespace peltanix
{
    /// <summary>
    /// The app's data access: the offline store and its sync with the backend (PeltanixManager).
    /// </summary>
    public interface ICloudService
    {
        /// <summary>
        /// These four are plain properties, not tasks, so a caller reads whatever the
        /// implementation holds at that moment without awaiting.
        /// </summary>
        Benutzer Benutzer { get; }
        List<Artikel> Artikelstamm { get; }
        List<Mitarbeiter> Mitarbeiter { get; }
        List<TaetigkeitVorlage> Taetigkeiten { get; }

        Task<ObservableCollection<Arbeitszeit>> GetArbeitszeitenAsync();
        Task<Arbeitszeit> GetLastArbeitszeitAsync(string MitarbeiterId);
        Task<ObservableCollection<Arbeitszeit>> GetArbeitszeitenByBelegIdAsync(string BelegId);
        Task SaveArbeitszeitAsync(Arbeitszeit item);
        Task DeleteArbeitszeitAsync(Arbeitszeit item);
        Task<IEnumerable<Beleg>> GetBelegeAsync();
        Task<Beleg> GetBelegById(string id);
        Task SaveBelegAsync(Beleg item);
        Task DeleteBelegAsync(Beleg item);
        Task<ObservableCollection<BelegDokument>> GetBelegDokumenteByBelegIdAsync(string BelegId);
        Task SaveBelegDokumentAsync(BelegDokument item);
        Task DeleteBelegDokumentAsync(BelegDokument item);
        Task<ObservableCollection<Belegzeile>> GetBelegzeilenByBelegIdAsync(string BelegId);
        Task SaveBelegzeileAsync(Belegzeile item);
        Task<Benutzer> GetBenutzerAsync();
        Task<ObservableCollection<Geschaeftsfall>> GetGeschaeftsfaelleAsync();
        Task<string> GetGeschaeftsfallBetreffByNr(string nr);
        Task<ObservableCollection<Kunde>> GetKundenAsync();
        Task<ObservableCollection<Mitarbeiter>> GetMitarbeiterAsync();
        Task<TaetigkeitVorlage> GetTaetigkeitVorlageByIdAsync(string id);
        Task<ObservableCollection<Zulage>> GetZulagenByArbeitszeitIdAsync(string ArbeitszeitId);
        Task<Zulage> GetZulageByArbeitszeitAndIdZulageVorlageIdAsync(string arbeitszeitid, string zulagevorlageid);
        Task SaveZulageAsync(Zulage item);
        Task DeleteZulageAsync(Zulage item);
        Task<ObservableCollection<ZulageVorlage>> GetZulageVorlagenByTaetigkeitIdAsync(string id);
        /// <summary>
        /// Reports its outcome as an ErrorCode value that the caller has to inspect.
        /// </summary>
        Task<ErrorCode> LogoutAsync();
        /// <summary>
        /// Takes a token to cancel a running sync and the SyncViewModel that started it. _stammsync
        /// defaults to false, so callers may leave it out.
        /// </summary>
        Task SyncAsync(CancellationToken cancelToken, SyncViewModel caller, bool _stammsync = false);
    }
}
