// Stand-in for the Xamarin.Essentials package (its netstandard build throws): the phone dialer and
// the launcher write their request to the console; the file picker returns the file named by the
// environment variable PELTANIX_PICK_FILE (unset: the user cancelled).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            Console.WriteLine("PhoneDialer: call " + number);
        }
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(FullPath));
        }
    }

    public class FileResult : ReadOnlyFile
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync()
        {
            var path = Environment.GetEnvironmentVariable("PELTANIX_PICK_FILE");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest(string title, ReadOnlyFile file)
        {
            Title = title;
            File = file;
        }

        public string Title { get; }
        public ReadOnlyFile File { get; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(OpenFileRequest request)
        {
            Console.WriteLine("Launcher: open " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }
}
