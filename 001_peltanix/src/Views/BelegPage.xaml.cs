/*
 * Builds a tabbed page for one BelegViewModel and saves that view model when the page disappears.
 * Each tab except photos comes in a large-screen or a Handy variant, chosen by device idiom. Tabs
 * are added in a fixed order: info, optional working time, material, photos, summary.
 */
using System;
using Xamarin.Forms;

namespace peltanix.Views
{
    public partial class BelegPage : TabbedPage
    {
        public BelegPage(BelegViewModel beleg, bool HasZeiterfassung = true)
        {
            InitializeComponent();
            // Child tabs inherit this binding context through Xamarin.Forms property inheritance.
            BindingContext = beleg;

            // Only Desktop and Tablet count as large; Phone and every other idiom get the Handy
            // variants.
            var isLargeScreen = (Device.Idiom == TargetIdiom.Desktop || Device.Idiom == TargetIdiom.Tablet);

            if(isLargeScreen)
            {
                Children.Add(new BelegInfo());
            } else
            {
                Children.Add(new Handy.BelegInfoHandy());
            }

            // When false, the working-time tab is skipped and the page has four tabs instead of
            // five.
            if (HasZeiterfassung)
            {
                if(isLargeScreen)
                {
                    Children.Add(new BelegArbeitszeit());
                } else
                {
                    Children.Add(new Handy.BelegArbeitszeitHandy());
                }
            }

            if (isLargeScreen)
            {
                this.Children.Add(new BelegMaterial());
            } else
            {
                this.Children.Add(new Handy.BelegMaterialHandy());
            }
            
            // The photos tab uses the same page on every idiom.
            Children.Add(new BelegFotos());
            
            if (isLargeScreen)
            {
                Children.Add(new BelegZusammenfassung());
            } else
            {
                Children.Add(new Handy.BelegZusammenfassungHandy());
            }
        }

        protected async override void OnDisappearing()
        {
            base.OnDisappearing();

            // Because the method is async void, whatever triggers the page to disappear does not
            // wait for this save to finish.
            await (this.BindingContext as BelegViewModel).SaveBelegExecute();
        }
    }
}
