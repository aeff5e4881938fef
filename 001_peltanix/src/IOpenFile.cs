using System;

namespace peltanix
{
    /// <summary>
    /// File times of local attachments, from the platform (DependencyService).
    /// </summary>
    public interface IOpenFile
    {
        DateTime GetFileLastModified(string path);
        void SetFileLastModified(string path, DateTime lastModifiedUtc);
    }
}
