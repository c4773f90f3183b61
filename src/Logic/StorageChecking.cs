/*
 * Adds the site's disk use, fetched from SiteService, to the size of the files attached to a form
 * and compares the total with the site's limit, notifying the bound label and colour. The
 * constructor starts the load without awaiting it, so until it finishes the used space and the
 * limit are both 0. A null answer also leaves both at 0, so any attached file then makes the total
 * invalid.
 */
using RenveTec.Logic.Services;
using RenveTec.ViewModels.GlobalUser;
using System.IO;

namespace RenveTec.Logic
{
    /// <summary>
    /// Disk use of the site plus the files attached to a form, in MB, against the site's limit.
    /// </summary>
    public class StorageChecking : BaseNotifyPropertyChanged
    {
        double _usedMb;
        double _mediaMb;
        double _storageLimit;

        public string StorageLabel => Math.Round(_usedMb + _mediaMb, 2).ToString();
        public Color UsageColor => CheckValidity() ? Color.White : Color.Red;
        public double StorageLimit { get => _storageLimit; private set => Set(ref _storageLimit, value); }

        public StorageChecking()
        {
            LoadSiteUsage();
        }

        async void LoadSiteUsage()
        {
            MobileSiteDiskUsage usage = await new SiteService().GetDiskUsageForSiteInMb(GlobalUserVM.Instance.CurrentSite.ID);
            _usedMb = usage?.UsedMb ?? 0;
            StorageLimit = usage?.LimitMb ?? 0;
            Refresh();
        }

        public void UpdateStorage(List<MediaInfo> medias)
        {
            // Bytes are divided by 1048576 to give MB; for example, files of 1 MiB and 0.5 MiB
            // give 1.5.
            _mediaMb = medias.Where(m => m.Media != null).Sum(m => new FileInfo(m.Media.FullPath).Length) / 1048576d;
            Refresh();
        }

        public bool CheckValidity() => _usedMb + _mediaMb <= StorageLimit;

        void Refresh()
        {
            OnPropertyChanged(nameof(StorageLabel));
            OnPropertyChanged(nameof(UsageColor));
        }
    }
}
