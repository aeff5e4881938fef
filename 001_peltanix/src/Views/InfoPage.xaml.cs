/*
 * Builds an info screen whose labels are filled once, when the page is constructed, from stored
 * settings, a platform service and a constant. It also provides two button handlers: one
 * regenerates image thumbnails and previews and then confirms with an alert, the other empties the
 * stored notification text.
 */
namespace peltanix.Views
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            // Must run first, because the labels used below are created here.
            InitializeComponent();

            this.lblVersion.Text = DependencyService.Get<IAppDataHelper>().GetApplicationVersion();
            // The pattern gives the weekday name, the date, the 24-hour time and a literal
            // trailing h; the weekday name follows the current culture.
            this.lblLastAuth.Text = "Letzte Anmeldung: " + Helpers.Settings.LastAuthentication.ToString("dddd, dd.MM.yyyy  H:mm:ss \\h");
            this.lblLastSync.Text = "Letzter Sync: " + Helpers.Settings.LastSync.ToString("dddd, dd.MM.yyyy  H:mm:ss \\h");
            this.lblLastStammSync.Text = "Stamm Sync: " + Helpers.Settings.LastStammSync.ToString("dddd, dd.MM.yyyy  H:mm:ss \\h");
            this.lblHasNotifications.Text = "Notifications: " + Helpers.Settings.HasBelegNotifications.ToString();
            this.lblNotifications.Text = Helpers.Settings.BelegNotifications;
            this.lblUserOid.Text = "User OID: " + Helpers.Settings.UserOid;
            this.lblAppSlot.Text = "Slot: " + Constants.ApplicationURL.Replace("https://", "").Replace(".azurewebsites.net", "");
            this.lblDbVersion.Text = "DB Version: " + Helpers.Settings.DbVersion;
            // The year comes from the device clock when the page is built.
            this.copyright.Text = "copyright (c) " + DateTime.Now.Year.ToString() + " jalvevik it-solutions";
        }

        public async void OnBilderLaden(object sender, EventArgs args)
        {
            await Helpers.ImageHelper.CreateAllThumbnailsPreviewsAsync();

            // Shown only after every thumbnail and preview task has finished.
            await this.DisplayAlert("Fertig", "Bilder wurden neu eingelesen.", "OK");
        }

        public void OnForceLogout(object sender, EventArgs args)
        {
            // Only this one setting is cleared; nothing else is reset here.
            Helpers.Settings.BelegNotifications = string.Empty;
        }
    }
}
