/*
 * Holds the media attached to a form being filled in and keeps a StorageChecking instance told
 * about the current media. Each change to the list is followed by UpdateStorage, called with a
 * fresh copy of the list. IsValidMedia then asks that checker whether the files fit.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace RenveTec.Logic.EntityCreation
{
    public class BaseForm : BaseNotifyPropertyChanged
    {
        private ObservableCollection<MediaInfo> _mediaInfoList = new ObservableCollection<MediaInfo>();

        public ObservableCollection<MediaInfo> MediaInfoList
        { 
            get => _mediaInfoList;
            set
            {
                Set(ref _mediaInfoList, value, "MediaInfoList");
                // Replacing the whole list also resyncs storage, using a copy of the new list.
                StorageChecking.UpdateStorage(new List<MediaInfo>(value));
            }
        }

        /// <summary>
        /// Every domain that DomainConstants gives an icon, the dashboard's "All" excepted.
        /// </summary>
        protected static List<DomainObject> Domains()
        {
            // Picks DomainConstants fields whose names end in "_icon" and cuts off those five
            // characters, so a field named "Water_icon" yields a domain named "Water".
            return typeof(DomainConstants).GetFields().Select(f => f.Name).Where(n => n.EndsWith("_icon") && n != "All_icon")
                .Select(n => new DomainObject(n.Substring(0, n.Length - 5))).ToList();
        }

        /// <summary>
        /// An empty list counts as valid without consulting the storage check.
        /// </summary>
        public bool IsValidMedia => (MediaInfoList.Count == 0 || (MediaInfoList.Count > 0 && StorageChecking.CheckValidity()));

        public void RemoveAndDeleteMediaFile(int id)
        {
            // If no media has this ID, the result is null and Remove finds nothing to take out,
            // but storage is still resynced.
            var mediaToDelete = MediaInfoList.Where(m => m.ID == id).FirstOrDefault();
            MediaInfoList.Remove(mediaToDelete);
            StorageChecking.UpdateStorage(new List<MediaInfo>(MediaInfoList));
        }

        public void RemoveAndDeleteAllMediaFiles()
        {
            // Items are removed one at a time from the end, so each removal raises its own
            // collection notification.
            for (int i = MediaInfoList.Count - 1; i >= 0; i--)
            {
                MediaInfoList.RemoveAt(i);
            }

            // Storage is told once, after the loop, with the now-empty list.
            StorageChecking.UpdateStorage(new List<MediaInfo>(MediaInfoList));
        }

        public StorageChecking StorageChecking { get; set; } = new StorageChecking();
    }
}
