// Stands in for the Xamarin.Essentials package (pickers, launcher, browser): there is no device here, so picks are queued beforehand and opens are recorded.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileBase
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            [".jpg"] = "image/jpeg", [".jpeg"] = "image/jpeg", [".png"] = "image/png", [".gif"] = "image/gif",
            [".mp4"] = "video/mp4", [".pdf"] = "application/pdf", [".txt"] = "text/plain",
        };

        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        /// <summary>
        /// The MIME type comes from this fixed extension table, not the platform; any other
        /// extension gives application/octet-stream.
        /// </summary>
        public string ContentType => types.TryGetValue(Path.GetExtension(FullPath).ToLowerInvariant(), out string type) ? type : "application/octet-stream";
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public static class FilePicker
    {
        // One queue for every picker: a queued file goes to whichever of camera, gallery or files is opened next.
        public static Queue<string> Pending => MediaPicker.Pending;

        public static Task<IEnumerable<FileResult>> PickMultipleAsync()
        {
            // Every queued file is taken at once; with none queued the result is an empty list.
            var picked = Pending.Select(path => new FileResult(path)).ToList();
            Pending.Clear();
            return Task.FromResult<IEnumerable<FileResult>>(picked);
        }
    }

    public static class MediaPicker
    {
        public static Queue<string> Pending { get; } = new Queue<string>();

        /// <summary>
        /// The camera takes from the same queue as the gallery.
        /// </summary>
        public static Task<FileResult> CapturePhotoAsync() => PickPhotoAsync();

        public static Task<FileResult> PickPhotoAsync() =>
            Task.FromResult(Pending.Count > 0 ? new FileResult(Pending.Dequeue()) : null);
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static ObservableCollection<string> Opened { get; } = new ObservableCollection<string>();

        public static Task OpenAsync(OpenFileRequest request)
        {
            Opened.Add(request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static ObservableCollection<string> Opened { get; } = new ObservableCollection<string>();

        public static Task OpenAsync(string uri)
        {
            Opened.Add(uri);
            return Task.CompletedTask;
        }
    }
}
