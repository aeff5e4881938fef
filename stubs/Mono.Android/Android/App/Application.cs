// Stand-in for Android.App.Application: the application context, whose package is the head assembly.
using System.Reflection;
using Android.Content;

namespace Android.App
{
    public class Application : Context
    {
        internal Application(Assembly package)
        {
            Package = package;
        }

        /// <summary>The application context; set when the first activity is created.</summary>
        public static Context Context { get; internal set; }

        internal Assembly Package { get; }

        public override Context ApplicationContext => this;
    }
}
