/*
 * Drives the running app through taps on the order list, the order page and the order header, each
 * test starting the app against the freshly seeded local backend through StartAsync. Every tap
 * runs on the main loop, and most checks poll with WaitFor until the UI has caught up, because the
 * commands finish asynchronously. Dialogs are answered by queuing answers in
 * HeadlessPlatform.Answers before the tap, and what was asked is read back from
 * HeadlessPlatform.Questions. Changes are checked in the backend's store after SyncAsync has
 * pushed them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using peltanix.Views;
using Server;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace peltanix.Tests
{
    // The jobs of the order list and the order header, and the barcode scan, as a tap runs them.
    public class OrderListTests : RunningProgram
    {
        [Fact]
        public async Task TheListShowsTheWeatherAtTheDeliveryAddress()
        {
            await StartAsync();
            var heute = Beleg("beleg-heute");
            // Weather comes from the host in PELTANIX_WEATHER_HOST, which RunningProgram points at
            // the local backend; the tap on ShowWeather must then raise a dialog titled with the
            // delivery address.
            await WaitFor(() => heute.Temperature == "19 °C" && heute.WeatherIcon.EndsWith("/01d.png"));
            await OnMainLoop(() => heute.ShowWeather.Execute(heute));
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title == "Wetter 8200 Gleisdorf" && q.Message.StartsWith("Klarer Himmel\n19 °C")));
        }

        [Fact]
        public async Task TheDrivingDistanceIsShownAndBilledAsKilometres()
        {
            await StartAsync();
            var heute = Beleg("beleg-heute");
            // Graz to Gleisdorf: 21 km as the crow flies.
            await WaitFor(() => heute.DrivingDistance > 21000 && heute.DrivingDistance < 35000 && heute.DrivingDirections != null);
            // The text is the distance in kilometres with one decimal, for example "27.3 km", or
            // "27,3 km" where the culture uses a comma.
            Assert.Matches(@"^\d\d[.,]\d km$", heute.DrivingDirections);
            await OpenAsync(heute);
            await OnMainLoop(() => heute.AddAnfahrtKm.Execute(null));
            await WaitFor(() => heute.Belegzeilen.Count == 4);
            // The fourth order line is the KM article, its quantity the metres divided by 1000 and
            // rounded to one decimal: 27345 m gives 27.3.
            Assert.Equal(("KM", Math.Round(heute.DrivingDistance / 1000.0, 1)), (heute.Belegzeilen[3].Artikelnummer, heute.Belegzeilen[3].Menge));

            // Back on the list the distance follows the position, and the row hears of it on the UI thread.
            var offMainLoop = false;
            // Records whether DrivingDirections ever changes while off the UI thread.
            heute.PropertyChanged += (s, e) => offMainLoop |= e.PropertyName == nameof(heute.DrivingDirections) && Device.IsInvokeRequired;
            // Moving the device to a position where the distance comes out as 0 lets the test see
            // the value recomputed on return to the list.
            Environment.SetEnvironmentVariable("PELTANIX_POSITION", "47.1039,15.7083");
            await BackAsync();
            await WaitFor(() => heute.DrivingDistance == 0 && heute.DrivingDirections.StartsWith("0"));
            Assert.False(offMainLoop);
        }

        [Fact]
        public async Task RouteAndCallReachTheCustomerOrSayWhatIsMissing()
        {
            await StartAsync();
            var heute = Beleg("beleg-heute");
            // Console.Out is swapped for a synchronized writer so the dialer and maps output the
            // platform prints can be read back, even when written from another thread.
            var (console, printed) = (Console.Out, new StringWriter());
            Console.SetOut(TextWriter.Synchronized(printed));
            try
            {
                // Queued before the tap so the call command's question is answered with this
                // number.
                HeadlessPlatform.Answers.Enqueue("+43 664 1234567");
                await OnMainLoop(() => { heute.NavigateToKunde.Execute(heute); heute.CallKunde.Execute(heute); });
                await WaitFor(() => printed.ToString().Contains("PhoneDialer: call +43 664 1234567"));
                Assert.Contains("ExternalMaps: navigate to Maier, Hauptplatz 12, 8200 Gleisdorf, Österreich", printed.ToString());
            }
            finally
            {
                // Restored in finally so later tests write to the real console even if a wait
                // times out.
                Console.SetOut(console);
            }

            // An order with only id, user and type has no address and no phone, so both commands
            // must report what is missing; SyncAsync brings it into the list.
            Store.Insert("Beleg", new JsonObject { ["id"] = "beleg-leer", ["BenutzerId"] = "benutzer-1", ["Belegart"] = "AUFTR" });
            await SyncAsync();
            var leer = Beleg("beleg-leer");
            await OnMainLoop(() => { leer.NavigateToKunde.Execute(leer); leer.CallKunde.Execute(leer); });
            // TakeLast(2) checks both dialogs and their order: the address one from the route
            // command first, then the phone one.
            await WaitFor(() => HeadlessPlatform.Questions.TakeLast(2).Select(q => q.Title).SequenceEqual(new[] { "Die Adresse kann nicht gefunden werden", "Keine Telefon gefunden" }));
        }

        [Fact]
        public async Task ANewOrderOfTheChosenTypeIsSavedAndOpened()
        {
            await StartAsync();
            // Answers the order-type question that NewBeleg asks before the header form opens.
            HeadlessPlatform.Answers.Enqueue("Lieferschein");
            var neu = await ShowAsync<EditCreateBelegViewModel>(() => Main.NewBeleg.Execute(null));
            await OnMainLoop(() => { neu.Beleg.Betreff = "Ersatzteile liefern"; neu.Save.Execute(null); });
            // Saving opens the new order, so the top page is then bound to it.
            await WaitFor(() => TopPage().BindingContext == neu.Beleg && !Main.IsBusy);
            Assert.Contains(neu.Beleg, Main.BelegListe);

            await BackAsync();
            // Syncing pushes the order to the backend, where the chosen type is stored as Belegart
            // LIEFS and Belegtyp Lieferschein, with KeinePreise set to true.
            await SyncAsync();
            Assert.Equal(new[] { "Ersatzteile liefern", "LIEFS", "Lieferschein", "true", "benutzer-1" },
                Saved("Beleg", neu.Beleg.Id, "Betreff", "Belegart", "Belegtyp", "KeinePreise", "BenutzerId"));
        }

        [Fact]
        public async Task ADuplicateTakesTheCustomerAndOnlyOwnOrdersAreDeletedAfterAsking()
        {
            await StartAsync();
            var ohne = Beleg("beleg-ohne");
            // Answers the question that Duplicate asks with the duplicate choice.
            HeadlessPlatform.Answers.Enqueue("Duplizieren");
            var kopie = await ShowAsync<EditCreateBelegViewModel>(() => Main.Duplicate.Execute(ohne));
            await OnMainLoop(() => kopie.Save.Execute(null));
            await WaitFor(() => TopPage().BindingContext == kopie.Beleg && !Main.IsBusy);
            // The copy gets " (Kopie)" appended to the Betreff and keeps the customer, delivery
            // phone and business case.
            Assert.Equal(("Tropfender Wasserhahn Top 3 (Kopie)", "kunde-3", "+43 660 7654321", "GF-2024-017"),
                (kopie.Beleg.Betreff, kopie.Beleg.KundeId, kopie.Beleg.LiefTel, kopie.Beleg.GeschaeftsfallId));
            await BackAsync();

            // Delete must refuse beleg-heute, while beleg-ohne can be deleted after confirming.
            Assert.False(Main.Delete.CanExecute(Beleg("beleg-heute")));
            await OnMainLoop(() => Main.Delete.Execute(ohne));
            // With no answer queued, the confirmation is answered "Beibehalten"; the next attempt
            // queues "Löschen".
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title == "Beleg löschen" && q.Answer == "Beibehalten"));
            HeadlessPlatform.Answers.Enqueue("Löschen");
            await OnMainLoop(() => Main.Delete.Execute(ohne));
            await WaitFor(() => !Main.BelegListe.Contains(ohne));
            await SyncAsync();
            // In the backend the record is still there, only marked deleted, which IsDeleted
            // reads.
            Assert.True(BackendStore.IsDeleted(Store.Get("Beleg", "beleg-ohne")));
            Assert.DoesNotContain(Main.BelegListe, b => b.Id == "beleg-ohne");
        }

        [Fact]
        public async Task TheHeaderTakesAnotherCustomerBusinessCaseAndAppointmentOrIsRestored()
        {
            await StartAsync();
            var ohne = Beleg("beleg-ohne");
            await OpenAsync(ohne);
            var kopf = await ShowAsync<EditCreateBelegViewModel>(() => ohne.EditBelegkopf.Execute(null));
            // Betreff is changed before picking the customer, so the final check also shows that
            // the customer choice keeps other header edits.
            var kunden = await ShowAsync<KundenListeViewModel>(() => { kopf.Beleg.Betreff = "Wasserhahn getauscht"; kopf.SelectKunde.Execute(null); });
            await WaitFor(() => kunden.Kunden.Count == 4);
            // Customer number 10004 is saved as kunde-4, and its address becomes the order's
            // ReAdr1, as the synced values below show.
            await OnMainLoop(() => { kunden.SelectedKunde = kunden.Kunden.Single(k => k.Nr == 10004); kunden.Save.Execute(null); });
            var faelle = await ShowAsync<GeschaeftsfallListeViewModel>(() => kopf.SelectGeschaeftsfall.Execute(null));
            await WaitFor(() => faelle.Geschaeftsfaelle.Count == 2);
            // Searching "gleisdorf" narrows the two business cases; saving takes the matching one,
            // which the backend then holds as GF-2024-023.
            await OnMainLoop(() => { faelle.SearchText = "gleisdorf"; faelle.Save.Execute(null); });
            await OnMainLoop(() => kopf.Save.Execute(null));
            await WaitFor(() => TopPage() is BelegPage && !kopf.IsBusy);
            await BackAsync();
            await SyncAsync();
            Assert.Equal(new[] { "Wasserhahn getauscht", "kunde-4", "Kärntner Straße 21", "GF-2024-023" },
                Saved("Beleg", "beleg-ohne", "Betreff", "KundeId", "ReAdr1", "GeschaeftsfallId"));
            // The work times follow the business case.
            Assert.Equal(new[] { "GF-2024-023" }, Saved("Arbeitszeit", "az-ohne-1", "GeschaeftsfallId"));

            // An appointment without an end ends two hours after its start; a discarded edit is undone.
            var naechste = Beleg("beleg-naechste");
            await OpenAsync(naechste);
            kopf = await ShowAsync<EditCreateBelegViewModel>(() => naechste.EditBelegkopf.Execute(null));
            var termin = await ShowAsync<EditDatumViewModel>(() => kopf.EditTermin.Execute(null));
            // Saved without touching anything, so the end checked below follows from the start
            // alone.
            await OnMainLoop(() => termin.Save.Execute(null));
            await WaitFor(() => TopPage().BindingContext == kopf);
            Assert.Equal(naechste.Termindatum.Value.AddHours(2), naechste.TermindatumEnde);
            HeadlessPlatform.Answers.Enqueue("Verwerfen");
            // The back button on an edited header asks what to do; the queued "Verwerfen"
            // discards, so naechste keeps its stored Betreff.
            await OnMainLoop(() => { kopf.Beleg.Betreff = "verworfen"; App.MainPage.SendBackButtonPressed(); });
            await WaitFor(() => TopPage() is BelegPage);
            Assert.Equal("Lieferung Armaturen Backstube", naechste.Betreff);
        }

        [Fact]
        public async Task ScanningAnEanFindsItsArticle()
        {
            await StartAsync();
            var heute = Beleg("beleg-heute");
            await OpenAsync(heute);
            // The scanner needs a camera: the camera stand-in has one when it has an image.
            var kamera = Path.Combine(DataFolder, "kamera.png");
            File.WriteAllBytes(kamera, new byte[1]);
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", kamera);
            // The code the scanner returns, which the article search resolves to exactly one
            // article.
            Environment.SetEnvironmentVariable("PELTANIX_SCAN_CODE", "9001234567890");
            await OnMainLoop(() => heute.Suche.Scan.Execute(null));
            await WaitFor(() => TopPage() is ArtikelListe && heute.Suche.Artikel.Count == 1);
            // Environment variables are process-wide, so they are cleared for the tests that
            // follow.
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", null);
            Environment.SetEnvironmentVariable("PELTANIX_SCAN_CODE", null);
            Assert.Equal("art-2", heute.Suche.SelectedArtikel.Artikel.Id);
        }

        /// <summary>
        /// Finds the list row for a seeded order id; throws if it is missing or present twice.
        /// </summary>
        private BelegViewModel Beleg(string id) => Main.BelegListe.Single(b => b.Id == id);

        /// <summary>
        /// Reads the named fields of a backend record as strings, in the order given, so one array
        /// comparison covers them all.
        /// </summary>
        private string[] Saved(string table, string id, params string[] fields) => fields.Select(f => BackendStore.Str(Store.Get(table, id), f)).ToArray();

        private async Task OpenAsync(BelegViewModel beleg)
        {
            // A tap selects the list item; its ItemSelected behaviour runs SelectBeleg.
            await OnMainLoop(() => Main.SelectedBeleg = beleg);
            await WaitFor(() => TopPage() is BelegPage && !Main.IsBusy);
        }

        /// <summary>
        /// Runs a tap and returns the view model of the page it brings on top; times out after
        /// WaitFor's 30 seconds if no page bound to a T appears.
        /// </summary>
        private async Task<T> ShowAsync<T>(Action tap)
        {
            await OnMainLoop(tap);
            await WaitFor(() => TopPage().BindingContext is T);
            // The binding context is read again through the Task overload of OnMainLoop, so the
            // value is taken on the main loop.
            return (T)await OnMainLoop(() => Task.FromResult(TopPage().BindingContext));
        }

        /// <summary>
        /// Pops one page and waits for StartPage, so it suits callers with exactly one page above
        /// the list.
        /// </summary>
        private async Task BackAsync()
        {
            await OnMainLoop(() => TopPage().Navigation.PopAsync());
            await WaitFor(() => TopPage() is StartPage);
        }
    }
}
