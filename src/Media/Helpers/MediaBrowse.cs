using RenveTec.Logic;
using RenveTec.Logic.Services;
using RenveTec.Translate;
using RenveTec.ViewModels.GlobalUser;
using System.IO;
using Xamarin.Essentials;

namespace RenveTec.Media.Helpers
{
    /// <summary>
    /// Picks media on the device and opens files and links.
    /// </summary>
    public static class MediaBrowse
    {
        /// <summary>
        /// Asks for camera, gallery or files; null when cancelled.
        /// </summary>
        public static async Task<List<MediaInfo>> StartProcess()
        {
            string camera = Lang.ResourceManager.GetString("TakePhoto");
            string gallery = Lang.ResourceManager.GetString("ChoosePhoto");
            string files = Lang.ResourceManager.GetString("ChooseFiles");
            string choice = await Application.Current.MainPage.DisplayActionSheet(null, Lang.Cancel, null, camera, gallery, files);

            if (choice == files)
            {
                IEnumerable<FileResult> picked = await FilePicker.PickMultipleAsync();
                return picked?.Select(f => Wrap(f, f.ContentType.StartsWith("image/") ? MobileFileType.Image : MobileFileType.Doc, MediaFrom.Files)).ToList();
            }
            if (choice != camera && choice != gallery)
                return null;

            FileResult photo = choice == camera ? await MediaPicker.CapturePhotoAsync() : await MediaPicker.PickPhotoAsync();
            if (photo == null)
                return null;
            return new List<MediaInfo> { Wrap(photo, MobileFileType.Image, choice == camera ? MediaFrom.Camera : MediaFrom.Gallery) };
        }

        static MediaInfo Wrap(FileResult file, MobileFileType fileType, MediaFrom from)
        {
            return new MediaInfo(fileType, from) { Media = file, Name = Path.GetFileNameWithoutExtension(file.FileName) };
        }

        /// <summary>
        /// Opens the media's file, or else filePath: a web address in the browser, a local file in its app.
        /// </summary>
        public static void Open(MediaInfo mediaInfo, string filePath = null)
        {
            string path = mediaInfo?.GetFilePath() ?? filePath;
            if (path.StartsWith("http"))
                Browser.OpenAsync(path);
            else
                Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(path) });
        }

        /// <summary>
        /// Downloads the document into the cache and opens it; returns its path, or null on failure.
        /// </summary>
        public static async Task<string> DownloadAndOpen(Document document, Action<double> progress)
        {
            try
            {
                string path = Path.Combine(FileSystem.CacheDirectory, document.VM.Name);
                // The service appends chunks, so a file left by an earlier attempt goes first.
                File.Delete(path);
                if (!await new DocumentService().DownloadDocument(GlobalUserVM.Instance.CurrentArea, document.VM.ID, path, progress))
                    return null;
                Open(null, path);
                return path;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
