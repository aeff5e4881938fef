/*
 * Code-behind for an article list page: it resets its view model's HasAppeared flag when a page of
 * exactly this type is popped from the main navigation stack, and tapping a row focuses that row's
 * number entry unless the row is selected.
 */
using peltanix.Controls;
using peltanix.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace peltanix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtikelListe : BasePage
    {
		public ArtikelListe ()
		{
			InitializeComponent ();
            NavigationPage parent = Application.Current.MainPage as NavigationPage;
            if (parent != null)
            {
                // Subscription only happens when the main page is a NavigationPage, and the
                // handler then runs for every pop on that stack.
                parent.Popped += parent_Popped;
            }
        }

        private void parent_Popped(object sender, NavigationEventArgs e)
        {
            ArtikelListeViewModel vm = BindingContext as ArtikelListeViewModel;
            var currentPage = e.Page;
            Type t = currentPage.GetType();
            // The type check is exact, so popped subclasses don't match; the flag reset uses this
            // page's BindingContext.
            if (vm != null && t == typeof(ArtikelListe))
            {
                vm.HasAppeared = false;
            }
        }

        private void ViewCell_Tapped(object sender, EventArgs e)
        {
            ViewCell cell = (ViewCell)sender;
            Entry entry = cell.FindByName<Entry>("NumEntry");
            ArtikelViewModel vm = cell.BindingContext as ArtikelViewModel;
            // Only unselected rows get focus; FindByName may return null, hence the conditional
            // call.
            if (!vm.Selected)
            {
                entry?.Focus();
            }
        }
    }
}
