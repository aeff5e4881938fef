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
		public BelegArbeitszeitHandy ()
		{
			InitializeComponent ();
		}


		protected override async void OnAppearing()
		{
			base.OnAppearing();

				var beleg = this.BindingContext as BelegViewModel;

				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					
					if(beleg != null)
					{
						if(beleg.Arbeitszeiten != null)
						{
							// Only open entries without an end time get a live timer, once their
							// start is past.
							foreach (var item in beleg.Arbeitszeiten.Where(a => a.Bis.HasValue == false))
							{
								if(item.Von != default)
								{
									if(item.Von < DateTime.Now)
									{
										item.Timer = DateTime.Now - item.Von.Value;
									}
									
								}
							}
						}
					}

					// Returning true keeps this timer firing every second.
					return true;
				});

				// Snapshot, so awaits may change Arbeitszeiten without breaking enumeration.
				foreach (var a in beleg.Arbeitszeiten.ToList()) {
					await a.LoadZulagenAsync ();
				}

		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();

			await (this.BindingContext as BelegViewModel).SaveBelegExecute();

		}



	}
}
