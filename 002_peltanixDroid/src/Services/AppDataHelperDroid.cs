/*
 * Reads the app version from the Android package manager for shared code that asks through
 * DependencyService.
 */
using peltanix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(AppDataHelperDroid))]

namespace peltanix.Droid.Services
{
    /// <summary>
    /// The installed package's version name.
    /// </summary>
    public class AppDataHelperDroid : IAppDataHelper
    {
        public string GetApplicationVersion()
        {
            var context = Android.App.Application.Context;
            // Flag 0 asks for basic package info only; VersionName is the version string shown to
            // users.
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }
    }
}
