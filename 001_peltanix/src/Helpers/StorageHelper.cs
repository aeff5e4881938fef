using PCLStorage;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace peltanix.Helpers
{
    /// <summary>
    /// Where attachments and signatures lie in local storage. An attachment is stored as
    /// BelegDokument/&lt;document id&gt;&lt;extension of its Filename&gt;, its thumbnail and preview as
    /// Thumbnails/&lt;id&gt;-thumb&lt;ext&gt; and Previews/&lt;id&gt;-preview&lt;ext&gt; (ImageHelper's scheme), a
    /// signature as Unterschrift/&lt;order id&gt;.&lt;ext&gt;.
    /// </summary>
    public static class StorageHelper
    {
        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp" };

        public static bool IsImageFile(string fileName)
        {
            return fileName != null && ImageExtensions.Contains(Path.GetExtension(fileName).ToLowerInvariant());
        }

        /// <summary>
        /// The file name alone, also the blob name below "beleg-&lt;BelegId&gt;/".
        /// </summary>
        public static string GetShortLocalBelegDokumentPath(BelegDokument doc)
        {
            return doc.Id + Path.GetExtension(doc.Filename);
        }

        /// <summary>
        /// Relative to local storage.
        /// </summary>
        public static string GetLocalBelegDokumentPath(BelegDokument doc)
        {
            return Path.Combine("BelegDokument", GetShortLocalBelegDokumentPath(doc));
        }

        public static string GetFullLocalBelegDokumentThumbnailPath(BelegDokument doc)
        {
            return GetThumbnailPath(GetShortLocalBelegDokumentPath(doc));
        }

        public static string GetFullLocalBelegDokumentPreviewPath(BelegDokument doc)
        {
            return GetPreviewPath(GetShortLocalBelegDokumentPath(doc));
        }

        public static string GetThumbnailPath(string path)
        {
            return GetResizedPath(path, "Thumbnails", "-thumb");
        }

        public static string GetPreviewPath(string path)
        {
            return GetResizedPath(path, "Previews", "-preview");
        }

        private static string GetResizedPath(string path, string folder, string postfix)
        {
            return Path.Combine(FileSystem.Current.LocalStorage.Path, folder, Path.GetFileNameWithoutExtension(path) + postfix + Path.GetExtension(path));
        }

        public static string GetBelegDokumentIDFromFile(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        public static string GetLocalBelegUnterschriftPath(string belegId, string extension)
        {
            return Path.Combine("Unterschrift", belegId + "." + extension);
        }

        public static string GetBelegIdFromUnterschriftFile(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// Deletes the attachment's file with its thumbnail and preview.
        /// </summary>
        public static Task DeleteBelegDokumentAsync(BelegDokument doc)
        {
            var root = FileSystem.Current.LocalStorage.Path;
            foreach (var path in new[] { Path.Combine(root, GetLocalBelegDokumentPath(doc)), GetFullLocalBelegDokumentThumbnailPath(doc), GetFullLocalBelegDokumentPreviewPath(doc) })
            {
                if (File.Exists(path)) File.Delete(path);
            }
            return Task.CompletedTask;
        }
    }
}
