/*
 * Runs the program's sync against a local backend and checks both sides afterwards. Store and
 * BackendStore read and change the server rows directly, while Cloud reads the device's data
 * through the ICloudService the program registered. Each test starts the app, which already syncs
 * once, then changes data on the device, the server or both, calls SyncAsync and compares the
 * results. The cases cover conflicts, an attachment reaching a second device, close notifications,
 * an unknown account and lost connectivity. Environment variables set here steer the sign-in user,
 * the camera image and the offline state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PCLStorage;
using peltanix.Helpers;
using peltanix.Views;
using Server;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace peltanix.Tests
{
    /// <summary>
    /// The sync as the program runs it ("Synchronisieren" → SyncViewModel → PeltanixManager.SyncAsync)
    /// against the backend replacement and Azurite.
    /// </summary>
    public class SyncTests : RunningProgram
    {
        /// <summary>
        /// Resolved again on every access, so it gives whatever is registered in the current
        /// program run.
        /// </summary>
        private static ICloudService Cloud => ServiceLocator.Instance.Resolve<ICloudService>();

        /// <summary>
        /// Changes the subject and saves it on the main loop, as the order page would.
        /// </summary>
        private static Task EditBelegAsync(BelegViewModel beleg, string betreff)
        {
            return OnMainLoop(async () =>
            {
                beleg.Betreff = betreff;
                await beleg.SaveBelegExecute();
            });
        }

        /// <summary>
        /// Returns null once the order is no longer listed on the device, which the conflict test
        /// relies on.
        /// </summary>
        private BelegViewModel Beleg(string id) => Main.BelegListe.SingleOrDefault(b => b.Id == id);

        [Fact]
        public async Task FirstSync_FillsTheStoreAndSetsLastSync()
        {
            await StartAsync();

            Assert.True(Settings.HasSynced && Settings.HasStammSynced);
            // A LastSync within a minute of now shows that this run's start set it.
            Assert.True(DateTime.Now - Settings.LastSync < TimeSpan.FromMinutes(1));
            Assert.Equal(5, Main.BelegListe.Count);
            Assert.Equal(4, (await OnMainLoop(() => Cloud.GetArbeitszeitenAsync())).Count);
            Assert.Equal(8, Cloud.Artikelstamm.Count);
            Assert.Equal("Thomas Gruber", Main.CurrentUserName);
            Assert.Equal("KM", Settings.KilometerArtikelnummer);
        }

        [Fact]
        public async Task UnknownAccount_IsSignedIn_EachSyncEndsAskingNoValidUserOnceWithNoOrders()
        {
            // No user row matches this object id. The variable stays set for the rest of this
            // test's program run.
            Environment.SetEnvironmentVariable("PELTANIX_USER_OID", "33333333-3333-3333-3333-333333333333");
            // Uses its own start condition, main page shown and idle, instead of StartAsync's
            // default.
            await StartAsync(started: () => Main.HasAppeared && !Main.IsBusy);
            Assert.True(Settings.HasSynced && Settings.HasStammSynced);
            // Counts the warnings asked so far, so the next sync can be shown to add exactly one.
            int asked = HeadlessPlatform.Questions.Count(q => q.Title == "Kein gültiger Benutzer!");

            await SyncAsync();

            Assert.Equal(asked + 1, HeadlessPlatform.Questions.Count(q => q.Title == "Kein gültiger Benutzer!"));
            Assert.Empty(Main.BelegListe);
            // Neither the list nor the device's data holds orders for this account.
            Assert.Empty(await OnMainLoop(() => Cloud.GetBelegeAsync()));
            // The article catalogue still comes down, with the same eight articles as for a known
            // user.
            Assert.Equal(8, Cloud.Artikelstamm.Count);
        }

        [Fact]
        public async Task NextSync_PushesTheDevicesChangesAndPullsTheServers()
        {
            await StartAsync();
            // Kept to show that the sync moves LastSync forward.
            var lastSync = Settings.LastSync;
            await EditBelegAsync(Beleg("beleg-heute"), "vom Gerät");
            // A time entry that exists only on the device until the sync pushes it.
            var neu = new Arbeitszeit { MitarbeiterId = "ma-1", Notiz = "neu am Gerät", Von = DateTime.Today.AddHours(7), Bis = DateTime.Today.AddHours(8) };
            await OnMainLoop(() => Cloud.SaveArbeitszeitAsync(neu));
            // Changes made on the server side, which the device can only learn through the pull.
            Store.Update("Beleg", "beleg-woche", "Betreff", "vom Büro");
            Store.Update("Artikel", "art-1", "Bezeichnung1", "vom Büro");

            await SyncAsync();

            // Server rows are read back by their lower-case field names.
            Assert.Equal("vom Gerät", BackendStore.Str(Store.Get("Beleg", "beleg-heute"), "betreff"));
            Assert.Equal("neu am Gerät", BackendStore.Str(Store.Get("Arbeitszeit", neu.Id), "notiz"));
            Assert.Equal("vom Büro", Beleg("beleg-woche").Betreff);
            Assert.Equal("vom Büro", Cloud.Artikelstamm.Single(a => a.Id == "art-1").Bezeichnung1);
            Assert.True(Settings.LastSync > lastSync);
        }

        [Fact]
        public async Task Conflicts_ImportedTimeAndClosedOrderKeepTheServersState_MovedOrdersLeaveTheDevice()
        {
            await StartAsync();
            await OnMainLoop(async () =>
            {
                // Edits this time entry on the device before the server marks it as imported.
                var zeit = (await Cloud.GetArbeitszeitenAsync()).Single(a => a.Id == "az-heute-1");
                zeit.Notiz = "vom Gerät";
                await Cloud.SaveArbeitszeitAsync(zeit);
            });
            await EditBelegAsync(Beleg("beleg-heute"), "vom Gerät");
            await EditBelegAsync(Beleg("beleg-woche"), "vom Gerät");
            // Server-side changes that conflict with the device's edits: the time entry becomes
            // imported, one order is closed, and two orders move to another user.
            Store.Update("Arbeitszeit", "az-heute-1", "Imported", true);
            Store.Update("Beleg", "beleg-heute", "Abgeschlossen", true);
            Store.Update("Beleg", "beleg-woche", "BenutzerId", "benutzer-2");
            Store.Update("Beleg", "beleg-spaeter", "BenutzerId", "benutzer-2");

            await SyncAsync();

            var titles = HeadlessPlatform.Questions.Select(q => q.Title).ToList();
            // Exactly one question is asked for the imported entry, listing each differing field
            // with its local and server value.
            var importiert = HeadlessPlatform.Questions.Single(q => q.Title == "Bereits importierte Arbeitszeit wurde verändert");
            Assert.Contains("Notiz Wert Lokal: vom Gerät, Wert Server: Anfahrt Gleisdorf", importiert.Message);
            // Bookkeeping fields such as createdAt are left out of that list.
            Assert.DoesNotContain("createdAt", importiert.Message);
            Assert.Contains("Beleg wurde verschoben", titles);
            // The conflicts are reported as questions, not as a sync error.
            Assert.DoesNotContain("Synchronisierungsfehler!", titles);
            // The server keeps its own values for the imported entry and the closed order, and the
            // device's subject edits are not pushed.
            Assert.Equal("Anfahrt Gleisdorf", BackendStore.Str(Store.Get("Arbeitszeit", "az-heute-1"), "notiz"));
            Assert.Equal("true", BackendStore.Str(Store.Get("Beleg", "beleg-heute"), "abgeschlossen"));
            Assert.NotEqual("vom Gerät", BackendStore.Str(Store.Get("Beleg", "beleg-heute"), "betreff"));
            Assert.NotEqual("vom Gerät", BackendStore.Str(Store.Get("Beleg", "beleg-woche"), "betreff"));
            // The device takes over the server's imported flag and closed state.
            Assert.True((await OnMainLoop(() => Cloud.GetArbeitszeitenAsync())).Single(a => a.Id == "az-heute-1").Imported);
            Assert.True(Beleg("beleg-heute").Abgeschlossen);
            // Orders moved to another user leave the device list, including beleg-spaeter, which
            // was not edited locally.
            Assert.Null(Beleg("beleg-woche"));
            Assert.Null(Beleg("beleg-spaeter"));
        }

        [Fact]
        public async Task Attachment_GoesUpAndComesDownOnAnotherDevice()
        {
            await StartAsync();
            // A small orange PNG in the test data folder serves as the camera picture.
            var foto = Path.Combine(DataFolder, "foto.png");
            using (var bitmap = new SKBitmap(40, 30))
            {
                bitmap.Erase(SKColors.Orange);
                File.WriteAllBytes(foto, bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            var beleg = Beleg("beleg-heute");
            // Makes the program's camera return this file. It is cleared right after so that later
            // photos are not affected.
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", foto);
            await OnMainLoop(() => beleg.TakeFoto.Execute(null));
            // Waits until the photo is attached and the order is idle again.
            await WaitFor(() => beleg.Bilder.Count == 1 && !beleg.IsBusy);
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", null);
            var dokument = beleg.Bilder[0].BelegDokument;

            await SyncAsync();
            // The first sync on the other device pulls the document's row, the next one its file.
            await StartOnNewDeviceAsync();
            await SyncAsync();

            var datei = Path.Combine(FileSystem.Current.LocalStorage.Path, StorageHelper.GetLocalBelegDokumentPath(dokument));
            // The file must match byte for byte, so it arrives unchanged.
            Assert.Equal(File.ReadAllBytes(foto), File.ReadAllBytes(datei));
            // The second device also builds a thumbnail from the downloaded file.
            Assert.True(File.Exists(StorageHelper.GetFullLocalBelegDokumentThumbnailPath(dokument)));
        }

        [Fact]
        public async Task ClosedOrder_NotificationIsSentOnceThenCleared()
        {
            await StartAsync();
            await OnMainLoop(() => Beleg("beleg-naechste").BelegAbschluss.Execute(null));
            await WaitFor(() => TopPage() is BelegSignaturePage);
            var abschluss = (BelegAbschlussViewModel)TopPage().BindingContext;
            // The answers are queued in the order the program is expected to ask: confirm closing,
            // then choose to synchronise.
            HeadlessPlatform.Answers.Enqueue("Abschließen");
            HeadlessPlatform.Answers.Enqueue("Synchronisieren");

            // Closing leads into the first sync. A second, plain sync follows to show the
            // notification is not sent again.
            await SyncAsync(() => abschluss.BelegFertigstellen.Execute(null));
            await SyncAsync();

            // Across both syncs the server recorded exactly one notification, for this order.
            Assert.Equal(new[] { "beleg-naechste" }, Store.NotifiedIds());
            // The list of pending notifications is emptied once they are sent.
            Assert.Equal("", Settings.BelegNotifications);
            Assert.Equal("true", BackendStore.Str(Store.Get("Beleg", "beleg-naechste"), "abgeschlossen"));
            // The closed order moves to the deleted list and keeps its rendered content.
            var archiviert = Main.DeletedBelegListe.Single(b => b.Id == "beleg-naechste");
            Assert.Contains("Lieferung Armaturen Backstube", archiviert.HtmlString);
        }

        [Fact]
        public async Task FirstStart_WithTheServerUnreachable_AsksNoNetworkAndLeavesTheSync()
        {
            // The backend is started and then stopped before the app starts, so the first sign-in
            // cannot reach it.
            await StartBackendAsync();
            await Backend.StopAsync();
            await StartAppAsync("Tablet", () => Main.HasAppeared && !Main.IsBusy);

            // The sign-in is not retried on and on: the count of questions settles.
            int Gefragt() => HeadlessPlatform.Questions.Count(q => q.Title == ErrorCodes.GetErrorCodeTitle(ErrorCodes.ErrorCode.CM_ERROR_NONETWORK));
            // The one-second pauses give repeated sign-in attempts time to show up as a growing
            // count.
            await Task.Delay(1000);
            int gefragt = Gefragt();
            await Task.Delay(1000);
            Assert.Equal(gefragt, Gefragt());
            // Sign-in never completed.
            Assert.False(Settings.HasAuthenticated);
        }

        [Fact]
        public async Task Sync_OfflineOrWithTheServerUnreachable_ShowsTheNoNetworkError()
        {
            await StartAsync();
            var lastSync = Settings.LastSync;
            var keineVerbindung = ErrorCodes.GetErrorCodeTitle(ErrorCodes.ErrorCode.CM_ERROR_NONETWORK);

            // First the device reports itself offline, and later the server is really stopped.
            // Each case asks the no-network question once.
            Environment.SetEnvironmentVariable("PELTANIX_OFFLINE", "1");
            await SyncAsync();
            Environment.SetEnvironmentVariable("PELTANIX_OFFLINE", null);
            Assert.Single(HeadlessPlatform.Questions, q => q.Title == keineVerbindung);

            await Backend.StopAsync();
            await SyncAsync();
            Assert.Equal(2, HeadlessPlatform.Questions.Count(q => q.Title == keineVerbindung));
            // Neither failed sync moves LastSync.
            Assert.Equal(lastSync, Settings.LastSync);
        }
    }
}
