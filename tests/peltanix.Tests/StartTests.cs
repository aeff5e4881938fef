/*
 * Starts the whole program headless and drives it the way a user would. The tests check the first
 * page for the tablet and phone idioms, pass alert and action-sheet messages to
 * HeadlessPlatform.Answerer, trigger the resume reminder, draw on the signature pad through its
 * Android renderer to close an order, and check the Android settings of the numeric entry. UI
 * actions run inside OnMainLoop. Each test then polls with WaitFor until the program reaches the
 * expected state, because commands and navigation finish later than the call that starts them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Text;
using Android.Views;
using PCLStorage;
using peltanix.Controls;
using peltanix.Droid.Controls;
using peltanix.Views;
using peltanix.Views.Handy;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Settings = peltanix.Helpers.Settings;
using StorageHelper = peltanix.Helpers.StorageHelper;

namespace peltanix.Tests
{
    public class StartTests : RunningProgram
    {
        [Fact]
        public async Task Tablet_StartsWithTheStartPageAndItsSevenTiles()
        {
            await StartAsync();

            Assert.IsType<StartPage>(TopPage());
            // These counts match the start state that the sync tests also check, with five orders
            // listed.
            Assert.Equal(7, Main.StartPageItems.Count);
            Assert.Equal(5, Main.BelegListe.Count);
        }

        [Fact]
        public async Task Phone_StartsWithTheMasterDetailPage()
        {
            await StartAsync("Phone");

            // On a phone the main page is the master-detail page, and the top page is a plain
            // BasePage rather than StartPage.
            Assert.IsType<StartPageHandy>(App.MainPage);
            Assert.IsType<BasePage>(TopPage());
        }

        [Fact]
        public async Task ShowAlertAndShowActionSheet_ReachTheAnswererAndReportTheAnswer()
        {
            await StartAsync();
            // Answerer maps each question to the button to press: "Ja" for Frage, "Zwei" for Wahl,
            // and null for anything else, so the Hinweis alert completes with false.
            HeadlessPlatform.Answerer = q => q.Title == "Frage" ? "Ja" : q.Title == "Wahl" ? "Zwei" : null;
            // These are nullable so WaitFor can tell a callback that has not run yet from a false
            // answer.
            bool? accepted = null, hinweis = null;
            string choice = null;

            // All three messages are sent in one main-loop turn. The results come back later
            // through the callbacks, which is why WaitFor waits for all three.
            await OnMainLoop(() =>
            {
                Send("ShowAlert", new DisplayAlertMessage { Title = "Frage", Accept = "Ja", Cancel = "Nein", OnCompleted = a => accepted = a });
                // With neither Accept nor Cancel set, the alert is shown with a single OK button,
                // as checked below.
                Send("ShowAlert", new DisplayAlertMessage { Title = "Hinweis", OnCompleted = a => hinweis = a });
                Send("ShowActionSheet", new DisplayAlertMessage { Title = "Wahl", Cancel = "Abbrechen", Choices = new List<string> { "Eins", "Zwei" }, OnActionCompleted = c => choice = c });
            });
            await WaitFor(() => accepted != null && hinweis != null && choice != null);

            Assert.True(accepted);
            Assert.False(hinweis);
            Assert.Equal(new[] { "OK" }, HeadlessPlatform.Questions.Single(q => q.Title == "Hinweis").Buttons);
            Assert.Equal("Zwei", choice);
        }

        [Fact]
        public async Task Resume_TwoDaysAfterTheLastSync_RemindsToSync()
        {
            await StartAsync();

            await OnMainLoop(() =>
            {
                // This is 50 hours back, more than two days, so resuming must ask for a sync.
                Settings.LastSync = DateTime.Now.AddHours(-50);
                App.SendResume();
            });

            // The test only needs the reminder question to appear.
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title == "Synchronisation starten!"));
        }

        [Fact]
        public async Task Signature_IsSavedAsPngAndTheOrderClosed_BlankPadAsksFirst()
        {
            await StartAsync();
            var beleg = await OpenBelegAsync("beleg-heute");
            // BelegAbschluss goes to the signature page before the order can be closed.
            await OnMainLoop(() => beleg.BelegAbschluss.Execute(null));
            await WaitFor(() => TopPage() is BelegSignaturePage);
            var page = (BelegSignaturePage)TopPage();
            var abschluss = (BelegAbschlussViewModel)page.BindingContext;

            // Nothing drawn: the question warns, and "Nicht abschließen" leaves the order open.
            await OnMainLoop(() => abschluss.BelegFertigstellen.Execute(null));
            await WaitFor(() => HeadlessPlatform.Questions.Any(q => q.Title == "Keine Unterschrift!"));
            Assert.False(beleg.Abgeschlossen);
            // The pad returns no image while nothing has been drawn.
            Assert.Null(await page.jalvevikSignaturePad.GetImageAsync());

            // Reaches the native Android view behind the pad so that touches can be fed to it
            // directly.
            var pad = ((DroidSignaturePadRenderer)HeadlessPlatform.GetRenderer(page.jalvevikSignaturePad)).Control;
            await OnMainLoop(() =>
            {
                // A down, move and up sequence at event times 0, 10 and 20 draws one stroke from
                // (100,100) to (300,200).
                pad.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 100, 100, MetaKeyStates.None));
                pad.OnTouchEvent(MotionEvent.Obtain(0, 10, MotionEventActions.Move, 300, 200, MetaKeyStates.None));
                pad.OnTouchEvent(MotionEvent.Obtain(0, 20, MotionEventActions.Up, 300, 200, MetaKeyStates.None));
            });
            // A renderer handed another pad serves it from its drawing.
            var renderer = HeadlessPlatform.GetRenderer(page.jalvevikSignaturePad);
            var anderes = new JalvevikSignaturePad();
            await OnMainLoop(() => renderer.SetElement(anderes));
            // It reports not blank because the stroke drawn above is still in the renderer's
            // native view.
            Assert.False(anderes.GetIsBlank());
            // Gives the original element back, so that closing below reads the drawn pad.
            await OnMainLoop(() => renderer.SetElement(page.jalvevikSignaturePad));

            // Now the closing question is confirmed with "Abschließen", and other questions get no
            // answer.
            HeadlessPlatform.Answerer = q => q.Title == "Beleg abschließen" ? "Abschließen" : null;
            await OnMainLoop(() => abschluss.BelegFertigstellen.Execute(null));
            // Success means the order is marked closed and the signature page has been left.
            await WaitFor(() => beleg.Abgeschlossen && !(TopPage() is BelegSignaturePage));

            // The signature is stored in local storage under a path built from the order id and
            // the png extension.
            var file = Path.Combine(FileSystem.Current.LocalStorage.Path, StorageHelper.GetLocalBelegUnterschriftPath("beleg-heute", "png"));
            using (var codec = SKCodec.Create(file))
            using (var png = SKBitmap.Decode(codec))
            {
                // The codec reports the format the bytes really have, not what the file name
                // suggests.
                Assert.Equal(SKEncodedImageFormat.Png, codec.EncodedFormat);
                Assert.Contains(png.Pixels, p => p.Red < 100);
            }
        }

        [Fact]
        public async Task NumericEntry_GetsTheDecimalKeyboardAndSelectsAllOnFocus()
        {
            await StartAsync();
            var beleg = await OpenBelegAsync("beleg-heute");
            // AddDL leads to the EditBelegzeilePage awaited next.
            await OnMainLoop(() => beleg.AddDL.Execute(null));
            await WaitFor(() => TopPage() is EditBelegzeilePage);

            // Takes the first NumericEntry in the page's logical tree, found through Descendants.
            var entry = Descendants(TopPage()).OfType<NumericEntry>().First();
            var text = ((NumericEntryDroid)HeadlessPlatform.GetRenderer(entry)).Control;
            // The number class with only the decimal flag allows a decimal point but not a sign.
            Assert.Equal(InputTypes.ClassNumber | InputTypes.NumberFlagDecimal, text.InputType);
            Assert.True(text.SelectAllOnFocus);
        }

        /// <summary>
        /// Sends with Application.Current as the sender and DisplayAlertMessage as the argument
        /// type. A subscriber must register with the same pair and message name to receive it.
        /// </summary>
        private static void Send(string message, DisplayAlertMessage msg)
            => MessagingCenter.Send<Application, DisplayAlertMessage>(Application.Current, message, msg);

        // Opens the order as a tap on it in the start page's list does (its ItemSelected runs SelectBeleg).
        private async Task<BelegViewModel> OpenBelegAsync(string id)
        {
            // Single throws unless exactly one listed order has this id.
            var beleg = Main.BelegListe.Single(b => b.Id == id);
            await OnMainLoop(() => Main.SelectedBeleg = beleg);
            // Waits until the order page is on top and the main model is no longer busy.
            await WaitFor(() => TopPage() is BelegPage && !Main.IsBusy);
            return beleg;
        }

        /// <summary>
        /// Walks the tree pre-order, so each child comes before its own descendants. The starting
        /// element itself is not included.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));
    }
}
