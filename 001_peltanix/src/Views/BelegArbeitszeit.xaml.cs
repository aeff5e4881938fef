using System;
using System.Linq;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegArbeitszeit : ContentPage
    {
        public BelegArbeitszeit()
        {
            InitializeComponent();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            BelegViewModel beleg = BindingContext as BelegViewModel;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (beleg != null && beleg.Arbeitszeiten != null)
                {
                    foreach (ArbeitszeitViewModel zeit in beleg.Arbeitszeiten.Where(a => !a.Bis.HasValue))
                    {
                        // Entries starting in the future are skipped, so Timer never goes
                        // negative.
                        if (zeit.Von.HasValue)
                            if (zeit.Von.Value < DateTime.Now)
                                zeit.Timer = DateTime.Now - zeit.Von.Value;
                    }
                }
                // Returning true keeps the one-second tick running; nothing here stops it.
                return true;
            });

            // ToList takes a snapshot, so changes to Arbeitszeiten during the awaits don't break
            // the loop.
            foreach (var item in beleg.Arbeitszeiten.ToList())
            {
                await item.LoadZulagenAsync();
            }
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            await (BindingContext as BelegViewModel).SaveBelegExecute();
        }
    }
}
