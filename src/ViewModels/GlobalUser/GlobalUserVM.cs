/*
 * Holds the signed-in user's shared state in one lazily created instance reached through Instance:
 * user info, current site, site list, action statuses, current area, team leaders, taggable users
 * and badge counters. Load fills it in dependency order. The site comes first, because statuses
 * and taggable users are fetched by site ID. The area comes next, because team leaders are fetched
 * by area ID. ChangeCurrentSite, ChangeCurrentArea and NavigateToScope update the same fields and
 * announce changes through MessagingCenter messages such as "areaListChange" and "areaChanged",
 * rather than touching the UI directly.
 */
using RenveTec.Logic.Enum;
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.Views;
using RenveTec.Views.Navigation;
using RenveTec.Views.Notifications;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RenveTec.ViewModels.GlobalUser
{
    sealed class GlobalUserVM : BaseVM
    {
        #region Singleton

        private static GlobalUserVM _instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// Every read takes the lock, so concurrent first reads create only one instance.
        /// </summary>
        public static GlobalUserVM Instance
        {
            get
            {
                lock (padlock)
                {
                    if (_instance == null)
                        _instance = new GlobalUserVM();

                    return _instance;
                }
            }
        }

        #endregion

        #region Services

        public UserService UserService = new UserService();
        public SiteService SiteService = new SiteService();
        public AreaService AreaService = new AreaService();

        #endregion

        #region GlobalUser properties
        public UserInfo Info { get; set; }
        public MobileSiteVM CurrentSite { get; set; }
        public List<MobileSiteVM> Sites { get; set; }
        public List<MobileActionStatusVM> ActionStatuses { get; set; }

        private Area _currentArea;
        public Area CurrentArea { get { return _currentArea; } set { Set(ref _currentArea, value); } }

        #endregion

        #region Notifications

        private int _notificationNumber;
        public int NotificationNumber
        {
            get { return _notificationNumber; }
            set { Set(ref _notificationNumber, value);
                OnPropertyChanged("NotificationNumberLabel");
            }
        }

        /// <summary>
        /// Caps the badge text, so 42 shows "42" and 150 shows "99+". The NotificationNumber setter
        /// raises the change for this label, because the label has no backing field of its own.
        /// </summary>
        public string NotificationNumberLabel
        {
            get
            {
                if (this._notificationNumber <= 99)
                    return this._notificationNumber.ToString();
                else
                    return "99+";
            }
        }

        private int _localUniqueIdentifier;
        /// <summary>
        /// Reading this property changes it. Each get increments the value first, so after it is
        /// set to 5 the next two reads return 6 and 7.
        /// </summary>
        public int LocalUniqueIdentifier
        {
            get { _localUniqueIdentifier++; return _localUniqueIdentifier; }
            set { Set(ref _localUniqueIdentifier, value); }
        }

        private int _treatmentNumber;

        public int TreatmentNumber
        {
            get { return _treatmentNumber; }
            set
            {
                Set(ref _treatmentNumber, value);
                OnPropertyChanged("TreatmentNumberLabel");
            }
        }
        /// <summary>
        /// Uses the same 99 cap as the notification label and is refreshed by the TreatmentNumber
        /// setter.
        /// </summary>
        public string TreatmentNumberLabel
        {
            get
            {
                if (this._treatmentNumber <= 99)
                    return this._treatmentNumber.ToString();
                else
                    return "99+";
            }
        }
        #endregion

        public AreaNavigationPopup AreaNavigationPopup;
        public NotificationsPopup NotificationsPopup;
        public TreatmentQueuePopup TreatmentQueuePopup;
        public TreatmentQueueVM TreatmentQueueVMInstance;

        public List<MobileTeamLeaderVM> AreaTeamLeaders { get; set; }
        public TabAvailable CurrentTab { get; set; }

        public GlobalUserVM() : base()
        {
        }

        public List<MobileUserVM> TaggableUsers = new List<MobileUserVM>();


        #region Methods
        /// <summary>
        /// Must run before anything uses TreatmentQueueVMInstance. That field is taken from the
        /// treatment popup's binding context and stays null if the context is not a
        /// TreatmentQueueVM.
        /// </summary>
        public void SetPopup(
            AreaNavigationPopup areaNavPopup,
            NotificationsPopup notificationsPopup,
            TreatmentQueuePopup treatmentQueuePopup
            )
        {
            AreaNavigationPopup = areaNavPopup;
            NotificationsPopup = notificationsPopup;
            TreatmentQueuePopup = treatmentQueuePopup;
            TreatmentQueueVMInstance = TreatmentQueuePopup.BindingContext as TreatmentQueueVM;
        }

        public async Task Load()
        {
            Info = await UserService.GetUserInfo();

            CurrentSite = await SiteService.GetUserSite();
            Sites = await SiteService.GetSitesOfUser();

            // IMPORTANT : this.ActionStatuses is read in ActionFormVM; user infos do not provide it yet
            await this.ActualizeActionStatuses();
            // Load passes -1 here, whereas ChangeCurrentSite passes the chosen site's ID.
            CurrentArea = await AreaService.GetUserAreas(-1);

            this.TaggableUsers = await this.SiteService.GetTaggableUsers(this.CurrentSite.ID);
            AreaTeamLeaders = await AreaService.GetTeamLeadersOfArea(CurrentArea.VM.ID);

            // Sent only after the area and its team leaders are set, so listeners read complete
            // data.
            MessagingCenter.Send(this, "areaListChange");
        }

        /// <summary>
        /// NavigateToScope waits for this, so the area it sets afterwards is not overwritten by the
        /// site's root area.
        /// </summary>
        public async Task ChangeCurrentSite(MobileSiteVM site)
        {
            IsLoading = true;

            CurrentSite = site;
            // IMPORTANT : this.ActionStatuses is read in ActionFormVM; user infos do not provide it yet
            await this.ActualizeActionStatuses();

            CurrentArea = await AreaService.GetUserAreas(site.ID);

            this.TaggableUsers = await this.SiteService.GetTaggableUsers(this.CurrentSite.ID);
            MessagingCenter.Send(this, "areaListChange");

            IsLoading = false;
        }

        public async Task ActualizeActionStatuses()
        {
            // Reads CurrentSite.ID, so CurrentSite must already be assigned; Load and
            // ChangeCurrentSite both set it before calling this.
            ActionStatuses = await SiteService.GetActionStatuses(CurrentSite.ID);
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. CurrentArea changes at once, but
        /// "areaChanged" goes out only after the team leaders for the new area arrive.
        /// </summary>
        public async void ChangeCurrentArea(Area area, NavigateToScopeInfo notifInfo = null)
        {
            CurrentArea = area;

            AreaTeamLeaders = await AreaService.GetTeamLeadersOfArea(CurrentArea.VM.ID);


            // No modification of UI in current thread
            MessagingCenter.Send(this, "areaChanged", notifInfo);
        }


        public async void NavigateToScope(NavigateToScopeInfo scopeInfo)
        {
            // Reload data in VM of area
            this.CurrentTab = scopeInfo.Tab;
            // Computed before the area changes, so it compares the target with the area being
            // left. For example, a target of 12 while already on area 12 gives no reload.
            scopeInfo.ShouldReloadData = scopeInfo.AreaID != this.CurrentArea.VM.ID;

            TabbedPage mainPage = Application.Current.MainPage as TabbedPage;
            // The tab enum value is used directly as the index into the tabbed main page's
            // children.
            mainPage.CurrentPage = mainPage.Children[(int)this.CurrentTab];

            Area area = await AreaService.GetArea(scopeInfo.AreaID);

            // Only a target in a different site triggers the site switch. That switch is awaited
            // so the area set afterwards is the final one.
            if (CurrentSite.ID != area.VM.Site.ID)
                await ChangeCurrentSite(area.VM.Site);

            // change current Area (will trigger listing reload)
            ChangeCurrentArea(area, scopeInfo);
        }
        #endregion
    }
}
