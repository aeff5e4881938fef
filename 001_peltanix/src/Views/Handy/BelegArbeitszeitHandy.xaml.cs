/*
 * While shown, the page updates the elapsed time of each open work-time entry every second, then
 * loads each entry's Zulagen; on leaving it saves the Beleg. A run counter ties each timer to one
 * appearance so that older timers stop.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using peltanix.Converters;

namespace peltanix.Views.Handy
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BelegArbeitszeitHandy : ContentPage
	{
		int _timerLauf;

		public BelegArbeitszeitHandy ()
		{
			InitializeComponent ();
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();

				var beleg = this.BindingContext as BelegViewModel;

				// For example, a second appearance gives lauf 2; leaving raises _timerLauf to 3,
				// so that timer returns false on its next tick.
				var lauf = ++_timerLauf;
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					
					if(beleg != null)
					{
						if(beleg.Arbeitszeiten != null)
						{
							// Entries without Bis are still running.
							foreach (var item in beleg.Arbeitszeiten.Where(a => a.Bis.HasValue == false))
							{
								if(item.Von != default)
								{
									// Entries starting in the future keep their previous Timer.
									if(item.Von < DateTime.Now)
									{
										item.Timer = DateTime.Now - item.Von.Value;
									}
									
								}
							}
						}
					}

					// The timer fires every second while the page is shown; leaving it or
					// appearing again ends it.
					return lauf == _timerLauf;
				});

				// Loads run one after another over a separate list built before the first await.
				foreach (var a in beleg.Arbeitszeiten.ToList()) {
					await a.LoadZulagenAsync ();
				}

		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();
			_timerLauf++;

			// Runs after the timer is ended, on every disappearance.
			await (this.BindingContext as BelegViewModel).SaveBelegExecute();

		}



	}
}
