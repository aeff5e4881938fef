// Stand-in for Android.Content.PM.PackageManager/PackageInfo: the one installed package is the head
// assembly; its VersionName is the assembly's version.
using System;
using System.Reflection;
using Android.App;

namespace Android.Content.PM
{
    // No flag changes what is returned here; callers pass 0.
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var app = (Application)Application.Context;
            if (app == null || packageName != app.PackageName)
                throw new NameNotFoundException(packageName);

            var version = app.Package.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? app.Package.GetName().Version.ToString();
            // The SDK may append "+<commit>" to the informational version.
            var plus = version.IndexOf('+');
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = plus < 0 ? version : version.Substring(0, plus)
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}
