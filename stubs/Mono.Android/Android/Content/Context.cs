// Stand-in for Android.Content.Context: application context, package name and package manager.
using Android.App;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Application.Context;

        /// <summary>The name of the head assembly.</summary>
        public virtual string PackageName => ((Application)Application.Context)?.Package.GetName().Name;

        public virtual PackageManager PackageManager => new PackageManager();
    }
}
