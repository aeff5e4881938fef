/*
 * Keeps a per-user offline copy of twelve Azure Mobile Apps tables and synchronises it with the
 * backend and blob storage. Every data method awaits InitializeAsync, which opens the SQLite store
 * named after Settings.UserOid, binds the sync tables and loads the cached master lists, then
 * reads or queues a change in the local store. Query failures are shown through NavigationHelper
 * instead of thrown. LoginAsync signs in via MSAL and then the mobile client. SyncAsync then
 * pushes the shared queue, purges, reconciles attachments, pulls each table and reports back. Push
 * conflicts go through ResolveConflictAsync, whose decisions settle which local changes survive.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using peltanix.Helpers;
using PCLStorage;
using System.Diagnostics;
using static peltanix.Helpers.ErrorCodes;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.ObjectModel;
using System.Net.Http;
using Plugin.Geolocator;
using Microsoft.WindowsAzure.MobileServices;
using System.IO;
using Microsoft.AppCenter.Analytics;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Microsoft.Identity.Client;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net;

namespace peltanix
{
    public class PeltanixManager : ICloudService
    {

        /// <summary>
        /// MSAL public client used in two places: LoginAsync hands it to the platform
        /// IAuthenticator to obtain a token, and LogoutAsync removes the first cached account from
        /// it. It is built once in the constructor and never replaced, so account switches go
        /// through its token cache rather than through a new instance.
        /// </summary>
        private readonly IPublicClientApplication authApp;
        /// <summary>
        /// Mobile service client created once in the constructor. Its SyncContext owns the SQLite
        /// store and one queue of pending operations shared by all twelve tables. That is why
        /// PushAsync, PurgeAsync and PendingOperations in SyncAsync act on changes made through any
        /// of the Save and Delete methods.
        /// </summary>
        private readonly MobileServiceClient client;

        /// <summary>
        /// Offline sync tables, one per entity. They stay null until InitializeAsync has run with a
        /// stored Settings.UserOid. Every read and write goes to the local store, and changes reach
        /// the server only when SyncAsync pushes or when a pull on a table with pending operations
        /// pushes first.
        /// </summary>
        private IMobileServiceSyncTable<Beleg> belegTable;
        private IMobileServiceSyncTable<Kunde> kundeTable;
        private IMobileServiceSyncTable<Artikel> artikelTable;
        private IMobileServiceSyncTable<Belegzeile> belegzeilenTable;
        private IMobileServiceSyncTable<Mitarbeiter> mitarbeiterTable;
        private IMobileServiceSyncTable<Arbeitszeit> arbeitszeitenTable;
        private IMobileServiceSyncTable<BelegDokument> belegdokumentTable;
        private IMobileServiceSyncTable<Benutzer> benutzerTable;
        private IMobileServiceSyncTable<TaetigkeitVorlage> taetigkeitVorlageTable;
        private IMobileServiceSyncTable<ZulageVorlage> zulageVorlageTable;
        private IMobileServiceSyncTable<Zulage> zulageTable;
        private IMobileServiceSyncTable<Geschaeftsfall> geschaeftsfallTable;

        /// <summary>
        /// True only after the store, all tables and the cached master lists are set up.
        /// LogoutAsync resets it, so the next InitializeAsync opens the store file for whichever
        /// user id is then stored.
        /// </summary>
        private Boolean isInitialized;

        /// <summary>
        /// Reads every Arbeitszeit from the local store into an ObservableCollection for binding.
        /// InitializeAsync is awaited outside the try, so its exceptions reach the caller. Any
        /// error in the query itself is shown through NavigationHelper, tagged with the method
        /// name, and turns into a null result. The other readers in this class follow the same
        /// pattern, so callers must handle null.
        /// </summary>
        public async Task<ObservableCollection<Arbeitszeit>> GetArbeitszeitenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Arbeitszeit>(await arbeitszeitenTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetArbeitszeitenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetArbeitszeitenAsync");
            }
            return null;
        }

        /// <summary>
        /// Returns the Arbeitszeit of the given Mitarbeiter that ended last on the current local
        /// day, or null. The store query keeps rows with that MitarbeiterId and a set Bis, sorted
        /// by Bis ascending. The day filter runs in memory afterwards, and Last picks the latest
        /// row. Example: rows ending yesterday 17:00, today 10:30 and today 15:45 yield the 15:45
        /// row.
        /// </summary>
        public async Task<Arbeitszeit> GetLastArbeitszeitAsync(string MitarbeiterId)
        {
            await InitializeAsync();
            try
            {
                var r = (await arbeitszeitenTable.Where(a => a.MitarbeiterId == MitarbeiterId && a.Bis != null)
                    .OrderBy(a => a.Bis).ToEnumerableAsync())
                    .Where(a => a.Bis.Value.Date == DateTime.Now.Date);

                // r is a deferred LINQ sequence over the loaded list, so Count and Last each walk
                // it. No row for today gives null, the same result as a caught error.
                if (r.Count() > 0)
                {
                    return r.Last();
                }
                else
                {
                    return null;
                }
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetLastArbeitszeitAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetLastArbeitszeitAsync");
            }
            return null;
        }

        /// <summary>
        /// Filters the local Arbeitszeit rows by BelegId inside the store query; the result is
        /// returned unsorted.
        /// </summary>
        public async Task<ObservableCollection<Arbeitszeit>> GetArbeitszeitenByBelegIdAsync(string BelegId)
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Arbeitszeit>(await arbeitszeitenTable.Where(p => p.BelegId == BelegId)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetArbeitszeitenByBelegIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetArbeitszeitenByBelegIdAsync");
            }
            return null;
        }

        /// <summary>
        /// Fills Info before storing. With a BelegId whose Beleg exists locally, Info becomes
        /// Betreff, a space and ReName1: Betreff "Wartung" and ReName1 "Nord" give "Wartung Nord".
        /// Without a BelegId but with a GeschaeftsfallId, it becomes "Geschäftsfall: " plus that
        /// id. Otherwise Info keeps its current value. TryRecoverChanges routes every Arbeitszeit
        /// through here as well, so Info is recomputed then too.
        /// </summary>
        public async Task SaveArbeitszeitAsync(Arbeitszeit item)
        {
            await InitializeAsync();
            try
            {
                if (!String.IsNullOrEmpty(item.BelegId))
                {
                    // GetBelegById catches its own errors and yields null, so an unknown Beleg or
                    // a failing lookup leaves Info unchanged rather than aborting the save.
                    var b = await GetBelegById(item.BelegId);
                    if (b != null)
                    {
                        item.Info = b.Betreff + " " + b.ReName1;
                    }
                }
                else if (!String.IsNullOrEmpty(item.GeschaeftsfallId))
                {
                    item.Info = "Geschäftsfall: " + item.GeschaeftsfallId;
                }
                // The Save methods all choose the operation by Id alone: null means the row was
                // never stored and is inserted, and any other value is updated. Each call adds an
                // operation to the shared pending queue that SyncAsync pushes later.
                if (item.Id == null)
                    await arbeitszeitenTable.InsertAsync(item);
                else
                    await arbeitszeitenTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveArbeitszeitAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveArbeitszeitAsync");
            }
        }

        /// <summary>
        /// Removes the Zulagen that reference this Arbeitszeit before the Arbeitszeit itself, so
        /// their delete operations are queued ahead of the parent's. DeleteZulageAsync reports and
        /// swallows its own errors, so one failed Zulage does not stop the loop. If the Zulage
        /// lookup fails it returns null and the foreach throws; the Arbeitszeit is then left in
        /// place and the error is shown.
        /// </summary>
        public async Task DeleteArbeitszeitAsync(Arbeitszeit item)
        {
            await InitializeAsync();
            try
            {
                var zulagen = await GetZulagenByArbeitszeitIdAsync(item.Id);
                foreach (Zulage z in zulagen)
                {
                    await DeleteZulageAsync(z);
                }

                await arbeitszeitenTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteArbeitszeitAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteArbeitszeitAsync");
            }

        }

        /// <summary>
        /// Reads the whole local Artikel table. The cached Artikelstamm list is a separate
        /// snapshot, refreshed only by InitializeStammAsync and by the master-data branch of
        /// SyncAsync.
        /// </summary>
        public async Task<ObservableCollection<Artikel>> GetArtikelAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Artikel>(await artikelTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetArtikelAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetArtikelAsync");
            }
            return null;
        }

        public async Task SaveArtikelAsync(Artikel item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await artikelTable.InsertAsync(item);
                else
                    await artikelTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveArtikelAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveArtikelAsync");
            }
        }

        /// <summary>
        /// Returns the local Belege as a plain sequence rather than an ObservableCollection.
        /// SyncAsync filters it for closed Belege, and TryRecoverChanges re-saves each entry.
        /// </summary>
        public async Task<IEnumerable<Beleg>> GetBelegeAsync()
        {
            await InitializeAsync();
            try
            {
                return await belegTable
                    .ToEnumerableAsync();
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegeAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegeAsync");
            }
            return null;
        }

        /// <summary>
        /// Looks a Beleg up by id in the local store. SaveArbeitszeitAsync relies on a null result
        /// for a missing Beleg. SyncAsync uses the same table lookup to decide whether a signature
        /// file still belongs to a local Beleg.
        /// </summary>
        public async Task<Beleg> GetBelegById(string id)
        {
            await InitializeAsync();
            try
            {
                return await belegTable
                    .LookupAsync(id);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegById");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegById");
            }
            return null;
        }

        public async Task SaveBelegAsync(Beleg item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await belegTable.InsertAsync(item);
                else
                    await belegTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveBelegAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveBelegAsync");
            }

        }

        /// <summary>
        /// Deletes only the Beleg row. Unlike DeleteArbeitszeitAsync, it removes no dependent
        /// Belegzeilen, Arbeitszeiten or Dokumente.
        /// </summary>
        public async Task DeleteBelegAsync(Beleg item)
        {
            await InitializeAsync();
            try
            {
                await belegTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteBelegAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteBelegAsync");
            }

        }

        /// <summary>
        /// SyncAsync uses this full list to drive attachment upload and download, with one blob
        /// check per entry.
        /// </summary>
        public async Task<ObservableCollection<BelegDokument>> GetBelegDokumenteAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<BelegDokument>(await belegdokumentTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegDokumenteAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegDokumenteAsync");
            }
            return null;
        }

        /// <summary>
        /// Single lookup by id. The master-data cleanup in SyncAsync treats a null result as a file
        /// that has no document row.
        /// </summary>
        public async Task<BelegDokument> GetBelegDokumentByIdAsync(string id)
        {
            await InitializeAsync();
            try
            {
                return await belegdokumentTable
                    .LookupAsync(id);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegDokumentByIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegDokumentByIdAsync");
            }
            return null;
        }

        /// <summary>
        /// Local documents attached to one Beleg, returned unsorted.
        /// </summary>
        public async Task<ObservableCollection<BelegDokument>> GetBelegDokumenteByBelegIdAsync(string BelegId)
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<BelegDokument>(await belegdokumentTable.Where(p => p.BelegId == BelegId)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegDokumenteByBelegIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegDokumenteByBelegIdAsync");
            }
            return null;
        }

        public async Task SaveBelegDokumentAsync(BelegDokument item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await belegdokumentTable.InsertAsync(item);
                else
                    await belegdokumentTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveBelegDokumentAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveBelegDokumentAsync");
            }

        }

        /// <summary>
        /// Deletes the local attachment file first and ignores any failure there, so a file that is
        /// already gone cannot block removal of the row. Only the local file and the row are
        /// touched; the blob in storage is not deleted by this method.
        /// </summary>
        public async Task DeleteBelegDokumentAsync(BelegDokument item)
        {
            await InitializeAsync();
            try
            {
                try
                {
                    await StorageHelper.DeleteBelegDokumentAsync(item);
                }
                catch (Exception)
                {
                    // ignore errors while deleting local file
                }
                await belegdokumentTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteBelegDokumentAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteBelegDokumentAsync");
            }
        }

        /// <summary>
        /// Full local Belegzeilen list. SyncAsync scans it for rows with DeletedMonteur set, and
        /// TryRecoverChanges re-saves every entry.
        /// </summary>
        public async Task<ObservableCollection<Belegzeile>> GetBelegzeilenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Belegzeile>(await belegzeilenTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegzeilenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegzeilenAsync");
            }
            return null;
        }

        /// <summary>
        /// Rows of one Beleg, sorted ascending by Sortiernummer inside the store query.
        /// </summary>
        public async Task<ObservableCollection<Belegzeile>> GetBelegzeilenByBelegIdAsync(string BelegId)
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Belegzeile>(await belegzeilenTable.Where(p => p.BelegId == BelegId)
                    .OrderBy(x => x.Sortiernummer)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBelegzeilenByBelegIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBelegzeilenByBelegIdAsync");
            }
            return null;
        }

        public async Task SaveBelegzeileAsync(Belegzeile item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await belegzeilenTable.InsertAsync(item);
                else
                    await belegzeilenTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveBelegzeileAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveBelegzeileAsync");
            }

        }

        public async Task DeleteBelegzeileAsync(Belegzeile item)
        {
            await InitializeAsync();
            try
            {
                await belegzeilenTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteBelegzeileAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteBelegzeileAsync");
            }

        }

        /// <summary>
        /// Finds the Benutzer whose OId equals the stored Settings.UserOid and returns the first
        /// match or null. ResolveConflictAsync calls it to compare a Beleg's owner with the current
        /// user.
        /// </summary>
        public async Task<Benutzer> GetBenutzerAsync()
        {
            await InitializeAsync();
            try
            {

                return (await benutzerTable.Where(b => b.OId == Settings.UserOid)
                    .ToListAsync())
                    .FirstOrDefault();
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetBenutzerAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetBenutzerAsync");
            }
            return null;
        }

        public async Task<ObservableCollection<Geschaeftsfall>> GetGeschaeftsfaelleAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Geschaeftsfall>(await geschaeftsfallTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetGeschaeftsfaelleAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetGeschaeftsfaelleAsync");
            }
            return null;
        }

        /// <summary>
        /// Maps an external number to a Geschaeftsfall subject: the first row whose ExternId equals
        /// nr supplies Betreff. No match and any caught error both give an empty string, never
        /// null, so callers cannot tell the two apart.
        /// </summary>
        public async Task<string> GetGeschaeftsfallBetreffByNr(string nr)
        {
            await InitializeAsync();
            try
            {
                // ConfigureAwait(false) lets the remainder, including the error handler, continue
                // on any thread. Code added after this await must therefore not assume the UI
                // thread.
                var gf = await geschaeftsfallTable.Where(g => g.ExternId == nr)
                    .ToListAsync().ConfigureAwait(false);
                if (gf.Count > 0)
                {
                    return gf[0].Betreff;
                }
                else
                {
                    return "";
                }
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetGeschaeftsfallBetreffByNr");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetGeschaeftsfallBetreffByNr");
            }
            return "";
        }

        public async Task SaveGeschaeftsfallAsync(Geschaeftsfall item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await geschaeftsfallTable.InsertAsync(item);
                else
                    await geschaeftsfallTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveGeschaeftsfallAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveGeschaeftsfallAsync");
            }
        }

        public async Task DeleteGeschaeftsfallAsync(Geschaeftsfall item)
        {
            await InitializeAsync();
            try
            {
                await geschaeftsfallTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteGeschaeftsfallAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteGeschaeftsfallAsync");
            }

        }

        public async Task<ObservableCollection<Kunde>> GetKundenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Kunde>(await kundeTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetKundenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetKundenAsync");
            }
            return null;
        }

        public async Task SaveKundeAsync(Kunde item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await kundeTable.InsertAsync(item);
                else
                    await kundeTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveKundeAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveKundeAsync");
            }
        }

        /// <summary>
        /// Employees sorted by Bezeichnung in the store query, unlike the unsorted cached
        /// Mitarbeiter list loaded in InitializeStammAsync.
        /// </summary>
        public async Task<ObservableCollection<Mitarbeiter>> GetMitarbeiterAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Mitarbeiter>(await mitarbeiterTable
                    .OrderBy(m => m.Bezeichnung)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetMitarbeiterAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetMitarbeiterAsync");
            }
            return null;
        }

        /// <summary>
        /// Looks a Mitarbeiter up by primary key in the local store; a caught error yields null.
        /// </summary>
        public async Task<Mitarbeiter> GetMitarbeiterByIdAsync(string id)
        {
            await InitializeAsync();
            try
            {
                return await mitarbeiterTable.LookupAsync(id);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetMitarbeiterByIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetMitarbeiterByIdAsync");
            }
            return null;
        }

        public async Task<ObservableCollection<TaetigkeitVorlage>> GetTaetigkeitVorlagenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<TaetigkeitVorlage>(await taetigkeitVorlageTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetTaetigkeitVorlagenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetTaetigkeitVorlagenAsync");
            }
            return null;
        }

        /// <summary>
        /// Single template lookup by id; errors yield null, as in the list reader before it.
        /// </summary>
        public async Task<TaetigkeitVorlage> GetTaetigkeitVorlageByIdAsync(string id)
        {
            await InitializeAsync();
            try
            {
                return await taetigkeitVorlageTable.LookupAsync(id);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetTaetigkeitVorlageByIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetTaetigkeitVorlageByIdAsync");
            }
            return null;
        }

        public async Task<ObservableCollection<Zulage>> GetZulagenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Zulage>(await zulageTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulagenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulagenAsync");
            }
            return null;
        }

        /// <summary>
        /// Zulagen of one Arbeitszeit, sorted descending by Berechnungstyp. DeleteArbeitszeitAsync
        /// uses this list for its cascade, so a null result there stops the Arbeitszeit from being
        /// deleted.
        /// </summary>
        public async Task<ObservableCollection<Zulage>> GetZulagenByArbeitszeitIdAsync(string ArbeitszeitId)
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<Zulage>(await zulageTable.Where(p => p.ArbeitszeitId == ArbeitszeitId)
                    .OrderByDescending(p => p.Berechnungstyp)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulagenByArbeitszeitIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulagenByArbeitszeitIdAsync");
            }
            return null;
        }

        /// <summary>
        /// Finds the Zulage created from a given template for a given Arbeitszeit. Both ids filter
        /// in the store query. If several rows match, the first one the store returns is used; if
        /// none matches, the result is null.
        /// </summary>
        public async Task<Zulage> GetZulageByArbeitszeitAndIdZulageVorlageIdAsync(string arbeitszeitid, string zulagevorlageid)
        {
            await InitializeAsync();
            try
            {
                return (await zulageTable.Where(z => z.ArbeitszeitId == arbeitszeitid && z.ZulageVorlageId == zulagevorlageid)
                    .ToListAsync())
                    .FirstOrDefault();
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulageByArbeitszeitAndIdZulageVorlageIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulageByArbeitszeitAndIdZulageVorlageIdAsync");
            }
            return null;
        }

        public async Task SaveZulageAsync(Zulage item)
        {
            await InitializeAsync();
            try
            {
                if (item.Id == null)
                    await zulageTable.InsertAsync(item);
                else
                    await zulageTable.UpdateAsync(item);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "SaveZulageAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "SaveZulageAsync");
            }

        }

        public async Task DeleteZulageAsync(Zulage item)
        {
            await InitializeAsync();
            try
            {
                await zulageTable.DeleteAsync(item);

            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "DeleteZulageAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "DeleteZulageAsync");
            }

        }

        public async Task<ObservableCollection<ZulageVorlage>> GetZulageVorlagenAsync()
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<ZulageVorlage>(await zulageVorlageTable
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulageVorlagenAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulageVorlagenAsync");
            }
            return null;
        }

        /// <summary>
        /// Templates for Zulagen that belong to one TaetigkeitVorlage, returned unsorted.
        /// </summary>
        public async Task<ObservableCollection<ZulageVorlage>> GetZulageVorlagenByTaetigkeitIdAsync(string id)
        {
            await InitializeAsync();
            try
            {
                return new ObservableCollection<ZulageVorlage>(await zulageVorlageTable.Where(z => z.TaetigkeitVorlageId == id)
                    .ToEnumerableAsync());
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulageVorlagenByTaetigkeitIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulageVorlagenByTaetigkeitIdAsync");
            }
            return null;
        }

        public async Task<ZulageVorlage> GetZulageVorlageByIdAsync(string id)
        {
            await InitializeAsync();
            try
            {
                return await zulageVorlageTable.LookupAsync(id);
            }
            catch (MobileServiceInvalidOperationException e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "GetZulageVorlageByIdAsync");
            }
            catch (Exception f)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, f, "GetZulageVorlageByIdAsync");
            }
            return null;
        }

        /// <summary>
        /// Cached snapshots filled by InitializeStammAsync and refreshed after a master-data sync;
        /// they do not follow later Save calls. Benutzer keeps its previous value when no matching
        /// row exists, because it is only assigned on a match.
        /// </summary>
        public Benutzer Benutzer { get; set; }
        public List<Artikel> Artikelstamm { get; set; }
        public List<Mitarbeiter> Mitarbeiter { get; set; }
        public List<TaetigkeitVorlage> Taetigkeiten { get; set; }

        /// <summary>
        /// Builds the MSAL public client and the mobile service client for
        /// Constants.ApplicationURL. No store is opened here; that waits for InitializeAsync,
        /// because the store file name depends on the signed-in user id.
        /// </summary>
        public PeltanixManager()
        {
            authApp = PublicClientApplicationBuilder.Create("00000000-0000-0000-0000-000000000000")
                .WithAuthority("https://login.microsoftonline.com/00000000-0000-0000-0000-000000000000/oauth2/authorize", true)
                .Build();
            client = new MobileServiceClient(Constants.ApplicationURL);
        }
        /// <summary>
        /// Prepares the offline store once per instance and user. Every data method awaits it
        /// before touching a table, and SyncAsync calls it again after login. Without a stored user
        /// id it returns with nothing set up and isInitialized still false, so a later call
        /// retries. Any other failure propagates to the caller.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (isInitialized)
            {
                return;
            }

            try
            {
                if (String.IsNullOrEmpty(Settings.UserOid)) return;
                // One SQLite file per account: user id "abc" gives cmlocalstore-abc.db. Switching
                // accounts therefore opens a separate database instead of mixing data.
                var store = new MobileServiceSQLiteStore("cmlocalstore-" + Settings.UserOid + ".db");
                // Every entity must be defined on the store before SyncContext.InitializeAsync,
                // which fixes the store's tables. A new table needs its DefineTable here as well
                // as a GetSyncTable below.
                store.DefineTable<Beleg>();
                store.DefineTable<Kunde>();
                store.DefineTable<Artikel>();
                store.DefineTable<Belegzeile>();
                store.DefineTable<Mitarbeiter>();
                store.DefineTable<Arbeitszeit>();
                store.DefineTable<BelegDokument>();
                store.DefineTable<Benutzer>();
                store.DefineTable<TaetigkeitVorlage>();
                store.DefineTable<ZulageVorlage>();
                store.DefineTable<Zulage>();
                store.DefineTable<Geschaeftsfall>();

                await client.SyncContext.InitializeAsync(store);

                // Sync tables are obtained only after the context is initialized, and they must
                // exist before InitializeStammAsync reads from them.
                belegTable = client.GetSyncTable<Beleg>();
                kundeTable = client.GetSyncTable<Kunde>();
                artikelTable = client.GetSyncTable<Artikel>();
                belegzeilenTable = client.GetSyncTable<Belegzeile>();
                mitarbeiterTable = client.GetSyncTable<Mitarbeiter>();
                arbeitszeitenTable = client.GetSyncTable<Arbeitszeit>();
                belegdokumentTable = client.GetSyncTable<BelegDokument>();
                benutzerTable = client.GetSyncTable<Benutzer>();
                taetigkeitVorlageTable = client.GetSyncTable<TaetigkeitVorlage>();
                zulageVorlageTable = client.GetSyncTable<ZulageVorlage>();
                zulageTable = client.GetSyncTable<Zulage>();
                geschaeftsfallTable = client.GetSyncTable<Geschaeftsfall>();

                await InitializeStammAsync();

                // Set last, so an exception anywhere above leaves the flag false and the whole
                // setup runs again on the next call.
                isInitialized = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Loads the current user's Benutzer row and the full Artikel, TaetigkeitVorlage and
        /// Mitarbeiter tables into the cached properties. It requires the tables set up by
        /// InitializeAsync. SyncAsync calls it again while the first sync or first master sync has
        /// not yet been recorded.
        /// </summary>
        private async Task InitializeStammAsync()
        {
            var benutzerList = await benutzerTable.Where(b => b.OId == Settings.UserOid)
                .ToListAsync();
            if (benutzerList.Count > 0)
            {
                Benutzer = benutzerList[0];
            }
            Artikelstamm = await artikelTable
                .ToListAsync();
            Taetigkeiten = await taetigkeitVorlageTable
                .ToListAsync();
            Mitarbeiter = await mitarbeiterTable
                .ToListAsync();
        }

        async void StoreOperationEventHandler(StoreOperationCompletedEvent mobileServiceEvent)
        {
            await Task.Delay(500);
            var pending = client.SyncContext.PendingOperations;
        }

        /// <summary>
        /// Authenticates in two stages: MSAL through the platform IAuthenticator, then the mobile
        /// client with the resulting ID token. Interactive sign-in is forced when no user id is
        /// stored or the last sync is 14 or more days old; a LastSync 15 days back gives TotalDays
        /// 15 and forces the prompt. Returns CM_OK only after the mobile client has a CurrentUser.
        /// </summary>
        public async Task<ErrorCode> LoginAsync(SyncViewModel caller)
        {
            try
            {
                bool forceLogin = String.IsNullOrEmpty(Settings.UserOid);

                if ((DateTime.Now - Settings.LastSync).TotalDays >= 14)
                {
                    // Anmeldung sicherstellen bei Inaktivität!
                    forceLogin = true;
                }
                AuthenticationResult authResult = await DependencyService.Get<IAuthenticator>().Authenticate(authApp, forceLogin);
                if (authResult != null)
                {
                    // The mobile client receives the MSAL ID token under the key access_token, for
                    // the Azure Active Directory provider.
                    var payload = new JObject
                    {
                        { "access_token", authResult.IdToken }
                    };
                    // When a different account than the stored one signs in, the caller's view
                    // model logs out first and the store is prepared again before the mobile
                    // client login runs.
                    if ((!String.IsNullOrEmpty(Settings.UserOid)) && authResult.Account.HomeAccountId.ObjectId != Settings.UserOid)
                    {
                        await caller._vm.LogoutAsync(true);
                        await InitializeAsync();
                    }
                    await client.LoginAsync(MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory, payload);
                    if (client.CurrentUser != null)
                    {
                        // The user id and sign-in time are stored only after the mobile client
                        // login has produced a CurrentUser.
                        Settings.UserOid = authResult.Account.HomeAccountId.ObjectId;
                        // Zeitstempel, wann angemeldet wurde
                        Settings.LastAuthentication = DateTime.Now;

                        // evtl gepufferte BelegNotifications aus temporärem File wieder retten.
                        var file = await PCLStorage.FileSystem.Current.LocalStorage.CreateFileAsync(Settings.UserOid + ".temp", CreationCollisionOption.OpenIfExists);
                        // Notifications buffered in the file named after the user id plus ".temp"
                        // are restored into Settings.BelegNotifications when the file has text.
                        // The file is opened or created and then deleted either way, so a second
                        // login finds it empty.
                        string BelegNotificationsString = await file.ReadAllTextAsync();
                        if (!String.IsNullOrEmpty(BelegNotificationsString))
                        {
                            Settings.BelegNotifications = BelegNotificationsString;
                        }
                        await file.DeleteAsync();
                        return ErrorCode.CM_OK;
                    }
                    else
                    {
                        // The mobile client login returned without a user. The failure is shown
                        // and reported as CM_ERROR_AUTHFAILED, which SyncAsync's first-sign-in
                        // loop retries.
                        NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_AUTHFAILED, null, "LoginAsync");
                        return ErrorCode.CM_ERROR_AUTHFAILED;
                    }

                }
            }
            #region CatchLogin
            catch (MsalException e)
            {
                // MSAL error codes map to results as follows. Cancellation and UI failure return
                // without an alert and end SyncAsync's retry loop. Duplicate cached tokens ask the
                // user to sign out and in again. Anything else shows the message with
                // CM_ERROR_UNKNOWNERROR.
                switch (e.ErrorCode)
                {
                    case "authentication_canceled":
                        return ErrorCode.CM_ERROR_AUTHCANCELLED;

                    case "authentication_ui_failed":
                        return ErrorCode.CM_ERROR_NONETWORK;

                    case "multiple_matching_tokens_detected":
                        await ((Page)caller.Page).DisplayAlert("Problem den Zugangsdaten", "Es gab ein Problem mit den gespeicherten Zugangsdaten.\n\nBitte melden Sie sich ab und wieder neu an!", "OK");
                        return ErrorCode.CM_ERROR_AUTHFAILED;

                    default:
                        var error1 = ErrorCode.CM_ERROR_UNKNOWNERROR;
                        await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
                        return error1;
                }
            }
            catch (HttpRequestException e)
            {
                // Failures on the HTTP layer are reported as CM_ERROR_NONETWORK, which also stops
                // the first-sign-in loop in SyncAsync.
                var error1 = ErrorCode.CM_ERROR_NONETWORK;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
                return error1;
            }
            catch (WebException e)
            {
                var error1 = ErrorCode.CM_ERROR_NONETWORK;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
            }
            catch (TaskCanceledException e)
            {
                // TaskCanceledException derives from OperationCanceledException, so its catch has
                // to come first; both show the sync-timeout message.
                var error1 = ErrorCode.CM_ERROR_SYNCTIMEOUT;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
            }
            catch (OperationCanceledException e)
            {
                var error1 = ErrorCode.CM_ERROR_SYNCTIMEOUT;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
            }
            catch (MobileServiceInvalidOperationException e)
            {
                // A 401 whose server Date header lies more than 24 hours after the device's UTC
                // time is shown as a date problem; for example, a server date two days ahead gives
                // TotalHours 48. Other 401s and other statuses show the exception type and
                // message.
                if (e.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    if (e.Response.Headers.Date != null && (e.Response.Headers.Date.Value - DateTime.UtcNow).TotalHours > 24)
                    {
                        // Datum stimmt nicht
                        var error1 = ErrorCode.CM_ERROR_AUTHDATUM;
                        await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + e.Message, "OK");
                    }
                    else
                    {
                        var error1 = ErrorCode.CM_ERROR_UNKNOWNERROR;
                        await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ":\n" + e.GetType().ToString() + ": " + e.Message, "OK");

                    }
                }
                else
                {
                    var error1 = ErrorCode.CM_ERROR_UNKNOWNERROR;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ":\n" + e.GetType().ToString() + ": " + e.Message, "OK");
                }
            }
            catch (Exception e)
            {
                var error1 = ErrorCode.CM_ERROR_UNKNOWNERROR;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error1), ErrorCodes.GetErrorCodeDescription(error1) + ": " + e.Message, "OK");
            }
            // Reached when MSAL returned no result or when a catch branch did not return. The
            // caller then gets CM_ERROR_UNKNOWNERROR, which SyncAsync's first-sign-in loop treats
            // as retryable.
            return ErrorCode.CM_ERROR_UNKNOWNERROR;

            #endregion
        }

        /// <summary>
        /// Signs out of both layers. The first cached MSAL account is removed if any exists, then
        /// the mobile client logs out, and isInitialized is cleared so the next data call opens the
        /// store again. Settings.UserOid is not changed here. Any error is shown and returned as
        /// CM_ERROR_UNKNOWNERROR.
        /// </summary>
        public async Task<ErrorCode> LogoutAsync()
        {
            try
            {
                var accounts = await authApp.GetAccountsAsync();
                if (accounts.Any())
                {
                    await authApp.RemoveAsync(accounts.FirstOrDefault());
                }
                await client.LogoutAsync();
                isInitialized = false;
                return ErrorCode.CM_OK;
            }
            catch (Exception e)
            {
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_UNKNOWNERROR, e, "LogoutAsync");
                return ErrorCode.CM_ERROR_UNKNOWNERROR;
            }
        }

        /// <summary>
        /// Runs one full sync. It signs in, pushes local changes, purges where needed and
        /// reconciles attachments and signatures with blob storage. It then rebuilds the
        /// closed-Beleg list, pulls settings and tables, and sends notifications and a sync log.
        /// caller.Status and Status2 carry each phase's progress text. _stammsync requests the
        /// master tables; it is also set inside on a full purge or when the server's master
        /// timestamp is newer.
        /// </summary>
        public async Task SyncAsync(CancellationToken cancelToken, SyncViewModel caller, bool _stammsync = false)
        {
            caller.Status = "[Anmeldung]";

            // CM_NULL is neither success nor a stop code, so the first-sign-in loop below runs at
            // least once.
            ErrorCode result = ErrorCode.CM_NULL;

            // Until the first successful sign-in, login is retried until it succeeds, unless the
            // user cancelled it or there is no network. Afterwards a single attempt is made, and
            // the sync stops on failure.
            if (!Settings.HasAuthenticated)
            {
                while (result != ErrorCode.CM_OK && result != ErrorCode.CM_ERROR_AUTHCANCELLED && result != ErrorCode.CM_ERROR_NONETWORK)
                {
                    result = await LoginAsync(caller);
                }
            }
            else
            {
                result = await LoginAsync(caller);
            }

            // Any login result other than CM_OK ends the sync silently here; LoginAsync has
            // already shown whatever alert applies.
            if (result != ErrorCode.CM_OK) return;
            // Called after login because a first sign-in has only just stored the user id that
            // names the store file.
            await InitializeAsync();

            // Log Sync duration
            var stopwatch = new Stopwatch();
            // The stopwatch starts after sign-in, so the reported time covers only the data
            // phases.
            stopwatch.Start();

            try
            {
                // A per-install id, created once and persisted, that prefixes every query id: "g"
                // plus "Belege" gives "gBelege". Pull and purge of a table use the same key.
                // Purging therefore clears that table's incremental position, and the next pull
                // fetches the table in full.
                string guid = Settings.StoreGuid;
                if (guid == String.Empty)
                {
                    guid = Guid.NewGuid().ToString();
                    Settings.StoreGuid = guid;
                }

                // Push changes first
                try
                {
                    caller.Status = "[Meine Änderungen]";
                    // After a database version change, every row of the five transactional tables
                    // is saved again, which queues an update for each. PushAsync then sends all of
                    // that local data, not only the changes pending before.
                    if (Settings.DbVersion != Constants.DbVersion)
                    {
                        // get all not synced items
                        await TryRecoverChanges();
                    }
                    // PushAsync sends the queued operations of every table in one pass. Pushing
                    // before the purge step matters, because the sync context refuses to purge a
                    // table that still has pending operations unless forced.
                    await client.SyncContext.PushAsync();
                }
                catch (MobileServicePushFailedException ex)
                {
                    // Are ther any failed sync errors
                    if (ex.PushResult != null)
                    {
                        // Each failed operation goes to ResolveConflictAsync. The exception is a
                        // push cancelled by a network error: then the alert is shown once and the
                        // sync ends. The status check sits inside the loop, so a network-cancelled
                        // push with an empty error list lets the sync continue.
                        foreach (var error in ex.PushResult.Errors)
                        {
                            if (ex.PushResult.Status == MobileServicePushStatus.CancelledByNetworkError)
                            {
                                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(ErrorCode.CM_ERROR_NONETWORK),
                                    ErrorCodes.GetErrorCodeDescription(ErrorCode.CM_ERROR_NONETWORK), "OK");
                                return;
                            }
                            await ResolveConflictAsync(error, caller);
                        }
                    }
                }

                // Purge old data (older then a month)
                ILocalBelegService localBelegService = ServiceLocator.Instance.Resolve<ILocalBelegService>();
                // A full purge happens when the database version changed or the last sync is more
                // than 30 days old. A LastSync 40 days back is earlier than now minus 30 days, so
                // FullReload is true. All twelve tables are purged, master data is forced and the
                // locally kept closed-Beleg data is cleared.
                DateTimeOffset LastSyncGoesBack = DateTimeOffset.UtcNow.AddDays(-30);
                bool? FullReload = Settings.LastSync < LastSyncGoesBack;
                if (Settings.DbVersion != Constants.DbVersion || FullReload == true)
                {
                    caller.Status = "[Datenbank bereinigen]";
                    await belegTable.PurgeAsync<Beleg>(guid + "Belege", belegTable.CreateQuery(), cancelToken);
                    await geschaeftsfallTable.PurgeAsync<Geschaeftsfall>(guid + "GF", geschaeftsfallTable.CreateQuery(), cancelToken);
                    await kundeTable.PurgeAsync<Kunde>(guid + "Kunden", kundeTable.CreateQuery(), cancelToken);
                    await artikelTable.PurgeAsync<Artikel>(guid + "Artikel", artikelTable.CreateQuery(), cancelToken);
                    await belegzeilenTable.PurgeAsync<Belegzeile>(guid + "Belegzeilen", belegzeilenTable.CreateQuery(), cancelToken);
                    await mitarbeiterTable.PurgeAsync<Mitarbeiter>(guid + "Mitarbeiter", mitarbeiterTable.CreateQuery(), cancelToken);
                    await arbeitszeitenTable.PurgeAsync<Arbeitszeit>(guid + "Arbeitszeit", arbeitszeitenTable.CreateQuery(), cancelToken);
                    await belegdokumentTable.PurgeAsync<BelegDokument>(guid + "BelegDokument", belegdokumentTable.CreateQuery(), cancelToken);
                    await benutzerTable.PurgeAsync<Benutzer>(guid + "Benutzer", benutzerTable.CreateQuery(), cancelToken);
                    await taetigkeitVorlageTable.PurgeAsync<TaetigkeitVorlage>(guid + "TaetigkeitVL", taetigkeitVorlageTable.CreateQuery(), cancelToken);
                    await zulageVorlageTable.PurgeAsync<ZulageVorlage>(guid + "ZulageVL", zulageVorlageTable.CreateQuery(), cancelToken);
                    await zulageTable.PurgeAsync<Zulage>(guid + "Zulage", zulageTable.CreateQuery(), cancelToken);
                    _stammsync = true;
                    await localBelegService.DeleteData();
                }
                else
                {
                    // changed since last sync?
                    var value = (await client.InvokeApiAsync("LastBelegMove", HttpMethod.Get, null, cancelToken)).ToObject<DateTimeOffset>();
                    if (value.LocalDateTime > Settings.LastSync)
                    {
                        caller.Status = "[Belege verschieben]";
                        // All synced data except actual changes (LastMoveDate > LastSync) must be in Deleted-Log!
                        await belegTable.PurgeAsync<Beleg>(guid + "Belege", belegTable.CreateQuery(), cancelToken);
                        await belegzeilenTable.PurgeAsync<Belegzeile>(guid + "Belegzeilen", belegzeilenTable.CreateQuery(), cancelToken);
                        await arbeitszeitenTable.PurgeAsync<Arbeitszeit>(guid + "Arbeitszeit", arbeitszeitenTable.CreateQuery(), cancelToken);
                        await zulageTable.PurgeAsync<Zulage>(guid + "Zulage", zulageTable.CreateQuery(), cancelToken);
                        await belegdokumentTable.PurgeAsync<BelegDokument>(guid + "BelegDokument", belegdokumentTable.CreateQuery(), cancelToken);
                    }
                }

                // The storage token is requested at most once per sync: here when documents exist,
                // otherwise lazily in the signature step.
                SASToken token = null;
                var fileSystem = FileSystem.Current;
                var localStorage = fileSystem.LocalStorage;
                await localStorage.CreateFolderAsync("BelegDokument", CreationCollisionOption.OpenIfExists);
                ObservableCollection<BelegDokument> belegdokumente = await GetBelegDokumenteAsync();

                // With documents present, a SAS token from the backend gives a container URI, and
                // each document is handled by comparing the blob with the local file. Missing on
                // the server but present locally means upload. Missing in both shows an alert.
                // Present on the server but not locally means download. Present in both means the
                // newer side wins.
                if (belegdokumente.Count > 0)
                {
                    // token only for this time
                    caller.Status = "[Anhänge]";
                    token = await client.InvokeApiAsync<SASToken>("SASToken", HttpMethod.Get, null, cancelToken);
                    var containerClient = new BlobContainerClient(new Uri(token.Token));
                    int count = 0;

                    foreach (var b in belegdokumente)
                    {
                        caller.Status = "[Anhang " + (++count) + "/" + belegdokumente.Count + "]";
                        caller.Status2 = String.Empty;

                        // Blob names group documents by Beleg: BelegId "42" and short path "a.jpg"
                        // give "beleg-42/a.jpg". Signatures further down use the same prefix with
                        // their own file name.
                        var blobClient = containerClient.GetBlobClient("beleg-" + b.BelegId + "/" + StorageHelper.GetShortLocalBelegDokumentPath(b));
                        var serverexists = await blobClient.ExistsAsync();

                        IFile bild;
                        ExistenceCheckResult localexists = await localStorage.CheckExistsAsync(StorageHelper.GetLocalBelegDokumentPath(b));

                        // Bild hochladen
                        if (!serverexists)
                        {
                            if (localexists == ExistenceCheckResult.FileExists)
                            {
                                caller.Status2 = "Anhang hochladen ...";

                                // On UWP the local storage API takes the relative path; on other
                                // platforms the path is first combined with the storage root. The
                                // same split repeats for every file access in this loop.
                                if (Device.RuntimePlatform == "UWP")
                                {
                                    bild = await localStorage.GetFileAsync(StorageHelper.GetLocalBelegDokumentPath(b));
                                }
                                else
                                {
                                    bild = await localStorage.GetFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(b)));
                                }

                                using (var stream = await bild.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                {
                                    await blobClient.UploadAsync(stream, true, cancelToken);
                                }
                                // After an upload, the blob's LastModified is written onto the
                                // local file, so both sides carry the same time and the next
                                // sync's comparison finds nothing to do. For example, a blob
                                // stamped 10:00:05 UTC leaves the local file set to 10:00:05, and
                                // the next sync sees equal times.
                                DateTimeOffset? lastModifySynce = blobClient.GetProperties().Value.LastModified;
                                DependencyService.Get<IOpenFile>().SetFileLastModified(bild.Path, lastModifySynce.Value.UtcDateTime);
                            }
                            else
                            {
                                await ((Page)caller.Page).DisplayAlert("Die Datei wurde nicht gefunden!",
                                    "Die Datei " + StorageHelper.GetLocalBelegDokumentPath(b) + " (Beleg Id " + b.BelegId
                                    + ") wurde weder am Server, noch auf diesem Gerät gefunden!\nDamit diese Meldung nicht mehr kommt, löschen Sie bitte diesen Anhang im Beleg."
                                    + "\n\nFalls Sie diesen Beleg noch auf einem anderen Gerät bearbeiten, starten Sie bitte dort die Synchronisation.",
                                    "OK");
                            }
                        }
                        else // Bild herunterladen und änderungen synchronisieren
                        {
                            // vom Server herunterladen
                            if (localexists == ExistenceCheckResult.NotFound)
                            {
                                caller.Status2 = "Anhang herunterladen ...";
                                // The whole blob is buffered in memory. Position is reset to 0
                                // before copying because the download leaves the stream at its
                                // end, and copying from there would write an empty file.
                                MemoryStream download = new MemoryStream();
                                await blobClient.DownloadToAsync(download, cancelToken);
                                if (Device.RuntimePlatform == "UWP")
                                {
                                    bild = await localStorage.CreateFileAsync(StorageHelper.GetLocalBelegDokumentPath(b), CreationCollisionOption.ReplaceExisting);
                                }
                                else
                                {
                                    bild = await localStorage.CreateFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(b)), CreationCollisionOption.ReplaceExisting);
                                }

                                using (var stream = await bild.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                {
                                    download.Position = 0;
                                    await download.CopyToAsync(stream);
                                }
                                DateTimeOffset? lastModifySynce = blobClient.GetProperties().Value.LastModified;
                                DependencyService.Get<IOpenFile>().SetFileLastModified(bild.Path, lastModifySynce.Value.UtcDateTime);
                                // Thumbnail and preview are built in this branch, for newly
                                // downloaded attachments only.
                                await ImageHelper.CreateThumbnailAsync(bild.Name);
                                await ImageHelper.CreatePreviewAsync(bild.Name);
                            }
                            else
                            {
                                // dateien synchronisieren
                                DateTimeOffset? lastModifySynce = blobClient.GetProperties().Value.LastModified;
                                // Both sides are compared as UTC DateTime values. Each transfer
                                // copies the blob time onto the local file, so the two are equal
                                // unless one side changed since. Local 12:00 against server 11:00
                                // means upload; local 11:00 against server 12:00 means download.
                                DateTime serverModified = lastModifySynce.Value.UtcDateTime;
                                var localPath = System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(b));
                                DateTime localModified = DependencyService.Get<IOpenFile>().GetFileLastModified(localPath);
                                // wenn dateien nicht gleich alt sind (auch zeitzone beachten)
                                if (localModified != serverModified)
                                {
                                    // die neuere Datei gewinnt
                                    if (localModified > serverModified)
                                    {
                                        caller.Status2 = "Anhang aktualisieren ...";
                                        if (Device.RuntimePlatform == "UWP")
                                        {
                                            bild = await localStorage.GetFileAsync(StorageHelper.GetLocalBelegDokumentPath(b));
                                        }
                                        else
                                        {
                                            bild = await localStorage.GetFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(b)));
                                        }

                                        using (var stream = await bild.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                        {
                                            await blobClient.UploadAsync(stream, true, cancelToken);
                                        }
                                        lastModifySynce = blobClient.GetProperties().Value.LastModified;
                                        DependencyService.Get<IOpenFile>().SetFileLastModified(bild.Path, lastModifySynce.Value.UtcDateTime);
                                    }
                                    // A second independent check rather than an else; with unequal
                                    // times exactly one of the two conditions holds.
                                    if (serverModified > localModified)
                                    {
                                        caller.Status2 = "Anhang aktualisieren ...";
                                        MemoryStream download = new MemoryStream();
                                        await blobClient.DownloadToAsync(download, cancelToken);
                                        if (Device.RuntimePlatform == "UWP")
                                        {
                                            bild = await localStorage.CreateFileAsync(StorageHelper.GetLocalBelegDokumentPath(b), CreationCollisionOption.ReplaceExisting);
                                        }
                                        else
                                        {
                                            bild = await localStorage.CreateFileAsync(System.IO.Path.Combine(localStorage.Path, StorageHelper.GetLocalBelegDokumentPath(b)), CreationCollisionOption.ReplaceExisting);
                                        }

                                        using (var stream = await bild.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                        {
                                            download.Position = 0;
                                            await download.CopyToAsync(stream);
                                        }
                                        lastModifySynce = blobClient.GetProperties().Value.LastModified;
                                        DependencyService.Get<IOpenFile>().SetFileLastModified(bild.Path, lastModifySynce.Value.UtcDateTime);
                                    }
                                }
                                // if same nothing to do
                            }
                        }
                    }
                }
                caller.Status2 = String.Empty;

                // Unterschriftbilder hochladen
                if (await localStorage.CheckExistsAsync("Unterschrift") == ExistenceCheckResult.FolderExists)
                {
                    IFolder signaturesFolder = await localStorage.GetFolderAsync("Unterschrift");
                    IList<IFile> files = await signaturesFolder.GetFilesAsync();
                    foreach (IFile bild in files)
                    {
                        var belegid = StorageHelper.GetBelegIdFromUnterschriftFile(bild.Name);
                        if ((await belegTable.LookupAsync(belegid)) == null)
                        {
                            // remove Unterschrift locally if older than 30 days
                            DateTimeOffset? lastModifySynce = DependencyService.Get<IOpenFile>().GetFileLastModified(bild.Path);
                            // A file modified 31 days ago is earlier than now minus 30 days and is
                            // removed; at 29 days it stays.
                            if (lastModifySynce < DateTimeOffset.UtcNow.AddDays(-30))
                            {
                                await bild.DeleteAsync();
                            }
                        }
                        else
                        {
                            if (token == null)
                            {
                                token = await client.InvokeApiAsync<SASToken>("SASToken", HttpMethod.Get, null, cancelToken);
                            }
                            var containerClient = new BlobContainerClient(new Uri(token.Token));
                            var blobClient = containerClient.GetBlobClient("beleg-" + belegid + "/" + System.IO.Path.GetFileName(bild.Name));
                            var existsserver = await blobClient.ExistsAsync();
                            if (!existsserver)
                            {
                                caller.Status = "[Unterschriften]";
                                using (var stream = await bild.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                                {
                                    await blobClient.UploadAsync(stream, true, cancelToken);
                                }
                            }
                        }
                    }
                }

                // The locally kept list of closed Belege is rebuilt. Entries without a Beleg are
                // dropped along with old ones, matching against the store goes by Beleg.Id, and
                // the result replaces the stored JSON.
                caller.Status = "[Abgeschlossene Belege]";
                // remove abgeschlossen Belege, that are older than maxnumberofdays and set up VM for new belege
                List<DeletedBelegViewModel> oldBelege = await localBelegService.GetBelege();
                // A missing stored list is treated as empty so the filters below can run.
                if (oldBelege == null) oldBelege = new List<DeletedBelegViewModel>();
                var newBelege = (await GetBelegeAsync()).Where(x => x.Abgeschlossen == true).ToList();
                // remove all vms for status "archiviert" or "abgeschlossen" that are older than 10 weeks.
                DateTimeOffset cutOff = DateTimeOffset.UtcNow - TimeSpan.FromDays(7 * 10);
                // The cutoff lies 70 days before now: an entry closed 80 days ago is dropped,
                // while one closed 30 days ago stays. A dropped entry whose Beleg is still closed
                // in the store is recreated below as a new view model.
                oldBelege = oldBelege.Where(x => x.Beleg != null && x.Beleg.AbschlussDatum > cutOff).ToList();

                // Matching by Beleg.Id keeps an already listed Beleg from getting a second view
                // model.
                newBelege = newBelege.Where(x => oldBelege.Any(old => old.Beleg.Id == x.Id) == false).ToList();

                // create view models for new belege
                List<DeletedBelegViewModel> newBelegeVm = newBelege.Select(x => new DeletedBelegViewModel() { Beleg = x }).ToList();

                // setup vms
                foreach (var x in newBelegeVm)
                {
                    // Each new view model is set up in turn before saving; a failure here ends the
                    // whole sync in the general catch.
                    await x.SetupVm();
                }

                // add all old belege to view models
                newBelegeVm.AddRange(oldBelege);

                // save json
                await localBelegService.SaveToJson(newBelegeVm);

                caller.Status = "[Benutzerdaten]";
                // The Benutzer table is pulled on every sync, independent of the master-data
                // decision below.
                await benutzerTable.PullAsync(guid + "Benutzer", benutzerTable.CreateQuery(), cancelToken);

                caller.Status = "[Einstellungen]";
                // Server settings arrive as name/value pairs. Flag settings change only on the
                // exact strings "True" or "False", so any other value leaves the stored flag as it
                // was. Text settings are copied as they come, and unknown names are ignored.
                var mobileSettings = await client.InvokeApiAsync<List<MobileSetting>>("MobileSettings", HttpMethod.Get, null, cancelToken);
                foreach (MobileSetting setting in mobileSettings)
                {
                    // wenn was besonderes, anders setzen
                    if (setting.Name == "KeineMailKunde")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeineMailKunde = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeineMailKunde = true;
                    }
                    if (setting.Name == "ArtikelPreiseAmTablet")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.ArtikelPreiseAmTablet = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.ArtikelPreiseAmTablet = true;
                    }
                    if (setting.Name == "KeineDrivingDirections")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeineDrivingDirections = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeineDrivingDirections = true;
                    }
                    if (setting.Name == "KeineWeatherData")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeineWeatherData = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeineWeatherData = true;
                    }
                    if (setting.Name == "KeineAdresseAendern")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeineAdresseAendern = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeineAdresseAendern = true;
                    }
                    if (setting.Name == "KeinePreiseNurGesamtsumme")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeinePreiseNurGesamtsumme = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeinePreiseNurGesamtsumme = true;
                    }
                    if (setting.Name == "KeineVonBisZeitNurStunden")
                    {
                        if (setting.Value == "False") peltanix.Helpers.Settings.KeineVonBisZeitNurStunden = false;
                        if (setting.Value == "True") peltanix.Helpers.Settings.KeineVonBisZeitNurStunden = true;
                    }
                    if (setting.Name == "Dsvgotext")
                    {
                        peltanix.Helpers.Settings.DsgvoText = setting.Value;
                    }
                    if (setting.Name == "KilometerArtikelnummer")
                    {
                        peltanix.Helpers.Settings.KilometerArtikelnummer = setting.Value;
                    }
                    if (setting.Name == "Belegtypen")
                    {
                        peltanix.Helpers.Settings.Belegtypen = setting.Value;
                    }
                }
                // Without a forced master sync, the server's StammSync time decides. Converted to
                // local time, a value later than Settings.LastStammSync turns master data on; for
                // example, server 09:00 after a last master sync at 08:00. Any failure of that
                // call also turns it on.
                if (!_stammsync)
                {
                    // check if stammsync needs update
                    try
                    {
                        caller.Status = "[Stammdaten]";
                        DateTime lastStammSyncServer = (await client.InvokeApiAsync("StammSync", HttpMethod.Get, null, cancelToken)).ToObject<DateTime>();
                        lastStammSyncServer = TimeZoneInfo.ConvertTime(lastStammSyncServer, TimeZoneInfo.Local);
                        if (Settings.LastStammSync < lastStammSyncServer)
                        {
                            _stammsync = true;
                        }
                    }
                    catch (Exception)
                    {
                        // if no record in Stammsync table, then StammSync will be done!
                        // but this should not happen!
                        _stammsync = true;
                    }
                }
                // Master tables are pulled only when _stammsync is set. Their query ids keep
                // incremental state, so after a first full pull only changed rows come down.
                if (_stammsync)
                {
                    // Kunden (alle)
                    caller.Status = "[Kunden]";
                    await kundeTable.PullAsync(guid + "Kunden", kundeTable.CreateQuery(), cancelToken);

                    // Artikel (alle)
                    caller.Status = "[Artikel]";
                    await artikelTable.PullAsync(guid + "Artikel", artikelTable.CreateQuery(), cancelToken);

                    // Mitarbeiter (alle)
                    caller.Status = "[Mitarbeiter]";
                    await mitarbeiterTable.PullAsync(guid + "Mitarbeiter", mitarbeiterTable.CreateQuery(), cancelToken);

                    // Vorlagen (alle)
                    caller.Status = "[Vorlagen]";
                    await taetigkeitVorlageTable.PullAsync(guid + "TaetigkeitVL", taetigkeitVorlageTable.CreateQuery(), cancelToken);
                    await zulageVorlageTable.PullAsync(guid + "ZulageVL", zulageVorlageTable.CreateQuery(), cancelToken);
                }
                // Belegzeilen (Wer wurde zuletzt modifiziert?) - davon die Belege (implizit auch die Belege pullen!)
                caller.Status = "[Belegzeilen]";
                // Belegzeilen come first. Rows with DeletedMonteur set are then deleted locally,
                // which queues deletes. A pull on a table with pending operations pushes the queue
                // first, so the second pull sends those deletes before fetching fresh rows.
                await belegzeilenTable.PullAsync(guid + "Belegzeilen", belegzeilenTable.CreateQuery(), cancelToken);
                // nun noch alle als gelöscht markierte Belegzeilen wirklich löschen
                var toDelete = (await GetBelegzeilenAsync()).Where(x => x.DeletedMonteur == true);
                foreach (Belegzeile x in toDelete)
                {
                    await DeleteBelegzeileAsync(x);
                }

                // und dann wiedermal pullen
                await belegzeilenTable.PullAsync(guid + "Belegzeilen", belegzeilenTable.CreateQuery(), cancelToken);

                // Arbeitszeiten
                caller.Status = "[Arbeitszeiten]";
                // Arbeitszeiten, Zulagen and documents are pulled before Belege and
                // Geschaeftsfaelle. The document rows pulled here are the ones the next sync's
                // attachment step works through.
                await arbeitszeitenTable.PullAsync(guid + "Arbeitszeit", arbeitszeitenTable.CreateQuery(), cancelToken);
                await zulageTable.PullAsync(guid + "Zulage", zulageTable.CreateQuery(), cancelToken);
                // BelegDokumente
                caller.Status = "[Belegdokumente]";
                await belegdokumentTable.PullAsync(guid + "BelegDokument", belegdokumentTable.CreateQuery(), cancelToken);
                caller.Status = "[Belege]";

                await belegTable.PullAsync(guid + "Belege", belegTable.CreateQuery(), cancelToken);
                caller.Status = "[Geschäftsfälle]";
                await geschaeftsfallTable.PullAsync(guid + "GF", geschaeftsfallTable.CreateQuery(), cancelToken);



                // Attachment files are cleaned up only with master data. A file whose document id
                // has no row and whose modification time is more than 30 days back is deleted. For
                // image files the thumbnail and preview are removed first, ignoring errors because
                // either may not exist. The cached master lists are then reloaded from the freshly
                // pulled tables.
                if (_stammsync)
                {
                    // remove unused thumbnails

                    IFolder folder = await localStorage.GetFolderAsync("BelegDokument");
                    IList<IFile> files = await folder.GetFilesAsync();
                    if (files.Count > 0)
                    {
                        caller.Status2 = "Nicht mehr benötigte Anhänge löschen ...";
                    }
                    int count = 0;
                    foreach (var bild in files)
                    {
                        caller.Status = "[Anhang " + (++count) + "/" + files.Count + "]";
                        string belegDokId = StorageHelper.GetBelegDokumentIDFromFile(bild.Name);
                        var doc = await GetBelegDokumentByIdAsync(belegDokId);
                        if (doc == null)
                        {
                            // check age of file (30 Tage)
                            DateTime lastModifySynce = DependencyService.Get<IOpenFile>().GetFileLastModified(bild.Path);
                            if (lastModifySynce < DateTimeOffset.UtcNow.AddDays(-30))
                            {
                                if (StorageHelper.IsImageFile(bild.Path))
                                {
                                    try
                                    {
                                        IFile file = await localStorage.GetFileAsync(StorageHelper.GetThumbnailPath(bild.Path));
                                        await file.DeleteAsync();
                                    }
                                    catch (Exception) { }
                                    try
                                    {
                                        IFile file = await localStorage.GetFileAsync(StorageHelper.GetPreviewPath(bild.Path));
                                        await file.DeleteAsync();
                                    }
                                    catch (Exception) { }
                                }
                                await bild.DeleteAsync();
                            }
                        }
                    }
                    Artikelstamm = await artikelTable
                        .ToListAsync();
                    Taetigkeiten = await taetigkeitVorlageTable
                        .ToListAsync();
                    Mitarbeiter = await mitarbeiterTable
                        .ToListAsync();
                }
                caller.Status2 = String.Empty;
                caller.Status = "[Synchronisation abgeschlossen!]";
                // When either HasSynced or HasStammSynced is false, InitializeStammAsync reloads
                // all cached lists, including Benutzer.
                if (!Settings.HasSynced || !Settings.HasStammSynced)
                {
                    await InitializeStammAsync();
                }
                // write last sync date
                Settings.LastSync = DateTime.Now;
                // LastStammSync gets exactly the LastSync value. DbVersion is stored only here, so
                // a sync that ends early repeats the version recovery and purge the next time.
                if (_stammsync)
                {
                    Settings.LastStammSync = Settings.LastSync;
                }
                Settings.DbVersion = Constants.DbVersion;

                // send back all BelegNotifications (to the backend)
                if (client.SyncContext.PendingOperations == 0 && Settings.HasBelegNotifications)
                {
                    // Notifications are sent only once the queue is empty. BelegNotifications
                    // holds ids, each followed by '|'. "a|b|" splits into "a", "b" and an empty
                    // piece that is skipped, and after "a" is sent the string becomes "b|". A
                    // failed send shows an alert and keeps its id for the next sync.
                    caller.Status = "[Freigeben ...]";
                    string[] allNotifications = Settings.BelegNotifications.Split('|');
                    foreach (string belegId in allNotifications)
                    {
                        if (!String.IsNullOrEmpty(belegId.Trim()))
                        {
                            try
                            {
                                await NotificationHelper.SendBelegNotification(belegId, client, cancelToken);
                                Settings.BelegNotifications = Settings.BelegNotifications.Replace(belegId + "|", "");
                            }
                            catch (Exception e)
                            {
                                await ((Page)caller.Page).DisplayAlert("Fehler bei der Beleg Freigabe", "Beleg konnte nicht freigegeben werden, bitte versuchen Sie erneut zu synchronisieren: " + e.Message, "OK");
                            }
                        }
                    }
                }
                // Store last position
                try
                {
                    // The position keeps its default coordinates unless permission is granted and
                    // geolocation is both enabled and available. The fix is awaited for at most
                    // three seconds.
                    Plugin.Geolocator.Abstractions.Position currentPos = new Plugin.Geolocator.Abstractions.Position();
                    if (await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.LocationWhenInUse>() == Xamarin.Essentials.PermissionStatus.Granted) // should be already granted... because we need it on the main page...
                    {
                        if (CrossGeolocator.Current.IsGeolocationEnabled && CrossGeolocator.Current.IsGeolocationAvailable)
                        {
                            currentPos = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(3));
                        }
                    }

                    // Times go out as UTC in a fixed format. Coordinates replace a decimal comma
                    // with a dot, so a device locale printing "48,2" still sends "48.2".
                    var parameters = new Dictionary<string, string>
                {
                    {"lastSync", Settings.LastSync.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")},
                    {"lastStammSync", Settings.LastStammSync.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ")},
                    {"lastLatitude", currentPos.Latitude.ToString().Replace(',','.')},
                    {"lastLongitude", currentPos.Longitude.ToString().Replace(',','.')}
                };
                    // The log call and the position lookup share one catch, so neither can fail
                    // the sync.
                    await client.InvokeApiAsync("MobileSyncLog", HttpMethod.Get, parameters, cancelToken);
                }
                catch (Exception)
                {
                    // no log is no complete catastrophe... live goes on!
                }
            }
            catch (MobileServicePushFailedException msp)
            {
                // Are ther any failed sync errors
                if (msp.PushResult != null)
                {
                    // Push failures outside the explicit push step, such as the implicit push of a
                    // pull, are handled as in that step. A network-cancelled push ends with one
                    // alert; otherwise every error goes to ResolveConflictAsync.
                    foreach (var error in msp.PushResult.Errors)
                    {
                        if (msp.PushResult.Status == MobileServicePushStatus.CancelledByNetworkError)
                        {
                            await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(ErrorCode.CM_ERROR_NONETWORK),
                                ErrorCodes.GetErrorCodeDescription(ErrorCode.CM_ERROR_NONETWORK), "OK");
                            return;
                        }
                        await ResolveConflictAsync(error, caller);
                    }
                }
            }
            catch (HttpRequestException)
            {
                // Network errors show a message and then fall through to the timing event below,
                // unlike the general catch, which returns.
                var error = ErrorCode.CM_ERROR_NONETWORK;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");
            }
            catch (WebException)
            {
                var error = ErrorCode.CM_ERROR_NONETWORK;
                await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");
            }
            catch (RequestFailedException)
            {
                // Blob storage failures are shown only when the user has not cancelled; a
                // cancelled sync ends without an alert. The two cancellation catches that follow
                // use the same rule.
                if (!cancelToken.IsCancellationRequested)
                {
                    var error = ErrorCode.CM_ERROR_STORAGE;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");
                }

            }
            catch (TaskCanceledException)
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    var error = ErrorCode.CM_ERROR_SYNCTIMEOUT;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");

                }
            }
            catch (OperationCanceledException)
            {
                if (!cancelToken.IsCancellationRequested)
                {
                    var error = ErrorCode.CM_ERROR_SYNCTIMEOUT;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");

                }
            }
            catch (Exception thisE)
            {

                // Storage errors can arrive wrapped. An exception whose InnerException is an
                // AggregateException holding a RequestFailedException gets the storage message.
                // Anything else shows the generic message with the exception text. This branch
                // returns, so no timing event is sent.
                RequestFailedException azureE = null;
                if (thisE.InnerException is AggregateException agg)
                {
                    azureE = agg.InnerException as RequestFailedException;
                }
                if (azureE != null)
                {
                    //Storage Problem
                    var error = ErrorCode.CM_ERROR_STORAGE;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error), "OK");
                }
                else
                {
                    var error = ErrorCode.CM_ERROR_UNKNOWNERROR;
                    await ((Page)caller.Page).DisplayAlert(ErrorCodes.GetErrorCodeTitle(error), ErrorCodes.GetErrorCodeDescription(error) + ": " + thisE.Message, "OK");
                }
                return;
            }
            stopwatch.Stop();
            // The event name tells a master-data sync from a normal one. Elapsed seconds are
            // rounded to the nearest whole number, so 12.6 s is sent as "13". Analytics errors are
            // swallowed.
            try
            {
                if (!_stammsync)
                {
                    Analytics.TrackEvent("Sync Finished", new Dictionary<string, string> {
                            { "ElapsedTime", Convert.ToInt32(stopwatch.Elapsed.TotalSeconds).ToString() }
                          }
                    );
                }
                else
                {
                    Analytics.TrackEvent("StammSync Finished", new Dictionary<string, string> {
                            { "ElapsedTime", Convert.ToInt32(stopwatch.Elapsed.TotalSeconds).ToString() }
                          }
                    );
                }
            }
            catch (Exception)
            {
                // no log is no complete catastrophe... live goes on!
            }
        }

        /// <summary>
        /// Re-saves every local row of five tables. Each row has an Id, so its Save method queues
        /// an update, and SaveArbeitszeitAsync recomputes Info on the way. If a reader fails it
        /// returns null, and the foreach throws into SyncAsync's general catch.
        /// </summary>
        private async Task TryRecoverChanges()
        {

            foreach (var x in await GetBelegeAsync()) await SaveBelegAsync(x);
            foreach (var x in await GetBelegzeilenAsync()) await SaveBelegzeileAsync(x);
            foreach (var x in await GetArbeitszeitenAsync()) await SaveArbeitszeitAsync(x);
            foreach (var x in await GetZulagenAsync()) await SaveZulageAsync(x);
            foreach (var x in await GetBelegDokumenteAsync()) await SaveBelegDokumentAsync(x);
        }

        /// <summary>
        /// Decides each failed push operation. 410 Gone discards the local change after an alert.
        /// An update that the server answered with its current row is handled per table. Any other
        /// failed operation is shown and discarded, which removes the local item.
        /// </summary>
        public async Task ResolveConflictAsync(MobileServiceTableOperationError error, SyncViewModel caller)
        {
            if (error.Status == System.Net.HttpStatusCode.Gone)
            {
                string Message = "Beleg wurde verschoben";
                string Detail = "Sie haben Änderungen in einem Beleg vorgenommen, der auf einen anderen Benutzer verschoben wurde, diese Änderungen werden verworfen:\n" + error.TableName;

                await ((Page)caller.Page).DisplayAlert(Message, Detail, "OK");
                await error.CancelAndDiscardItemAsync();
            }
            else
            {
                if (error.OperationKind == MobileServiceTableOperationKind.Update && error.Result != null)
                {

                    // Collects the differing fields for the alert text. Names match
                    // case-insensitively, and null values and the version field are skipped. Each
                    // difference becomes one line such as "Menge Wert Lokal: 2, Wert Server: 3".
                    string items = "";
                    List<JProperty> item = error.Item.Properties().ToList();
                    List<JProperty> res = error.Result.Properties().ToList();
                    foreach (JProperty localprop in item)
                    {
                        JProperty serverprop = res.Where(p => p.Name.ToLower() == localprop.Name.ToLower()).FirstOrDefault();
                        if (serverprop != null && localprop.Value != null && serverprop.Value != null && localprop.Value.ToString() != serverprop.Value.ToString() && localprop.Name.ToLower() != "version")
                        {
                            items += localprop.Name + " Wert Lokal: " + localprop.Value.ToString() + ", Wert Server: " + serverprop.Value.ToString() + "\n";
                        }
                    }

                    // The local item is read with the key "Imported" and the server result with
                    // "imported". On Arbeitszeit, a local False against a server True shows the
                    // alert, and the server row then replaces the local change.
                    var localImported = error.Item.GetValue("Imported");
                    var serverImported = error.Result.GetValue("imported");

                    if (error.TableName == "Arbeitszeit" && localImported != null && localImported.ToString() == "False" && serverImported != null && serverImported.ToString() == "True")
                    {
                        string Message = "Bereits importierte Arbeitszeit wurde verändert";
                        string Detail = "Sie haben eine Arbeitszeit verändert, die bereits in der Zentrale importiert wurde, Ihre Änderungen werden verworfen:\n\n";
                        Detail += error.TableName + ": " + error.Item.GetValue("id").ToString() + "\n";
                        Detail += error.Item.GetValue("Bezeichnung").ToString() + "\n";
                        Detail += items;
                        Detail += "\nBitte starten Sie die Synchronisation erneut!";
                        await ((Page)caller.Page).DisplayAlert(Message, Detail, "OK");
                        // changes in backend / for this azeit? especially imported flag must not set to false anymore.
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }
                    else if (error.TableName == "Beleg")
                    {

                        // For Beleg conflicts the server row wins in three cases: the server has
                        // the Beleg closed (its pending notification is then dropped), the server
                        // row has no Id, or the row is assigned to a Benutzer other than the
                        // current one. Otherwise the local values stay, Termindatum, Belegstatus
                        // and Version are taken from the server, and the operation is queued
                        // again.
                        Beleg serverItem = error.Result.ToObject<Beleg>();
                        Beleg localItem = error.Item.ToObject<Beleg>();

                        if (serverItem.Abgeschlossen == true)
                        {
                            await error.CancelAndUpdateItemAsync(error.Result);
                            if (Settings.BelegNotifications.Contains(localItem.Id + "|"))
                            {
                                Settings.BelegNotifications = Settings.BelegNotifications.Replace(localItem.Id + "|", "");
                            }
                        }
                        else if (serverItem.Id == null)
                        {
                            await error.CancelAndUpdateItemAsync(error.Result);
                        }
                        else
                        {
                            bool move = false;
                            if (!String.IsNullOrEmpty(serverItem.BenutzerId))
                            {
                                // An empty server BenutzerId never counts as a move.
                                move = (serverItem.BenutzerId != (await GetBenutzerAsync()).Id);
                            }
                            if (move)
                            {
                                await error.CancelAndUpdateItemAsync(error.Result);
                            }
                            else
                            {
                                // eigene eventuell am Server gemergte Änderungen zurückholen
                                localItem.Termindatum = serverItem.Termindatum;
                                localItem.Belegstatus = serverItem.Belegstatus;
                                // Adopting the server Version lets the re-queued update pass the
                                // server's version check on the next push instead of conflicting
                                // again.
                                localItem.Version = serverItem.Version;

                                // Änderungen vom Server rückschreiben
                                await error.UpdateOperationAsync(JObject.FromObject(localItem));
                            }
                        }
                    }
                    else
                    {

                        // Other tables always take the server row. The alert is skipped while the
                        // stored database version differs, which holds during the recovery push
                        // after a version change, since DbVersion is written only at the end of a
                        // completed sync.
                        if (Settings.DbVersion == Constants.DbVersion)
                        {
                            string Message = "Ein Datensatz wurde am Server geändert";
                            string Detail = "Vermutlich wurde der betroffene Beleg auf einen anderen Benutzer verschoben, Ihre Änderungen werden verworfen:\n\n";
                            Detail += error.TableName + ": " + error.Item.GetValue("id").ToString() + "\n";
                            Detail += items;
                            Detail += "\nBitte starten Sie die Synchronisation erneut!";
                            await ((Page)caller.Page).DisplayAlert(Message, Detail, "OK");
                        }
                        await error.CancelAndUpdateItemAsync(error.Result);
                    }



                }
                else
                {
                    // Reached for failed inserts and deletes, and for updates that came back
                    // without a server row.
                    string Message = "Synchronisierungsfehler!";
                    string Detail = "Ein Datensatz konnte nicht am Server gespeichert werden und wird aus der lokalen Datenbank gelöscht:\n" + error.Status;
                    await ((Page)caller.Page).DisplayAlert(Message, Detail, "OK");
                    await error.CancelAndDiscardItemAsync();
                }
            }
        }
    }
}
