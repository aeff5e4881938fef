using System;

namespace peltanix
{
    public static class Constants
    {
        /// <summary>
        /// Backend base URL; the setting PELTANIX_BACKEND_URL points the app at another backend.
        /// </summary>
        public static readonly string ApplicationURL = Environment.GetEnvironmentVariable("PELTANIX_BACKEND_URL") ?? "https://peltanix.azurewebsites.net";

        /// <summary>
        /// Stands for "never" in the stored sync and sign-in times.
        /// </summary>
        public static readonly DateTime DefaultDate = new DateTime(2000, 1, 1);

        /// <summary>
        /// Version of the local database layout; a change makes the next sync recover and reload.
        /// </summary>
        public static readonly string DbVersion = "1";

        /// <summary>
        /// Version of the thumbnail and preview sizes; a change rebuilds them once.
        /// </summary>
        public static readonly string ImagePreviewVersion = "1";
    }
}
