/*
 * Saves the bound BelegViewModel whenever the page disappears and rearranges the layout to fit its
 * size. Wide non-iOS screens put the main content side by side with a vertical suggestion list;
 * otherwise content stacks vertically and suggestions scroll horizontally.
 */
using MvvmHelpers;
using Plugin.Media;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BelegMaterialHandy : ContentPage
    {
        /// <summary>
        /// Last allocated size; both start at zero, so the first non-zero allocation differs and
        /// sets the orientation.
        /// </summary>
        double width;
        double height;


        public BelegMaterialHandy()
        {
            InitializeComponent();
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            BelegViewModel model = (BindingContext as BelegViewModel);
            await model.SaveBelegExecute();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Size can be allocated repeatedly with the same values; only a change re-applies the
            // orientation.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // For example, 800 by 400 on Android is wider than tall and goes horizontal, while
                // iOS always takes the vertical branch.
                if (this.width > this.height && Device.RuntimePlatform != Device.iOS)
                {
                    MainStackLayout.Orientation = StackOrientation.Horizontal;

                    SuggestionScrollView.Orientation = ScrollOrientation.Vertical;
                    SuggestionStackLayout.Orientation = StackOrientation.Vertical;
                }
                else
                {
                    MainStackLayout.Orientation = StackOrientation.Vertical;

                    SuggestionScrollView.Orientation = ScrollOrientation.Horizontal;
                    SuggestionStackLayout.Orientation = StackOrientation.Horizontal;
                }
            }
        }
    }
}
