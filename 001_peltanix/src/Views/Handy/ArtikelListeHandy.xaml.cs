/*
 * Code-behind for a phone article list that clears its view model's HasAppeared flag when a page
 * of this type is popped, and focuses a cell's number entry on tap.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views.Handy
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtikelListeHandy : BasePage
    {
        public ArtikelListeHandy()
        {
            InitializeComponent();

            // The handler is attached only when the main page is a MasterDetailPage whose Detail
            // is a NavigationPage, so other layouts never reset the flag.
            var parent = Application.Current.MainPage as MasterDetailPage;
            if (parent != null)
            {
                var detail = parent.Detail as NavigationPage;
                if (detail != null)
                    detail.Popped += parent_Popped;
            }
        }

        void parent_Popped(object sender, NavigationEventArgs e)
        {
            var vm = this.BindingContext as ArtikelListeViewModel;
            // An exact type comparison, so pages derived from this one do not match.
            if (vm != null && e.Page.GetType() == typeof(Views.Handy.ArtikelListeHandy))
            {
                vm.HasAppeared = false;
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            var NumEntry = viewCell.FindByName<Entry>("NumEntry");
            var artikel = viewCell.BindingContext as ArtikelViewModel;
            // Focus goes to the entry only for items not yet selected.
            if (!artikel.Selected)
            {
                NumEntry?.Focus();
            }
        }
    }
}
