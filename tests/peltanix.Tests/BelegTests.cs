/*
 * Drives the order screens end to end. Each test starts the program, then runs every command and
 * property change through OnMainLoop, so they execute on the loop thread the view models expect.
 * WaitFor then polls until the pages and view models settle. Most tests go back to the start page
 * and reopen the order, which makes their asserts check what was stored rather than what is still
 * in memory. Each test starts from the fixed data set, so the IDs, counts and prices below come
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using peltanix.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace peltanix.Tests
{
    /// <summary>
    /// The order jobs through the order view models as the running program joins them.
    /// </summary>
    public class BelegTests : RunningProgram
    {
        [Fact]
        public async Task AnOrderLoadsItsLinesTimesAndThePhotoTakenOnIt()
        {
            await StartAsync();
            var beleg = await OpenAsync("beleg-heute");
            // The order is expected to open with three lines in this order and two recorded work
            // times.
            Assert.Equal(new[] { "bz-heute-1", "bz-heute-2", "bz-heute-3" }, beleg.Belegzeilen.Select(z => z.Id));
            Assert.Equal(2, beleg.Arbeitszeiten.Count);
            Assert.Empty(beleg.Bilder);

            // A 4x3 PNG is written into the per-test data folder for TakeFoto to pick up through
            // PELTANIX_CAMERA_IMAGE.
            var image = System.IO.Path.Combine(DataFolder, "foto.png");
            using (var file = File.Create(image))
                Bitmap.CreateBitmap(4, 3, Bitmap.Config.Argb8888).Compress(Bitmap.CompressFormat.Png, 100, file);
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", image);
            await OnMainLoop(() => beleg.TakeFoto.Execute(null));
            // Waiting for IsBusy as well makes sure the photo has been stored, not just added to
            // the list, before the order is left.
            await WaitFor(() => beleg.Bilder.Count == 1 && !beleg.IsBusy);
            // Environment variables are process-wide, and the tests run one after another, so the
            // variable is cleared to keep later tests from seeing the image.
            Environment.SetEnvironmentVariable("PELTANIX_CAMERA_IMAGE", null);

            await BackAsync();
            await OpenAsync("beleg-heute");
            var foto = Assert.Single(beleg.Bilder);
            Assert.Equal("beleg-heute", foto.BelegId);
            Assert.True(File.Exists(foto.ThumbnailSource));
        }

        [Fact]
        public async Task TickedCatalogueArticlesBecomeLinesInTheTotalsAndTheSummary()
        {
            await StartAsync();
            var beleg = await OpenAsync("beleg-heute");
            var netto = beleg.GesamtVKN;

            var suche = beleg.Suche;
            await OnMainLoop(() => { suche.SearchText = "kupfer"; suche.Search.Execute(null); });
            // The search moves to the article list, and "kupfer" is expected to match exactly two
            // articles.
            await WaitFor(() => TopPage() is ArtikelListe && suche.Artikel.Count == 2);
            await OnMainLoop(() =>
            {
                // Zip pairs the two found articles, in list order, with the quantities 2 and 5.
                foreach (var (artikel, menge) in suche.Artikel.Zip(new[] { 2.0, 5.0 }))
                {
                    suche.SelectedArtikel = artikel;
                    suche.ToggleSelected.Execute(artikel);
                    artikel.Menge = menge;
                }
                suche.Save.Execute(null);
            });
            // 3 existing lines plus the 2 ticked articles gives 5.
            await WaitFor(() => TopPage() is BelegPage && beleg.Belegzeilen.Count == 5);

            // Skip(3) passes over the order's original lines; the new lines are appended behind
            // them in the order they were ticked.
            Assert.Equal(new[] { ("100200", 2.0), ("100310", 5.0) }, beleg.Belegzeilen.Skip(3).Select(z => (z.Artikelnummer, z.Menge)));
            // Example: the net total grows by 2 × 10.48 + 5 × 6.76 = 20.96 + 33.80 = 54.76.
            // Rounding to 2 places matches the double sum to the rounded total.
            Assert.Equal(Math.Round(netto + 2 * 10.48 + 5 * 6.76, 2), beleg.GesamtVKN);
            var html = await SummaryAsync();
            // The summary HTML writes the degree sign as the numeric entity &#176;.
            Assert.Contains("Pressfitting Bogen 90&#176; 15 mm", html);
            // The gross total must appear formatted as Austrian German currency.
            Assert.Contains(beleg.GesamtVKB.ToString("C", new CultureInfo("de-AT")), html);

            await BackAsync();
            await OpenAsync("beleg-heute");
            Assert.Equal(new[] { "100200", "100310" }, beleg.Belegzeilen.Skip(3).Select(z => z.Artikelnummer));
        }

        [Fact]
        public async Task MovingALineKeepsItsPlaceAndDeletingItDropsItFromOrderAndTotals()
        {
            await StartAsync();
            var beleg = await OpenAsync("beleg-heute");
            await OnMainLoop(() => beleg.MoveUpBelegzeile.Execute(beleg.Belegzeilen[2]));
            await WaitFor(() => !beleg.IsBusy);
            await OnMainLoop(() => beleg.MoveDownBelegzeile.Execute(beleg.Belegzeilen[0]));
            await WaitFor(() => !beleg.IsBusy);

            await BackAsync();
            await OpenAsync("beleg-heute");
            Assert.Equal(new[] { "bz-heute-3", "bz-heute-1", "bz-heute-2" }, beleg.Belegzeilen.Select(z => z.Id));

            // The answer is queued before the delete command runs, so it is already waiting when
            // the command asks for a choice.
            HeadlessPlatform.Answers.Enqueue("Löschen");
            // Index 1 is bz-heute-1 after the moves, leaving [3, 2].
            await OnMainLoop(() => beleg.DeleteBelegzeile.Execute(beleg.Belegzeilen[1]));
            await WaitFor(() => beleg.Belegzeilen.Count == 2);
            Assert.Equal(37.48, beleg.GesamtVKN);

            await BackAsync();
            await OpenAsync("beleg-heute");
            Assert.Equal(new[] { "bz-heute-3", "bz-heute-2" }, beleg.Belegzeilen.Select(z => z.Id));
        }

        [Fact]
        public async Task EditingALine_RefreshesItsFactorAndTheOrderTotals()
        {
            await StartAsync();
            var beleg = await OpenAsync("beleg-heute");
            var zeile = beleg.Belegzeilen[0];
            var geaendert = new List<string>();
            // The "Beleg." prefix keeps order-level notifications apart from line-level ones in
            // the same list.
            beleg.PropertyChanged += (s, e) => geaendert.Add("Beleg." + e.PropertyName);
            zeile.PropertyChanged += (s, e) => geaendert.Add(e.PropertyName);

            await OnMainLoop(() => zeile.IncrementMenge.Execute(null));
            Assert.Contains("Beleg.GesamtVKN", geaendert);

            // The list is cleared just before VKB is set, so the asserts below see only what the
            // gross price caused. A gross price of 24 is expected to bring VKN to 20 and, with EP
            // 10, the factor to 2.0 (20 / 10).
            await OnMainLoop(() => { zeile.EP = 10; zeile.VKN = 15; geaendert.Clear(); zeile.VKB = 24; });
            Assert.Equal((20.0, 2.0), (zeile.VKN, zeile.Faktor1));
            Assert.Contains("Beleg.GesamtVKN", geaendert);
            Assert.Contains("ZeilensummeVKB", geaendert);

            // A purchase price of 0 leaves the factor as it was.
            await OnMainLoop(() => zeile.EP = 0);
            Assert.Equal(2.0, zeile.Faktor1);
        }

        [Fact]
        public async Task SearchFindsAnOrderByEachWordOfItsFields()
        {
            await StartAsync();
            // The order is looked up before the tile changes the filtered list.
            var naechste = Main.BelegListe.Single(b => b.Id == "beleg-naechste");
            await SelectTileAsync("Alle Belege");
            // Nothing typed yet: the search shows the tile's orders.
            await OnMainLoop(() => Main.SearchCommand.Execute(null));
            // An empty search shows the 5 orders of the "Alle Belege" tile, the same count the
            // tile shows.
            Assert.Equal((false, 5), (Main.IsBusy, Main.FilteredBelegListe.Count));

            // Each word comes from a different field of that order, and each one alone must find
            // it.
            foreach (var word in "Lieferung Armaturen Backstube Lieferschein 30088 L-30088 10002 Bäckerei Pichler Grazer 8330 Feldbach Hintereingang".Split(' '))
            {
                await Search(word);
                Assert.Contains(naechste, Main.FilteredBelegListe);
            }
            // With several words, every word must match: mixed case still finds the order, while
            // "wien" matches nothing and empties the result although "backstube" matches.
            await Search("backstube FELDBACH");
            Assert.Equal(new[] { naechste }, Main.FilteredBelegListe);
            await Search("backstube wien");
            Assert.Empty(Main.FilteredBelegListe);
        }

        [Fact]
        public async Task UndatedAndDatedOrdersCountUnderTheirTiles()
        {
            await StartAsync();
            // Tile counts are compared as the strings the start page shows.
            string Count(string tile) => Main.StartPageItems.Single(i => i.Bezeichnung == tile).Count;

            Assert.Equal("1", Count("Heute"));
            Assert.Equal("1", Count("Nächste Woche"));
            // This tile holds both the order dated later and the undated one.
            Assert.Equal("2", Count("Später / Ohne Termin"));
            Assert.Equal("5", Count("Alle Belege"));

            await SelectTileAsync("Später / Ohne Termin");
            Assert.Equal(new[] { "beleg-spaeter", "beleg-ohne" }, Main.FilteredBelegListe.Select(b => b.Id));
        }

        [Fact]
        public async Task LeavingAnOrderSavesItOnlyWhenItChanged()
        {
            await StartAsync();
            // The stored version of an order that is only viewed is kept, to show that leaving it
            // unchanged writes nothing.
            var unberuehrt = Store.Get("Beleg", "beleg-woche")["version"].ToString();
            var beleg = await OpenAsync("beleg-heute");
            await OnMainLoop(() => beleg.BemerkungMonteur = "Therme gewartet");
            await BackAsync();
            await OpenAsync("beleg-woche");
            await BackAsync();

            // The store is read only after a sync, so both saves have had their chance to be
            // written.
            await SyncAsync();
            Assert.Equal("Therme gewartet", Store.Get("Beleg", "beleg-heute")["BemerkungMonteur"].ToString());
            Assert.Equal(unberuehrt, Store.Get("Beleg", "beleg-woche")["version"].ToString());
        }

        [Fact]
        public async Task StartingWorkFilesTheTimeUnderTheOrderAndItsBusinessCase()
        {
            await StartAsync();
            var beleg = await OpenAsync("beleg-ohne");
            await OnMainLoop(() => beleg.StarteBeendeArbeit.Execute(null));
            await WaitFor(() => TopPage() is StarteBeendeArbeit);
            var start = (StarteBeendeArbeitViewModel)TopPage().BindingContext;
            await OnMainLoop(() => { start.SelectedTaetigkeitIndex = 0; start.StarteBeende.Execute(null); });
            await WaitFor(() => TopPage() is BelegPage);

            await BackAsync();
            await OpenAsync("beleg-ohne");
            // The running time is the one without an end (Bis).
            var zeit = beleg.Arbeitszeiten.Single(a => !a.Bis.HasValue);
            // The time is filed under the order and under that order's business case from the test
            // data.
            Assert.Equal(("beleg-ohne", "GF-2024-017"), (zeit.BelegId, zeit.GeschaeftsfallId));
            Assert.True(beleg.InArbeit);

            // The times tab counts the running time up while it is shown, and stops once left.
            var page = (BelegPage)TopPage();
            // Von is set an hour back so the counter shows a non-zero time at its first update
            // once the times tab is shown.
            await OnMainLoop(() => { zeit.Von = DateTime.Now.AddHours(-1); page.CurrentPage = page.Children.OfType<BelegArbeitszeit>().Single(); });
            await WaitFor(() => zeit.Timer > TimeSpan.Zero);
            await BackAsync();
            // The first delay lets any update already under way finish. If the value then holds
            // for 1.5 s, the counting stopped when the page was left.
            await Task.Delay(1100);
            var timer = zeit.Timer;
            await Task.Delay(1500);
            Assert.Equal(timer, zeit.Timer);
        }

        private async Task<BelegViewModel> OpenAsync(string id)
        {
            var beleg = Main.BelegListe.Single(b => b.Id == id);
            // A tap selects the list item; its ItemSelected behaviour runs SelectBeleg.
            await OnMainLoop(() => Main.SelectedBeleg = beleg);
            // IsBusy is awaited as well, because the page can be shown before the order's data has
            // finished loading.
            await WaitFor(() => TopPage() is BelegPage && !Main.IsBusy);
            return beleg;
        }

        // The summary tab shows the order's HTML once it appears.
        private async Task<string> SummaryAsync()
        {
            var page = (BelegPage)TopPage();
            var summary = page.Children.OfType<BelegZusammenfassung>().Single();
            // The HTML is set only once the summary tab is the current page, so it is selected
            // first.
            await OnMainLoop(() => page.CurrentPage = summary);
            var webview = summary.FindByName<WebView>("webview");
            await WaitFor(() => webview.Source is HtmlWebViewSource);
            return ((HtmlWebViewSource)webview.Source).Html;
        }

        private async Task BackAsync()
        {
            await OnMainLoop(() => TopPage().Navigation.PopAsync());
            // Waits until the start page is on top, so this fits pages pushed directly above it.
            await WaitFor(() => TopPage() is StartPage);
        }

        private async Task SelectTileAsync(string tile)
        {
            await OnMainLoop(() =>
            {
                Main.SelectedStartPageItem = Main.StartPageItems.Single(i => i.Bezeichnung == tile);
                // The command is given null, so the tile has to be selected first.
                Main.SelectStartPageItem.Execute(null);
            });
        }

        private Task Search(string text)
        {
            // Sets the text and runs the search in one step on the loop, so no other work runs
            // between them.
            return OnMainLoop(() => { Main.SearchText = text; Main.SearchCommand.Execute(null); });
        }
    }
}
