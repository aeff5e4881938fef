// Stand-in for the Xam.Plugin.Media package: the camera "takes" or the gallery "picks" a copy of
// the image file named by the environment variable PELTANIX_CAMERA_IMAGE; unset means the user
// cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileMedia();
    }

    class FileMedia : IMedia
    {
        static string ImageSetting => Environment.GetEnvironmentVariable("PELTANIX_CAMERA_IMAGE");

        public bool IsCameraAvailable => !string.IsNullOrEmpty(ImageSetting) && File.Exists(ImageSetting);

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(CopyImage(options?.Directory, options?.Name));
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            return Task.FromResult(CopyImage(null, null));
        }

        /// <summary>
        /// Copies the image into "Media" (and the given sub folder) in the app data folder; without a
        /// name the copy gets a new unique one.
        /// </summary>
        static MediaFile CopyImage(string directory, string name)
        {
            var source = ImageSetting;
            if (string.IsNullOrEmpty(source)) return null;

            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Media", directory ?? "");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, string.IsNullOrEmpty(name) ? "IMG_" + Guid.NewGuid().ToString("N") + Path.GetExtension(source) : name);
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}
