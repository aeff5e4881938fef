/*
 * Derives scaled copies of stored document images: a 150x150 thumbnail in the Thumbnails folder
 * and a 1000x800 preview in Previews, both read from the BelegDokument folder of local storage.
 * Both entry points pass their size, folder and name suffix to CreateResizedImageAsync. That
 * method skips the work when the copy already exists and leaves the actual scaling to a platform
 * IResizeImage service. CreateAllThumbnailsPreviewsAsync walks every file in BelegDokument and
 * makes both copies for each.
 */
using PCLStorage;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using static peltanix.Helpers.ErrorCodes;

namespace peltanix.Helpers
{
    public class ImageHelper
    {
        public static async Task<bool> CreateThumbnailAsync(string filename)
        {
            // Non-image files count as success, so the loop over all documents passes over them
            // without an error.
            if (!StorageHelper.IsImageFile(filename)) return true;
            string foldername = "Thumbnails";
            string postfix = "-thumb";
            int width = 150;
            int height = 150;
            return await CreateResizedImageAsync(filename, foldername, postfix, width, height);
        }

        public static async Task<bool> CreatePreviewAsync(string filename)
        {
            if (!StorageHelper.IsImageFile(filename)) return true;
            string foldername = "Previews";
            string postfix = "-preview";
            int width = 1000;
            int height = 800;
            return await CreateResizedImageAsync(filename, foldername, postfix, width, height);
        }

        public static async Task<bool> CreateResizedImageAsync(string filename, string foldername, string postfix, int width, int height)
        {
            try
            {
                IFolder rootFolder = FileSystem.Current.LocalStorage;
                string thumbPath;
                // On UWP the path stays relative to local storage; elsewhere it is made absolute
                // under rootFolder.Path. For 'a.jpg' with '-thumb', the relative part is
                // 'Thumbnails/a-thumb.jpg'.
                if (Device.RuntimePlatform == Device.UWP)
                {
                    thumbPath = System.IO.Path.Combine(foldername, System.IO.Path.GetFileNameWithoutExtension(filename) + postfix + System.IO.Path.GetExtension(filename));
                }
                else
                {
                    thumbPath = System.IO.Path.Combine(rootFolder.Path, System.IO.Path.Combine(foldername, System.IO.Path.GetFileNameWithoutExtension(filename) + postfix + System.IO.Path.GetExtension(filename)));
                }

                // test ob das Thumbnail bereits existiert
                if (await rootFolder.CheckExistsAsync(thumbPath) == ExistenceCheckResult.FileExists)
                {
                    // An existing copy is never regenerated, so a changed original keeps its old
                    // thumbnail or preview until that copy is deleted.
                    return true;
                }

                // Folder anlegen wenn nicht gefunden
                await rootFolder.CreateFolderAsync(foldername, CreationCollisionOption.OpenIfExists);

                // BelegDokumentfolder setzen
                filename = System.IO.Path.Combine("BelegDokument", filename);

                // test ob das original auch existiert
                if (await rootFolder.CheckExistsAsync(filename) == ExistenceCheckResult.FileExists)
                {
                    IFile picFile = await rootFolder.GetFileAsync(filename);

                    // The whole original is copied into a byte array because the resize service
                    // takes bytes, not a stream.
                    using (var stream = await picFile.OpenAsync(FileAccess.ReadAndWrite))
                    {
                        byte[] buffer;
                        using (var ms = new System.IO.MemoryStream())
                        {
                            stream.CopyTo(ms);
                            buffer = ms.ToArray();
                        }
                        // Width and height are passed as given; the scaling itself, including any
                        // handling of aspect ratio, happens in the platform implementation.
                        var smallImage = await DependencyService.Get<IResizeImage>().ResizeImageAsync(buffer, width, height);
                        GC.Collect();
                        using (var thumb = new System.IO.MemoryStream(smallImage))
                        {
                            IFile thumbFile = await rootFolder.CreateFileAsync(thumbPath, CreationCollisionOption.OpenIfExists);
                            using (var thumbStream = await thumbFile.OpenAsync(FileAccess.ReadAndWrite))
                            {
                                thumb.Position = 0;
                                await thumb.CopyToAsync(thumbStream);
                            }
                        }
                    }
                    return true;
                }
                else
                {
                    // A missing original returns false without showing a message, unlike the
                    // exception path.
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the resize service, is reported to the user with
                // CM_ERROR_IMAGERESIZE and turns into false.
                NavigationHelper.ShowExceptionMessage(ErrorCode.CM_ERROR_IMAGERESIZE, ex, "CreateResizedImageAsync");
                GC.Collect();
                return false;
            }
        }

        public static async Task<bool> CreateAllThumbnailsPreviewsAsync()
        {
            IFolder rootFolder = FileSystem.Current.LocalStorage;
            // BelegDokument folder suchen
            if (await rootFolder.CheckExistsAsync("BelegDokument") == ExistenceCheckResult.FolderExists)
            {
                IFolder belegDokumentFolder = await rootFolder.GetFolderAsync("BelegDokument");
                IList<IFile> dokusOnDisk = await belegDokumentFolder.GetFilesAsync();
                foreach (IFile file in dokusOnDisk)
                {
                    await CreateThumbnailAsync(file.Name);
                    await CreatePreviewAsync(file.Name);
                }
            }
            // Per-file results are ignored, so this returns true whenever it finishes, even if
            // some copies failed or BelegDokument does not exist.
            return true;
        }
    }    
}
