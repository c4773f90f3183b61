using RenveTec.Logic.Grouping;
using RenveTecCommon.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenveTec.Logic.EntityCreation
{
    public class DocumentForm : BaseForm
    {
        public ObservableCollection<FolderByAreaGroup> FolderByAreaGroup { get; set; } = new ObservableCollection<FolderByAreaGroup>();
        public Action CanCreateCallback { get; set; }
        public int FolderID { get; set; } = -1;
        /// <summary>
        /// ID keeps -1 until a caller assigns it.
        /// </summary>
        public int ID { get; set; } = -1;

        /// <summary>
        /// Needs at least one media, and the first failing item returns false. Images need a file
        /// path, vectors, folders and links a name, and other types need Media plus a valid storage check.
        /// </summary>
        public bool CanCreate
        {
            get
            {
                if (MediaInfoList.Count == 0)
                {
                    return false;
                }

                foreach (var media in MediaInfoList)
                {
                    if (media is null)
                    {
                        return false;
                    }

                    switch (media.FileType)
                    {
                        case MobileFileType.Image:
                            string mediaPath = media.GetFilePath();
                            if (string.IsNullOrEmpty(mediaPath))
                            {
                                return false;
                            }
                            break;
                        case MobileFileType.Vector:
                        case MobileFileType.Folder:
                        case MobileFileType.Link:
                            if (string.IsNullOrEmpty(media.Name))
                            {
                                return false;
                            }
                            break;
                        default:
                            // The storage check runs again for each such item.
                            if (media.Media is null || !StorageChecking.CheckValidity())
                            {
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
        }

        public DocumentForm(int folderID)
        {
            FolderID = folderID;
            // CanCreate is computed, so nothing notifies on its own. Owners call this after media
            // changes, and the storage check when the site's figures arrive, to refresh bindings.
            CanCreateCallback = () => OnPropertyChanged(nameof(CanCreate));
            StorageChecking.PropertyChanged += (s, e) => CanCreateCallback();
        }

        public List<int> GetPinnedFolders()
        {
            List<int> pinnedFolderIDs = new List<int>();
            foreach (var group in FolderByAreaGroup)
            {
                // IDs selected in more than one group are kept twice.
                pinnedFolderIDs.AddRange(group
                                                .Where(pin => pin.IsSelected)
                                                .Select(pin => pin.ObjectItem.ID));
            }
            return pinnedFolderIDs;
        }
    }
}
