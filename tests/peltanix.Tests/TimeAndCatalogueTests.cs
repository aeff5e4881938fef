/*
 * Drives time tracking, the crew entry, the employee and business-case pickers, the article and
 * customer catalogues, the info page and logout through their view models, with the app started
 * and synced. A test opens a page by running a command on the main loop. PageModelAsync then waits
 * until the expected page type is on top and its view model passes a readiness check, and the test
 * sets properties and runs commands on that model. Results are read back from the list view
 * models, from Cloud on the device side and from Store on the server side.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using PCLStorage;
using peltanix.Views;
using peltanix.Views.Handy;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Settings = peltanix.Helpers.Settings;

namespace peltanix.Tests
{
    /// <summary>
    /// Time tracking outside orders, the pickers, the catalogues, the info page and logout, driven
    /// through their view models.
    /// </summary>
    public class TimeAndCatalogueTests : RunningProgram
    {
        /// <summary>
        /// Resolved again on every access, so it follows the current program run.
        /// </summary>
        private static ICloudService Cloud => ServiceLocator.Instance.Resolve<ICloudService>();
        /// <summary>
        /// Today's midnight plus the given hours: Heute(7.5) is 07:30 today and Heute(24) is
        /// midnight at the start of tomorrow.
        /// </summary>
        private static DateTime Heute(double stunden) => DateTime.Today.AddHours(stunden);

        [Theory]
        [InlineData("Tablet")]
        [InlineData("Phone")]
        public async Task TimeTracking_ListsByEmployeeAndDay_AddSavesATimePerEmployee(string idiom)
        {
            await StartAsync(idiom);
            // Sets tv-2 as the last activity and adds an entry for ma-1 from 06:00 to 07:30. This
            // is what the new-entry form is expected to start from.
            await OnMainLoop(() => { Settings.LastTaetigkeit = "tv-2"; return Cloud.SaveArbeitszeitAsync(new Arbeitszeit { MitarbeiterId = "ma-1", Von = Heute(6), Bis = Heute(7.5) }); });
            var liste = await OpenZeiterfassungAsync();
            // The weekday name and date follow the current culture, as the group keys do.
            var gestern = $"{DateTime.Today.AddDays(-1):dddd, dd.MM.yyyy}";
            // Yesterday's group for Gruber Thomas totals 3.75 hours, and the number is formatted
            // with the current culture's decimal separator.
            Assert.Contains($"🗓 Gruber Thomas - {gestern} - {3.75:#.00} Stunde(n)", liste.GroupedByMitarbeiter.Select(g => g.Key));

            await OnMainLoop(() => liste.AddArbeitszeitCommand.Execute(null));
            // Waiting for any Page lets the same test run with both the tablet and the phone page
            // classes.
            var zeit = await PageModelAsync<Page, EditCreateArbeitszeitViewModel>(e => e.StartDate != default);
            // Each idiom has its own page class, and both expose a taetigkeitPicker.
            var picker = TopPage() is EditCreateZeiteintragPage tablet ? tablet.taetigkeitPicker : ((EditCreateZeiteintragPageHandy)TopPage()).taetigkeitPicker;
            // The new entry starts at 07:30, where ma-1's last entry ended, and the picker
            // preselects index 1, the last activity tv-2.
            Assert.Equal((Heute(7.5), 1), (zeit.StartDate + zeit.StartTime, picker.SelectedIndex));
            await OnMainLoop(() => zeit.SelectMitarbeiter.Execute(null));
            // Index 1 in name order is Hofer Markus, ticked next to the preselected ma-1.
            var mitarbeiter = await PickMitarbeiterAsync(1, new[] { "ma-1" });
            Assert.Equal(new[] { "Gruber Thomas", "Hofer Markus (Lehrling)", "Leitner Stefan" }, mitarbeiter.Mitarbeiter.Select(m => m.Bezeichnung));
            // With two employees the entry is saved once for each of them.
            await WaitFor(() => TopPage().BindingContext == zeit && zeit.Mitarbeiter.Count == 2);

            await OnMainLoop(() => zeit.SelectGeschaeftsfall.Execute(null));
            var faelle = await PageModelAsync<GeschaeftsfallListe, GeschaeftsfallListeViewModel>(g => g.Geschaeftsfaelle.Count == 2);
            // Searching lower-case "gleisdorf" and saving assigns the matching business case,
            // whose subject is checked next.
            await OnMainLoop(() => { faelle.SearchText = "gleisdorf"; faelle.Save.Execute(null); });
            await WaitFor(() => TopPage().BindingContext == zeit && zeit.GeschaeftsfallBetreff == "Sanitärinstallation Neubau Bauteil B");

            // Montage offers Z, F and FN allowances; the Z one counts the hours.
            await OnMainLoop(() => picker.SelectedIndex = 0);
            // Waiting for the templates keeps ZulagenZuschlag from being read before the activity
            // change reloads it.
            await WaitFor(() => zeit.ZulageVorlagen.Count == 3);
            // An end of 09:15 gives 1.75 hours from 07:30, and ticking the single hours allowance
            // makes its quantity follow those hours.
            await OnMainLoop(() => { zeit.EndTime = new TimeSpan(9, 15, 0); zeit.SelectedZuschlag = zeit.ZulagenZuschlag.Single(); zeit.ToggleSelectedZuschlag.Execute(null); zeit.Save.Execute(null); });
            // The two new entries, one per employee, bring the list to seven.
            await WaitFor(() => TopPage().BindingContext == liste && liste.Arbeitszeiten.Count == 7 && !liste.IsBusy);

            var neue = liste.Arbeitszeiten.Where(a => a.Von == Heute(7.5)).OrderBy(a => a.MitarbeiterId).ToList();
            Assert.Equal(new[] { "ma-1", "ma-3" }, neue.Select(a => a.MitarbeiterId));
            foreach (var a in neue)
            {
                // Each employee's copy has the same hours, the activity picked at index 0 (tv-1)
                // and the business case.
                Assert.Equal((1.75, "tv-1", "GF-2024-023"), (a.Stunden, a.TaetigkeitVorlageId, a.GeschaeftsfallId));
                // Each entry has one allowance, from template zv-1, with a quantity equal to its
                // 1.75 hours.
                var zulage = Assert.Single(await OnMainLoop(() => Cloud.GetZulagenByArbeitszeitIdAsync(a.Id)));
                Assert.Equal(("zv-1", 1.75), (zulage.ZulageVorlageId, zulage.Menge));
            }
        }

        [Fact]
        public async Task TimeTracking_StartEndEditDelete_NotForImported()
        {
            await StartAsync();
            var liste = await OpenZeiterfassungAsync();
            await OnMainLoop(() => liste.StarteBeendeArbeit.Execute(null));
            var start = await PageModelAsync<EditCreateZeiteintragPage, EditCreateArbeitszeitViewModel>(e => e.StartDate != default);
            // With no entry running, the toggle opens a start form with this title.
            Assert.Equal("Starte Arbeit", TopPage().Title);
            // It starts at 05:00 today and has no end, so it is listed as running.
            await OnMainLoop(() => { start.StartDate = DateTime.Today; start.StartTime = new TimeSpan(5, 0, 0); start.Save.Execute(null); });
            await WaitFor(() => liste.Arbeitszeiten.Count(a => !a.Bis.HasValue) == 1 && !liste.IsBusy);
            var laufend = liste.Arbeitszeiten.Single(a => !a.Bis.HasValue);

            // Editing the running entry and adding an end of 06:15 gives 1.25 hours.
            var ende = await EditAsync(liste, laufend.Id);
            await OnMainLoop(() => { ende.AddEnde.Execute(null); ende.EndTime = new TimeSpan(6, 15, 0); ende.Save.Execute(null); });
            await WaitFor(() => liste.Arbeitszeiten.Any(a => a.Id == laufend.Id && a.Bis == Heute(6.25) && a.Stunden == 1.25) && !liste.IsBusy);

            // For az-ohne-1 the edit command asks a question instead of opening the form, so the
            // list page stays on top.
            await OnMainLoop(() => liste.EditArbeitszeit.Execute(liste.Arbeitszeiten.Single(a => a.Id == "az-ohne-1")));
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title.StartsWith("Bearbeiten oder Löschen")));
            Assert.IsType<ZeiterfassungMitarbeiterPage>(TopPage());

            // The stored hours allowance comes ticked and follows the new end.
            var edit = await EditAsync(liste, "az-heute-2");
            // Waits until the stored allowance shows as ticked before the end is changed.
            await WaitFor(() => edit.ZulagenZuschlag.Single().Selected);
            await OnMainLoop(() => { edit.EndTime = new TimeSpan(10, 0, 0); edit.Save.Execute(null); });
            await WaitFor(() => TopPage() is ZeiterfassungMitarbeiterPage && !liste.IsBusy);
            // The allowance keeps its id zul-heute-2 and takes the new hour count of 2.0, so it is
            // updated rather than replaced.
            Assert.Equal(("zul-heute-2", 2.0), (await OnMainLoop(() => Cloud.GetZulagenByArbeitszeitIdAsync("az-heute-2"))).Select(z => (z.Id, z.Menge)).Single());

            // Confirms the delete question.
            HeadlessPlatform.Answers.Enqueue("Löschen");
            await OnMainLoop(() => liste.DeleteArbeitszeit.Execute(liste.Arbeitszeiten.Single(a => a.Id == "az-heute-2")));
            await WaitFor(() => !liste.Arbeitszeiten.Any(a => a.Id == "az-heute-2") && !liste.IsBusy);
            // Deleting the entry also removes its allowances.
            Assert.Empty(await OnMainLoop(() => Cloud.GetZulagenByArbeitszeitIdAsync("az-heute-2")));
        }

        [Fact]
        public async Task TimeTracking_NowStartsNow_AnEndPastMidnightIsNextDay_HiddenCheckedEmployeesStay()
        {
            await StartAsync();
            var liste = await OpenZeiterfassungAsync();
            await OnMainLoop(() => liste.StarteBeendeArbeit.Execute(null));
            var start = await PageModelAsync<EditCreateZeiteintragPage, EditCreateArbeitszeitViewModel>(e => e.StartDate != default);
            // NowVon sets the start to the current time.
            await OnMainLoop(() => { start.NowVon.Execute(null); start.Save.Execute(null); });
            await WaitFor(() => TopPage().BindingContext == liste && liste.Arbeitszeiten.Any(a => !a.Bis.HasValue) && !liste.IsBusy);
            var laufend = liste.Arbeitszeiten.Single(a => !a.Bis.HasValue);
            // Allows five minutes of slack between the command and this check.
            Assert.InRange(laufend.Von.Value, DateTime.Now.AddMinutes(-5), DateTime.Now);

            await OnMainLoop(() => liste.AddArbeitszeitCommand.Execute(null));
            var zeit = await PageModelAsync<EditCreateZeiteintragPage, EditCreateArbeitszeitViewModel>(e => e.StartDate != default);
            await OnMainLoop(() => zeit.SelectMitarbeiter.Execute(null));
            var mitarbeiter = await PageModelAsync<MitarbeiterListe, MitarbeiterListeViewModel>(m => m.Mitarbeiter.Count == 3);
            // Ticks Hofer Markus, then narrows the search to "leitner" before saving. The ticked
            // but hidden employee is kept, and Leitner is not added by the search alone.
            await OnMainLoop(() => { mitarbeiter.SelectedMitarbeiter = mitarbeiter.Mitarbeiter[1]; mitarbeiter.ToggleSelected.Execute(null); mitarbeiter.SearchText = "leitner"; mitarbeiter.Save.Execute(null); });
            await WaitFor(() => TopPage().BindingContext == zeit);
            Assert.Equal(new[] { "ma-1", "ma-3" }, zeit.Mitarbeiter.Select(m => m.Id).OrderBy(id => id));

            // The list page stops counting the running time while it is not shown.
            await WaitFor(() => laufend.Timer > TimeSpan.Zero);
            // Once the timer is running, two samples taken 1.5 s apart must match while the form
            // covers the list.
            await Task.Delay(1100);
            var timer = laufend.Timer;
            await Task.Delay(1500);
            Assert.Equal(timer, laufend.Timer);

            // IncBis moves the 23:45 end on to 24:00, which must land on the next day's date,
            // giving 2.0 hours from 22:00.
            await OnMainLoop(() => { zeit.StartDate = DateTime.Today; zeit.StartTime = new TimeSpan(22, 0, 0); zeit.EndTime = new TimeSpan(23, 45, 0); zeit.IncBis.Execute(null); zeit.Save.Execute(null); });
            // There are two entries because both picked employees are saved.
            await WaitFor(() => TopPage().BindingContext == liste && liste.Arbeitszeiten.Count(a => a.Von == Heute(22)) == 2 && !liste.IsBusy);
            Assert.All(liste.Arbeitszeiten.Where(a => a.Von == Heute(22)), a => Assert.Equal((Heute(24), 2.0), (a.Bis.Value, a.Stunden)));

            // So does a crew entry's.
            await OnMainLoop(() => liste.AddPartie.Execute(null));
            var partie = await PageModelAsync<CreatePartieZeitPage, CreatePartieZeitViewModel>(p => p.Zeiten.Count == 1);
            var eintrag = partie.SelectedZeiteintrag;
            // The same step from 23:45 for the crew entry, which starts at 21:00.
            await OnMainLoop(() => { eintrag.StartDate = DateTime.Today; eintrag.StartTime = new TimeSpan(21, 0, 0); eintrag.EndTime = new TimeSpan(23, 45, 0); eintrag.IncBis.Execute(null); partie.Save.Execute(null); });
            await WaitFor(() => TopPage().BindingContext == liste && liste.Arbeitszeiten.Any(a => a.Von == Heute(21)) && !liste.IsBusy);
            Assert.Equal(Heute(24), liste.Arbeitszeiten.Single(a => a.Von == Heute(21)).Bis);

            // With no activities configured the page opens and asks for one on saving.
            Cloud.Taetigkeiten.Clear();
            await OnMainLoop(() => liste.AddArbeitszeitCommand.Execute(null));
            zeit = await PageModelAsync<EditCreateZeiteintragPage, EditCreateArbeitszeitViewModel>(e => e.StartDate != default);
            await OnMainLoop(() => zeit.Save.Execute(null));
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title == "Keine Tätigkeit ausgewählt!"));
        }

        [Theory]
        [InlineData("Tablet")]
        [InlineData("Phone")]
        public async Task TimeTracking_PartieSavesTheTimeForEachEmployee(string idiom)
        {
            await StartAsync(idiom);
            var liste = await OpenZeiterfassungAsync();
            await OnMainLoop(() => liste.AddPartie.Execute(null));
            // The crew page opens with a single time row.
            var partie = await PageModelAsync<Page, CreatePartieZeitViewModel>(p => p.Zeiten.Count == 1);
            var picker = TopPage() is CreatePartieZeitPage tablet ? tablet.taetigkeitPicker : ((CreatePartieZeitPageHandy)TopPage()).taetigkeitPicker;
            var zeit = partie.SelectedZeiteintrag;
            // Sets 10:00 to 12:00, a note, and the activity at index 1 (tv-2), which offers one
            // manual allowance.
            await OnMainLoop(() => { zeit.StartDate = DateTime.Today; zeit.StartTime = new TimeSpan(10, 0, 0); zeit.EndTime = new TimeSpan(12, 0, 0); zeit.Notiz = "Baustelle"; picker.SelectedIndex = 1; });
            await WaitFor(() => zeit.ZulagenManuell.Count == 1);
            // The ticked manual allowance gets a quantity of 12, which later shows as "12km
            // Kilometergeld" in ZulagenInfo.
            await OnMainLoop(() => { zeit.SelectedManuell = zeit.ZulagenManuell[0]; zeit.ToggleSelectedManuell.Execute(null); zeit.ZulageVorlagen[0].Menge = 12; partie.SelectMitarbeiter.Execute(null); });
            // Index 2 in name order ticks Leitner Stefan (ma-2) next to the preselected ma-1.
            await PickMitarbeiterAsync(2, new[] { "ma-1" });
            // A second row appears for the added employee.
            await WaitFor(() => partie.Zeiten.Count == 2);
            await OnMainLoop(() => partie.Save.Execute(null));
            // The two new entries bring the list to six.
            await WaitFor(() => TopPage().BindingContext == liste && liste.Arbeitszeiten.Count == 6 && !liste.IsBusy);

            var neue = liste.Arbeitszeiten.Where(a => a.Von == Heute(10)).OrderBy(a => a.MitarbeiterId).ToList();
            Assert.Equal(new[] { "ma-1", "ma-2" }, neue.Select(a => a.MitarbeiterId));
            // Every copy carries the end, activity, note and allowance set on the shared row.
            Assert.All(neue, a => Assert.Equal((Heute(12), "tv-2", "Baustelle", "12km Kilometergeld"), (a.Bis.Value, a.TaetigkeitVorlageId, a.Notiz, a.ZulagenInfo)));
        }

        [Fact]
        public async Task CoWorkers_GetACopyOfTheLastTime_NextPickerOffersThem()
        {
            await StartAsync();
            var beleg = Main.BelegListe.Single(b => b.Id == "beleg-heute");
            await OnMainLoop(() => Main.SelectedBeleg = beleg);
            // The order page lists its two time entries, and the last one is the one copied.
            await WaitFor(() => TopPage() is BelegPage && !Main.IsBusy && beleg.Arbeitszeiten.Count == 2);
            var letzte = beleg.Arbeitszeiten.Last();

            await OnMainLoop(() => beleg.AddMitarbeiter.Execute(null));
            // Nobody is preselected here, and index 2 ticks Leitner Stefan.
            await PickMitarbeiterAsync(2, new string[0]);
            await WaitFor(() => TopPage() is BelegPage && beleg.Arbeitszeiten.Count == 3);
            var kopie = beleg.Arbeitszeiten.Last();
            // The copy gets the employee's own name and EP, but the order id of the original.
            Assert.Equal(("ma-2", "Leitner Stefan", 40.5, "beleg-heute"), (kopie.MitarbeiterId, kopie.MitarbeiterName, kopie.EP, kopie.BelegId));
            // Times, hours and activity equal those of the last entry.
            Assert.Equal((letzte.Von, letzte.Bis, letzte.Stunden, letzte.TaetigkeitVorlageId), (kopie.Von, kopie.Bis, kopie.Stunden, kopie.TaetigkeitVorlageId));

            await OnMainLoop(() => beleg.AddMitarbeiter.Execute(null));
            var mitarbeiter = await PageModelAsync<MitarbeiterListe, MitarbeiterListeViewModel>(m => m.Mitarbeiter.Count == 3);
            // SetLastMitarbeiter ticks the employees of the previous pick, here only ma-2.
            await OnMainLoop(() => mitarbeiter.SetLastMitarbeiter.Execute(null));
            Assert.Equal(new[] { "ma-2" }, mitarbeiter.Mitarbeiter.Where(m => m.Selected).Select(m => m.Id));

            // A checked co-worker hidden by the search still gets the copy.
            await OnMainLoop(() => { mitarbeiter.SearchText = "gruber"; mitarbeiter.Save.Execute(null); });
            // Only one entry is added, for the hidden but ticked ma-2, and none for the visible
            // but unticked Gruber.
            await WaitFor(() => TopPage() is BelegPage && beleg.Arbeitszeiten.Count == 4);
            Assert.Equal("ma-2", beleg.Arbeitszeiten.Last().MitarbeiterId);
        }

        [Fact]
        public async Task Articles_MatchEveryWord_AtMostFifty_PricesOnlyIfAllowed()
        {
            await StartAsync();
            var katalog = await OpenArtikelAsync();
            // No toolbar items and no prices appear while ArtikelPreiseAmTablet is off.
            Assert.Empty(TopPage().ToolbarItems);
            Assert.False(katalog.PreiseAnzeigen);
            // Every word must match regardless of case, so "KUPFER hart" finds one article.
            await OnMainLoop(() => { katalog.SearchText = "KUPFER hart"; katalog.Search.Execute(null); });
            Assert.Equal("100200", katalog.Artikel.Single().Artikel.Nr);

            // The 55 matching articles show the cap of 50, and one extra article has no
            // Bezeichnung1.
            for (int i = 0; i < 55; i++)
                Store.Insert("Artikel", new JsonObject { ["id"] = "t" + i, ["Nr"] = "T" + i, ["Bezeichnung1"] = "Testartikel", ["DatumPreiswartung"] = "2024-01-01T00:00:00Z" });
            Store.Insert("Artikel", new JsonObject { ["id"] = "ohne", ["Nr"] = "OHNE-1", ["DatumPreiswartung"] = "2024-01-01T00:00:00Z" });
            // Turns prices on at the server. The device only learns of this at the next sync.
            Store.MobileSettings.Single(m => m["Name"].ToString() == "ArtikelPreiseAmTablet")["Value"] = "True";
            await Task.Delay(400);
            // Closes the catalogue page.
            await OnMainLoop(() => TopPage().Navigation.PopAsync());

            // The closed list no longer makes suggestions.
            var vorschlag = katalog.Suggestion1;
            await OnMainLoop(() => katalog.SearchText = "k");
            // Gives a suggestion time to appear. None does, so Suggestion1 stays as it was.
            await Task.Delay(600);
            Assert.Equal(vorschlag, katalog.Suggestion1);
            // Pulls the new articles and the changed price setting.
            await SyncAsync();
            katalog = await OpenArtikelAsync();
            await OnMainLoop(() => { katalog.SearchText = "testartikel"; katalog.Search.Execute(null); });
            // Only 50 of the 55 matches are shown, and prices are now displayed.
            Assert.Equal((50, true), (katalog.Artikel.Count, katalog.PreiseAnzeigen));
            await OnMainLoop(() => { katalog.SearchText = "ohne-1"; katalog.Search.Execute(null); });
            // An article with no Bezeichnung1 shows an empty description rather than null.
            Assert.Equal("", katalog.Artikel.Single().Artikel.BezeichnungView);
        }

        [Fact]
        public async Task Customers_SearchAndDetails()
        {
            await StartAsync();
            await OnMainLoop(() => Main.ShowKundenstamm.Execute(null));
            var kunden = await PageModelAsync<KundenListe, KundenListeViewModel>(k => k.Kunden.Count == 4);
            // Setting SearchText filters at once, and upper-case "WIEN" matches a single customer.
            await OnMainLoop(() => kunden.SearchText = "WIEN");
            var kunde = Assert.Single(kunden.Kunden);
            await OnMainLoop(() => { kunden.SelectedKunde = kunde; kunden.ShowDetails.Execute(null); });
            await WaitFor(() => TopPage() is KundeDetail && TopPage().BindingContext == kunde);
            Assert.Equal("kunde-4", kunde.Id);
        }

        [Fact]
        public async Task Info_ShowsVersionLastSyncAndSlot()
        {
            await StartAsync();
            await OnMainLoop(() => Main.ShowInfoPage.Execute(null));
            await WaitFor(() => TopPage() is InfoPage);
            // Local helper that reads a named label on the info page.
            string Text(string label) => TopPage().FindByName<Label>(label).Text;
            Assert.Equal("1.0.0", Text("lblVersion"));
            // LastSync is shown with two spaces between the date and the time.
            Assert.Contains(Settings.LastSync.ToString("dd.MM.yyyy  H:mm:ss"), Text("lblLastSync"));
            // The slot line shows the backend URL taken from the environment.
            Assert.Equal("Slot: " + Environment.GetEnvironmentVariable("PELTANIX_BACKEND_URL"), Text("lblAppSlot"));
        }

        [Fact]
        public async Task Logout_ResetsSettings_KeepsNotifications_SignsInAgain()
        {
            await StartAsync();
            // Kept to show that logging out creates a new store id.
            var storeGuid = Settings.StoreGuid;
            // Sets a pending notification and a last activity before logging out.
            await OnMainLoop(() => { Settings.BelegNotifications = "beleg-heute|"; Settings.LastTaetigkeit = "tv-1"; });
            // Confirms the logout question. Signing in again leads into a sync.
            HeadlessPlatform.Answers.Enqueue("Abmelden");
            await SyncAsync(() => Main.ChangeUser.Execute(null));
            // The orders are back once the new sign-in has synced.
            await WaitFor(() => Main.BelegListe.Count == 5);

            // The pending notification survived the logout and was sent by that sync.
            Assert.Equal(new[] { "beleg-heute" }, Store.NotifiedIds());
            // The same account signs in again, and LastTaetigkeit is reset to empty.
            Assert.Equal((UserOid, ""), (Settings.UserOid, Settings.LastTaetigkeit));
            Assert.NotEqual(storeGuid, Settings.StoreGuid);
            // No temporary file named after the user is left in local storage.
            Assert.False(File.Exists(Path.Combine(FileSystem.Current.LocalStorage.Path, UserOid + ".temp")));
        }

        /// <summary>
        /// Opens time tracking through its start tile and waits until the list holds at least one
        /// entry and is idle.
        /// </summary>
        private async Task<ZeiterfassungViewModel> OpenZeiterfassungAsync()
        {
            await OnMainLoop(() =>
            {
                Main.SelectedStartPageItem = Main.StartPageItems.Single(i => i.Bezeichnung == "Zeiterfassung");
                Main.SelectStartPageItem.Execute(null);
            });
            return await PageModelAsync<Page, ZeiterfassungViewModel>(z => z.Arbeitszeiten.Count > 0 && !z.IsBusy);
        }

        private async Task<EditCreateArbeitszeitViewModel> EditAsync(ZeiterfassungViewModel liste, string id)
        {
            await OnMainLoop(() => liste.EditArbeitszeit.Execute(liste.Arbeitszeiten.Single(a => a.Id == id)));
            // Waits for both the dates and the allowance templates to be filled in.
            return await PageModelAsync<EditCreateZeiteintragPage, EditCreateArbeitszeitViewModel>(e => e.StartDate != default && e.ZulageVorlagen.Count > 0);
        }

        private async Task<ArtikelListeViewModel> OpenArtikelAsync()
        {
            await OnMainLoop(() => Main.ShowArtikelKatalog.Execute(null));
            // Only the page type and the model type are awaited, with no further readiness check.
            return await PageModelAsync<ArtikelListe, ArtikelListeViewModel>(a => true);
        }

        // Ticks the employee at the index (in name order) in the shown picker and saves.
        private async Task<MitarbeiterListeViewModel> PickMitarbeiterAsync(int index, string[] vorgewaehlt)
        {
            // The picker is ready once all three employees are listed, and the ticked ids must
            // equal the preselected ones in list order.
            var liste = await PageModelAsync<MitarbeiterListe, MitarbeiterListeViewModel>(m => m.Mitarbeiter.Count == 3);
            Assert.Equal(vorgewaehlt, liste.Mitarbeiter.Where(m => m.Selected).Select(m => m.Id));
            // Ticks one employee in addition to any preselected ones and saves at once.
            await OnMainLoop(() => { liste.SelectedMitarbeiter = liste.Mitarbeiter[index]; liste.ToggleSelected.Execute(null); liste.Save.Execute(null); });
            // Done as soon as the picker is no longer on top, whatever page follows.
            await WaitFor(() => !(TopPage() is MitarbeiterListe));
            return liste;
        }

        private async Task<TModel> PageModelAsync<TPage, TModel>(Func<TModel, bool> ready) where TModel : class
        {
            // Polls until the top page is a TPage whose binding context is a TModel passing ready,
            // then returns that context.
            await WaitFor(() => TopPage() is TPage && TopPage().BindingContext is TModel m && ready(m));
            return (TModel)TopPage().BindingContext;
        }
    }
}
