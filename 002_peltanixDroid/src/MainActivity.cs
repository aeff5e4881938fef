/*
 * Android launch activity that registers itself with the current-activity plugin, then initialises
 * Forms, then loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Forms.Platform.Android;

// The sign-in of this build is the stand-in in stubs/SignIn (see README).
[assembly: Xamarin.Forms.Dependency(typeof(peltanix.SignIn.SignInAuthenticator))]

namespace peltanix.Droid
{
    /// <summary>
    /// Handling screen size and orientation changes itself keeps the activity, and the loaded App,
    /// from being recreated on rotation.
    /// </summary>
    [Activity(Label = "peltanix", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
