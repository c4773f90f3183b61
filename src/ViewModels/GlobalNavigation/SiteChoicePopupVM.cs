/*
 * Builds the site picker's list of sites grouped by business unit and keeps one entry at a time
 * marked as selected. The constructor groups every site of the global user. The search command
 * regroups either the full list or the subset that matches the text, and rebuilds the whole
 * collection each time. Each entry carries a callback that, when the entry is chosen, moves the
 * selection flag to it and asks the global user view model to switch site.
 */
using RenveTec.Logic.Grouping;
using RenveTec.Logic.Services;
using RenveTec.Logic.SelectionComponents;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RenveTec.ViewModels.GlobalNavigation
{
    class SiteChoicePopupVM : BaseVM
    {
        #region Command

        public ICommand FilterBySearchCommand { get; protected set; }

        #endregion

        #region Properties
        private SiteService SiteService = new SiteService();
        private ObservableCollection<SiteByBUGroup> _siteByBUGroup;
        public ObservableCollection<SiteByBUGroup> SiteByBUGroup { get { return this._siteByBUGroup; } set { Set(ref this._siteByBUGroup, value); } }

        private SelectedItemObjectUnique<MobileSiteVM> _currentSite;
        public SelectedItemObjectUnique<MobileSiteVM> CurrentSite { get { return this._currentSite; } set { Set(ref this._currentSite, value); } }

        #endregion
        public SiteChoicePopupVM() : base()
        {
            FilterBySearchCommand = new Command<string>((string searchText) => FilterBySearch(searchText));
            GroupSites(GlobalUserVM.Instance.Sites);
        }

        #region Methods

        /// <summary>
        /// Clears the flag on the previously selected entry. It then scans the groups for the entry
        /// whose item ID matches the chosen site and stops at the first group that has it. That
        /// entry's flag is set before the global site change starts, and this method does not await
        /// that change.
        /// </summary>
        private void SetCurrentSite(MobileSiteVM site)
        {
            CurrentSite.IsSelected = false;
            foreach (SiteByBUGroup group in SiteByBUGroup.ToList())
            {
                var groupTrouve = SiteByBUGroup.Single(d => d.BUName == group.BUName);
                CurrentSite = groupTrouve.Where(l => l.ObjectItem.ID == site.ID).FirstOrDefault();

                if (CurrentSite != null)
                    break;
            }
            CurrentSite.IsSelected = true;

            GlobalUserVM.Instance.ChangeCurrentSite(site);
        }

        /// <summary>
        /// Groups keep the order in which their business unit first appears. For example, sites A
        /// (North), B (South) and C (North) give North [A, C] followed by South [B]. The entry
        /// whose ID equals the global current site becomes CurrentSite, with its flag set.
        /// </summary>
        public void GroupSites(List<MobileSiteVM> siteList)
        {
            var sitesGroupInList = new ObservableCollection<SiteByBUGroup>();
            var currentSiteID = GlobalUserVM.Instance.CurrentSite.ID;

            foreach (MobileSiteVM site in siteList)
            {
                string nameOfGroup = site.BusinessUnit;

                if (!sitesGroupInList.Any(s => s.BUName == nameOfGroup))
                    sitesGroupInList.Add(new SiteByBUGroup(nameOfGroup));

                SelectedItemObjectUnique<MobileSiteVM> siteItem = new SelectedItemObjectUnique<MobileSiteVM>(
                    objectItem: site,
                    textColor: Color.Black,
                    backgroundColor: Color.White,
                    dictionaryReference: null,
                    callback: () => SetCurrentSite(site),
                    compareProperty: "Name");

                if(currentSiteID == site.ID)
                {
                    siteItem.IsSelected = true;
                    this.CurrentSite = siteItem;
                }

                sitesGroupInList.Single(d => d.BUName == nameOfGroup).Add(siteItem);
            }
            SiteByBUGroup = new ObservableCollection<SiteByBUGroup>(sitesGroupInList);
        }

        private void FilterBySearch(string searchText)
        {
            // A blank or whitespace-only search restores the full, unfiltered list.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                GroupSites(GlobalUserVM.Instance.Sites);
                return;
            }

            List<MobileSiteVM> filteredSites = SiteService.GetSitesContainsString(GlobalUserVM.Instance.Sites, searchText);
            GroupSites(filteredSites);
        }
        #endregion
    }
}
