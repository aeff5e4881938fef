using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace peltanix.Tests
{
    /// <summary>
    /// Points the app data folder (settings, store, attachments) at a fresh folder for each test.
    /// </summary>
    public abstract class AppDataTest : IDisposable
    {
        protected readonly string DataFolder;

        protected AppDataTest()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "peltanix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        public virtual void Dispose()
        {
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
