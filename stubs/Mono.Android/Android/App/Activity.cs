// Stand-in for Android.App.Activity: a Context whose OnCreate the host calls in place of the OS.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity()
        {
            // The first activity names the application package: the assembly that declares it (the head).
            if (Application.Context == null)
                Application.Context = new Application(GetType().Assembly);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        /// <summary>What the OS does when it starts the activity: runs OnCreate.</summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }
}
