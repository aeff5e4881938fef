/*
 * Opens every page type of the app in the running program under both the Tablet and the Phone
 * idiom, collecting each failure instead of stopping at the first. The order, customer, time entry
 * and photo path the pages bind to are prepared once; then each page is created from a factory,
 * pushed and popped on the current navigation stack. All of it runs in a single main-loop call, so
 * the pages are built and shown on the UI thread. The test fails at the end with every collected
 * error in its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using peltanix.Views;
using peltanix.Views.Handy;
using Xamarin.Forms;
using Xunit;
using StorageHelper = peltanix.Helpers.StorageHelper;

namespace peltanix.Tests
{
    /// <summary>
    /// Every page opens on the running app: its XAML loads, its static resources resolve, the platform
    /// shows it (renderers, list rows) and it closes again.
    /// </summary>
    public class PagesTests : RunningProgram
    {
        /// <summary>
        /// The same list of pages is pushed under each idiom, so every page is shown under both.
        /// </summary>
        [Theory]
        [InlineData("Tablet")]
        [InlineData("Phone")]
        public async Task EveryPageOpens(string idiom)
        {
            await StartAsync(idiom);
            var failures = new List<string>();

            await OnMainLoop(async () =>
            {
                var beleg = Main.BelegListe.Single(b => b.Id == "beleg-heute");
                // Loading the order's items first gives the order pages lines to show.
                await beleg.LoadItems();
                // The first customer from the cloud service gives KundeDetail a view model to
                // bind.
                var kunde = new KundeViewModel((await ServiceLocator.Instance.Resolve<ICloudService>().GetKundenAsync()).First());
                // Pages go on the stack the view models use: the Detail of a master-detail main
                // page, otherwise the main page itself.
                var navigation = (App.MainPage is MasterDetailPage md ? md.Detail : App.MainPage).Navigation;
                var zeiteintrag = await ZeiteintragViewModel.CreateAsync(navigation, "ma-1", beleg);
                // Only the preview path of a made-up document is built, and FotoPage is given that
                // path.
                var foto = StorageHelper.GetFullLocalBelegDokumentPreviewPath(new BelegDokument { Id = "foto-1", BelegId = beleg.Id, Filename = "foto.jpg" });
                // Factories rather than instances, so a constructor or XAML load that throws does
                // so inside the try and is recorded for that page only.
                var pages = new Dictionary<string, Func<Page>>
                {
                    ["BelegPage"] = () => new BelegPage(beleg, true),
                    ["BelegInfo"] = () => new BelegInfo { BindingContext = beleg },
                    ["BelegArbeitszeit"] = () => new BelegArbeitszeit { BindingContext = beleg },
                    ["BelegMaterial"] = () => new BelegMaterial { BindingContext = beleg },
                    ["BelegFotos"] = () => new BelegFotos { BindingContext = beleg },
                    ["BelegZusammenfassung"] = () => new BelegZusammenfassung { BindingContext = beleg },
                    ["BelegInfoHandy"] = () => new BelegInfoHandy { BindingContext = beleg },
                    ["BelegArbeitszeitHandy"] = () => new BelegArbeitszeitHandy { BindingContext = beleg },
                    ["BelegMaterialHandy"] = () => new BelegMaterialHandy { BindingContext = beleg },
                    ["BelegZusammenfassungHandy"] = () => new BelegZusammenfassungHandy { BindingContext = beleg },
                    ["BelegSignaturePage"] = () => new BelegSignaturePage(),
                    ["BelegSignaturePageHandy"] = () => new BelegSignaturePageHandy(),
                    ["FotoPage"] = () => new FotoPage(foto),
                    ["KundeDetail"] = () => new KundeDetail(kunde),
                    ["ArtikelListe"] = () => new ArtikelListe(),
                    ["ArtikelListeHandy"] = () => new ArtikelListeHandy(),
                    ["CreatePartieZeitPage"] = () => new CreatePartieZeitPage(),
                    ["CreatePartieZeitPageHandy"] = () => new CreatePartieZeitPageHandy(),
                    ["DatumPage"] = () => new DatumPage(),
                    ["EditBelegzeilePage"] = () => new EditBelegzeilePage(),
                    ["EditCreateBeleg"] = () => new EditCreateBeleg(),
                    ["EditCreateZeiteintragPage"] = () => new EditCreateZeiteintragPage(),
                    ["EditCreateZeiteintragPageHandy"] = () => new EditCreateZeiteintragPageHandy(),
                    ["GeschaeftsfallListe"] = () => new GeschaeftsfallListe(),
                    ["InfoPage"] = () => new InfoPage(),
                    ["KundenListe"] = () => new KundenListe(),
                    ["LoadingPage"] = () => new LoadingPage(),
                    ["MitarbeiterListe"] = () => new MitarbeiterListe(),
                    ["StartPage"] = () => new StartPage { BindingContext = Main },
                    ["StarteBeendeArbeit"] = () => new StarteBeendeArbeit(),
                    ["SyncPage"] = () => new SyncPage(),
                    ["ZeiteintragPage"] = () => new ZeiteintragPage { BindingContext = zeiteintrag },
                    ["ZeiteintragZulagenPage"] = () => new ZeiteintragZulagenPage { BindingContext = zeiteintrag },
                    ["ZeiterfassungMitarbeiterPage"] = () => new ZeiterfassungMitarbeiterPage(),
                    ["ZeiterfassungMitarbeiterPageHandy"] = () => new ZeiterfassungMitarbeiterPageHandy(),
                };
                foreach (var page in pages)
                {
                    try
                    {
                        // Each page is popped right after its push, so every page goes onto the
                        // same stack.
                        await navigation.PushAsync(page.Value());
                        await navigation.PopAsync();
                    }
                    catch (Exception e)
                    {
                        failures.Add(page.Key + ": " + e);
                        // PopToRootAsync clears whatever a failed push or pop left, so the next
                        // page starts from the root.
                        await navigation.PopToRootAsync();
                    }
                }
                // A master-detail page can only be shown on its own.
                try
                {
                    await navigation.PushModalAsync(new StartPageHandy { BindingContext = Main });
                    await navigation.PopModalAsync();
                }
                catch (Exception e)
                {
                    failures.Add("StartPageHandy: " + e);
                }
            });

            // The message lists every failing page with its full exception text.
            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }
    }
}
