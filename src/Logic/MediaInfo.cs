using RenveTec.ViewModels.GlobalUser;
using System.IO;
using Xamarin.Essentials;

namespace RenveTec.Logic
{
    public enum MediaFrom
    {
        None,
        Camera,
        Gallery,
        Files
    }

    /// <summary>
    /// One item attached to a form: a picked file, or a folder or link to create.
    /// </summary>
    public class MediaInfo : BaseNotifyPropertyChanged
    {
        string _name;
        string _link;
        bool _nameEditEnable;
        string _savedName;
        string _savedLink;

        public int ID { get; } = GlobalUserVM.Instance.LocalUniqueIdentifier;
        public MobileFileType FileType { get; }
        public MediaFrom MediaFrom { get; }
        public FileResult Media { get; set; }

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Link { get => _link; set => Set(ref _link, value); }
        public bool NameEditEnable { get => _nameEditEnable; private set => Set(ref _nameEditEnable, value); }

        public string Icon => (string)typeof(FileConstants).GetField(FileType + "_icon").GetValue(null);
        public bool IsShowable => Media != null;

        /// <summary>
        /// Folders and links start with the translated type name, so they can be published unrenamed.
        /// </summary>
        public MediaInfo(MobileFileType fileType, MediaFrom mediaFrom)
        {
            FileType = fileType;
            MediaFrom = mediaFrom;
            Name = TranslateManager.GetString(fileType.ToString());
        }

        public string GetFilePath() => Media?.FullPath;

        /// <summary>
        /// Entering rename mode keeps the current name and link for a cancel; leaving it keeps the edits.
        /// </summary>
        public void SetFileNameEditable(bool editable)
        {
            if (editable)
            {
                _savedName = Name;
                _savedLink = Link;
            }
            NameEditEnable = editable;
        }

        public void CancelFileNameEditable()
        {
            Name = _savedName;
            Link = _savedLink;
            NameEditEnable = false;
        }

        public Task<MobileDocumentVM> ConvertToDocumentVM(int? commentID, int? actionID, int folderID)
        {
            return Task.FromResult(new MobileDocumentVM
            {
                Name = Name + Path.GetExtension(Media?.FileName),
                FileType = FileType,
                FolderID = folderID,
                CommentID = commentID,
                ActionID = actionID,
                FileSize = Media == null ? 0 : new FileInfo(Media.FullPath).Length,
                FilePath = Link
            });
        }
    }
}
