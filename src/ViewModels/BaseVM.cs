using RenveTec.Logic;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;

using Xamarin.Essentials;

namespace RenveTec.ViewModels
{
    /// <summary>
    /// Shared base for view models. The loading and refresh flags go through Set so bound views are
    /// notified.
    /// </summary>
    public class BaseVM : BaseNotifyPropertyChanged
    {        
        
        private bool _isLoading;
        private bool _isRefreshing;

        #region Properties

        public bool IsLoading 
        { 
            get => _isLoading;
            set => Set(ref _isLoading, value);
        }
        
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => Set(ref _isRefreshing, value);
        }

        /// <summary>
        /// Adds a "v" in front of the version string that Xamarin.Essentials reports for the
        /// installed app.
        /// </summary>
        public string VersionNumber => $"v{ AppInfo.VersionString}";

        /// <summary>
        /// The global user says what area you are working on
        /// </summary>
        public Area Area => GlobalUserVM.Instance.CurrentArea;

        /// <summary>
        /// The global user keeps track of the queue
        /// </summary>
        public TreatmentQueueVM TreatmentQueueVM => GlobalUserVM.Instance.TreatmentQueueVMInstance;
        #endregion
    }
}
