/*
 * Runs a page that shows a document's work times and updates the elapsed time of each open entry
 * every second while the page is visible. On appearing it starts that tick and loads Zulagen for
 * each entry; on disappearing it ends the tick and saves the document.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegArbeitszeit : ContentPage
    {
        /// <summary>
        /// Counts appearances. Each timer keeps the value from its start and stops once this moves
        /// on.
        /// </summary>
        int _timerLauf;

        public BelegArbeitszeit()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            BelegViewModel beleg = BindingContext as BelegViewModel;

            var lauf = ++_timerLauf;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (beleg != null && beleg.Arbeitszeiten != null)
                {
                    foreach (ArbeitszeitViewModel zeit in beleg.Arbeitszeiten.Where(a => !a.Bis.HasValue))
                    {
                        // Entries with no start, or a start later than now, keep their previous
                        // Timer value.
                        if (zeit.Von.HasValue)
                            if (zeit.Von.Value < DateTime.Now)
                                zeit.Timer = DateTime.Now - zeit.Von.Value;
                    }
                }
                // The tick runs while the page is shown; leaving it or appearing again ends it.
                return lauf == _timerLauf;
            });

            foreach (var item in beleg.Arbeitszeiten.ToList())
            {
                await item.LoadZulagenAsync();
            }
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            // Bumping the counter makes the running tick return false on its next call, before the
            // save begins.
            _timerLauf++;

            await (BindingContext as BelegViewModel).SaveBelegExecute();
        }
    }
}
