/*
 * Gets and sets attachment file times through System.IO, always in UTC, so comparisons do not
 * depend on the device's time zone.
 */
using System;
using System.IO;
using peltanix.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(OpenFileDroid))]

namespace peltanix.Droid.Services
{
    /// <summary>
    /// Modification times of local attachments, in UTC.
    /// </summary>
    public class OpenFileDroid : IOpenFile
    {
        public DateTime GetFileLastModified(string path)
        {
            // A missing file does not throw here; .NET returns a fixed placeholder time instead.
            return File.GetLastWriteTimeUtc(path);
        }

        public void SetFileLastModified(string path, DateTime lastModifiedUtc)
        {
            File.SetLastWriteTimeUtc(path, lastModifiedUtc);
        }
    }
}
