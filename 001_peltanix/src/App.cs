using Xamarin.Forms;

namespace peltanix
{
    /// <summary>
    /// The application: registers the services, shows the alerts and action sheets the view models
    /// ask for, and starts with the MainViewModel, which sets the main page.
    /// </summary>
    public class App : Application
    {
        private readonly MainViewModel _mainViewModel;

        public App()
        {
            ServiceLocator.Instance.Add<ICloudService, PeltanixManager>();
            ServiceLocator.Instance.Add<IWeatherService, WeatherService>();
            ServiceLocator.Instance.Add<ILocalBelegService, LocalBelegService>();

            MessagingCenter.Subscribe<Application, DisplayAlertMessage>(this, "ShowAlert", (sender, msg) =>
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Without an Accept text the alert has one button and answers false.
                    bool accepted = false;
                    if (msg.Accept == null)
                        await MainPage.DisplayAlert(msg.Title, msg.Message, msg.Cancel);
                    else
                        accepted = await MainPage.DisplayAlert(msg.Title, msg.Message, msg.Accept, msg.Cancel);
                    msg.OnCompleted?.Invoke(accepted);
                }));

            MessagingCenter.Subscribe<Application, DisplayAlertMessage>(this, "ShowActionSheet", (sender, msg) =>
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var choice = await MainPage.DisplayActionSheet(msg.Title, msg.Cancel, null, msg.Choices.ToArray());
                    msg.OnActionCompleted?.Invoke(choice);
                }));

            _mainViewModel = new MainViewModel();
        }

        protected override void OnStart()
        {
            NavigationHelper.CheckForSync(_mainViewModel);
        }

        protected override void OnResume()
        {
            NavigationHelper.CheckForSync(_mainViewModel);
        }
    }
}
