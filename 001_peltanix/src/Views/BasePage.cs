using Xamarin.Forms;

namespace peltanix
{
    /// <summary>
    /// Page base that hands appearing, disappearing and the back button on to its view model.
    /// </summary>
    public class BasePage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as ViewModelBase)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as ViewModelBase)?.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModelBase vm && vm.OnBackButtonPressed())
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }
    }
}
