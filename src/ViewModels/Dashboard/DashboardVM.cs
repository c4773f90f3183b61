/*
 * Drives the dashboard of indicator cards for the current area. It loads the area's indicators and
 * their values through IndicatorService and keeps the watch-list ones grouped into
 * IndicatorByDomainGroup entries. It also exposes commands and bound properties for date, zoom,
 * grouping, cumulation and viewing a single indicator. UpdateIndicators is the full reload, run at
 * construction, on a date change, by its command and on an "areaChanged" message.
 * ChangeIndicatorSort, ChangeDisplayedValues and UpdateAggregateValues rework the data already
 * held, and UpdateAggregateValues calls the service only when the period or calendar flag changes.
 * The rebuilds swap in a new dictionary and recount each group's shift summary, keeping
 * VisualizedIndicator on the object with the same ID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RenveTec.Helpers;
using RenveTec.Logic.Grouping;
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Enum;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Dashboard
{
    class DashboardVM : BaseVM
    {
        #region init props
        /// <summary>
        /// Every indicator of the area as last loaded, on the watch list or not; the regrouping and
        /// the lookup in UpdateSpecificIndicators read it, and only UpdateIndicators replaces it.
        /// </summary>
        public List<Indicator> AllIndicatorsOfArea { get; set; } = new List<Indicator>();
        public ICommand PreviousDayCommand { get; private set; }
        public ICommand NextDayCommand { get; private set; }
        public ICommand PreviousIndicatorCommand { get; private set; }
        public ICommand NextIndicatorCommand { get; private set; }
        #endregion
        #region props
        private DateTime _endDate = DateTime.Now.Date;
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                // Dates after today and repeated values are ignored, so NextDayCommand on today
                // does nothing; any accepted date triggers a full reload for the new end date.
                if (value.Date <= DateTime.Now.Date && value != _endDate)
                {
                    Set(ref _endDate, value); //Change the end date
                    UpdateIndicators(); //Update different values and look
                }
            }
        }
        private bool _isCumulEnable = false;
        /// <summary>
        /// Every assignment, even of the same value, recomputes the displayed values of all groups
        /// from data already held, without a service call.
        /// </summary>
        public bool IsCumulEnable
        {
            get { return _isCumulEnable; }
            set
            {
                Set(ref _isCumulEnable, value);
                ChangeDisplayedValues();
            }
        }

        private bool _isGraphEnable = false;
        public bool IsGraphEnable
        {
            get { return _isGraphEnable; }
            set
            {
                Set(ref _isGraphEnable, value);
            }
        }

        /// <summary>
        /// Changing this regroups the cards: by domain name when true, into the single "All" group
        /// when false.
        /// </summary>
        private bool _isSortedByDomain = true;
        public bool IsSortedByDomain
        {
            get { return _isSortedByDomain; }
            set
            {
                Set(ref _isSortedByDomain, value);
                ChangeIndicatorSort();
            }
        }
        #endregion
        #region Indicators
        /// <summary>
        /// Maps each group key to its group of watch-list cards; the bound property is replaced as
        /// a whole after each rebuild so the view picks up the new set.
        /// </summary>
        public ObservableDictionary<string, IndicatorByDomainGroup> _indicatorByDomainGroup = new ObservableDictionary<string, IndicatorByDomainGroup>();
        public ObservableDictionary<string, IndicatorByDomainGroup> IndicatorByDomainGroup
        {
            get { return _indicatorByDomainGroup; }
            set { Set(ref _indicatorByDomainGroup, value); }
        }
        private string _currentIndicatorSize = "medium";
        /// <summary>
        /// RatioFontSize and ZoomIcon are computed from other state, so the setter raises their
        /// change notifications itself.
        /// </summary>
        private string CurrentIndicatorSize
        {
            get { return _currentIndicatorSize; }
            set { 
                Set(ref _currentIndicatorSize, value);
                OnPropertyChanged("RatioFontSize");
                OnPropertyChanged("ZoomIcon");
            }
        }

        private int BasicRatioFontSize = 2;
        /// <summary>
        /// The base size scaled by the slider percent: at the default 100 it is 2 + 2 × 1.0 = 4, at
        /// 150 it is 2 + 2 × 1.5 = 5.
        /// </summary>
        public double RatioFontSize
        {
            get
            {
                return BasicRatioFontSize + BasicRatioFontSize*(ZoomRatioSlider/100.0);
            }
        }

        /// <summary>
        /// One icon-font glyph while the size is "small", another for any other size.
        /// </summary>
        public string ZoomIcon
        {
            get
            {
                if(CurrentIndicatorSize == "small")
                {
                    return "\uf00e";
                }
                return "\uf010";
            }
        }

        private int _zoomRatioSlider = 100;
        /// <summary>
        /// A new percent resizes every card held now and refreshes the ratio font size, which
        /// depends on it.
        /// </summary>
        public int ZoomRatioSlider
        {
            get { return _zoomRatioSlider; }
            set
            {
                Set(ref _zoomRatioSlider, value);
                SetIndicatorDimensions();
                OnPropertyChanged("RatioFontSize");
            }
        }
        #endregion
        #region Commands
        public ICommand UpdateIndicatorsCommand { get; private set; }
        public ICommand SetIndicatorDimCommand { get; private set; }
        public ICommand VisualizeIndicatorCommand { get; private set; }
        public ICommand CancelVisualizationCommand { get; private set; }
        #endregion
        public ICommand UpdateAggregateCommand { get; set; }

        #region Visualiser
        private Indicator _visualizedIndicator;
        /// <summary>
        /// Besides storing the indicator, the setter keeps IsThereVisualizedIndicator in step and
        /// sizes the last grid row: 0.12 star while an indicator is shown, 0 star when cleared.
        /// </summary>
        public Indicator VisualizedIndicator
        {
            get { 
                return _visualizedIndicator; 
            }
            set 
            { 
                Set(ref _visualizedIndicator, value);
                if (_visualizedIndicator == null)
                {
                    IsThereVisualizedIndicator = false;
                }
                else
                {
                    IsThereVisualizedIndicator = true;
                }

                double itemHeight = (_visualizedIndicator == null) ? 0 : 0.12;
                LastRowHeight = new GridLength(itemHeight, GridUnitType.Star);
            }
        }

        private bool _isThereVisualizedIndicator = false;
        public bool IsThereVisualizedIndicator
        {
            get { return _isThereVisualizedIndicator; }
            set { Set(ref _isThereVisualizedIndicator, value);  }
        }

        private GridLength _lastRowHeight = new GridLength(0, GridUnitType.Star);
        public GridLength LastRowHeight
        {
            get { return _lastRowHeight; }
            set { Set(ref _lastRowHeight, value); }
        }
        #endregion

        /// <summary>
        /// Period and calendar flag used for every values request; UpdateAggregateValues replaces
        /// it only after the new values are applied.
        /// </summary>
        private AggregateSettings _currentAggregateSettings = new AggregateSettings();
        public AggregateSettings CurrentAggregateSettings
        {
            get { return _currentAggregateSettings; }
            set { Set(ref _currentAggregateSettings, value); }
        }

        IndicatorService IndicatorService = new IndicatorService();

        #region ToolBar
        private bool _isToolsVisible = true;
        public bool IsToolsVisible
        {
            get { return _isToolsVisible; }
            set { Set(ref _isToolsVisible, value); }
        }
        #endregion

        public DashboardVM()
        {
            PreviousDayCommand = new Command(() => {
                EndDate = EndDate.AddDays(-1);
            });
            NextDayCommand = new Command(() =>
            {
                EndDate = EndDate.AddDays(1);
            });
            PreviousIndicatorCommand = new Command(() => {
                MoveToIndicator(previous: true);
            });
            NextIndicatorCommand = new Command(() => {
                MoveToIndicator(next: true);
            });

            UpdateIndicatorsCommand = new Command(() => {
                UpdateIndicators();
            });
            SetIndicatorDimCommand = new Command(() => {
                SetIndicatorDimensions();
            });

            VisualizeIndicatorCommand = new Command<Indicator>((ind) => {
                VisualizedIndicator = ind;
            });
            CancelVisualizationCommand = new Command(() => {
                VisualizedIndicator = null;
            });

            UpdateAggregateCommand = new Command<AggregateSettings>(async (aggregateSettings) => {
                await UpdateAggregateValues(aggregateSettings);
            });

            // The load clears the groups before its first await, so the resize that follows meets
            // an empty set; UpdateIndicators sizes its own cards when it finishes.
            UpdateIndicators();
            SetIndicatorDimensions();

            // Settings chosen in CumulSettingsVM arrive here and take the same path as
            // UpdateAggregateCommand.
            MessagingCenter.Subscribe<CumulSettingsVM, AggregateSettings>(this, "aggregateSettingsUpdate", async (sender, aggregateSettings) =>
            {
                await UpdateAggregateValues(aggregateSettings);
            });

            // A null notification or one asking for a reload closes the visualizer, sets the size
            // to "small" and reloads; other notifications are ignored.
            MessagingCenter.Subscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged", (sender, notifInfo) =>
            {
                if(notifInfo == null || (notifInfo != null && notifInfo.ShouldReloadData))
                {
                    VisualizedIndicator = null;
                    CurrentIndicatorSize = "small";
                    UpdateIndicators();
                }
            });
        }

        /// <summary>
        /// Steps the visualizer to the neighbouring card, or does nothing when no card is shown;
        /// any call with previous false moves forward. Within a group it moves by one, and past
        /// either end it goes to the first card of the next group or the last card of the previous
        /// one, in the order of the dictionary's keys, wrapping round at both ends. Example: with
        /// groups A (3 cards) then B, next from A's third card gives index 3, beyond 2, so B's card
        /// 0 is shown.
        /// </summary>
        public void MoveToIndicator(bool previous = false, bool next = false)
        {
            if (VisualizedIndicator == null)
            {
                return;
            }
            List<string> domainList = IndicatorByDomainGroup.Keys.ToList();

            // The key is built with the current grouping, so it matches the one the card was filed
            // under.
            string currentIndicatorDomain = GroupKeyOf(VisualizedIndicator);
            if (IndicatorByDomainGroup.TryGetValue(currentIndicatorDomain, out IndicatorByDomainGroup domainGroup))
            {
                ObservableCollection<Indicator> indicatorList = domainGroup.AssociatedIndicators;
                // The current card is matched by VM.Name rather than by object, and its position
                // is then taken in that group's list.
                Indicator currentIndicator = indicatorList.Where(i => i.VM.Name == VisualizedIndicator.VM.Name).FirstOrDefault();
                int currentIndex = indicatorList.IndexOf(currentIndicator);


                int indexToView = currentIndex;
                if (previous)
                {
                    indexToView = currentIndex - 1;
                    if (indexToView < 0)
                    {
                        int nextDomainIndex = domainList.IndexOf(currentIndicatorDomain) - 1;
                        if (nextDomainIndex < 0)
                        {
                            nextDomainIndex = domainList.Count - 1;
                        }
                        string nextDomain = domainList[nextDomainIndex];
                        indicatorList = IndicatorByDomainGroup[nextDomain].AssociatedIndicators;
                        indexToView = IndicatorByDomainGroup[nextDomain].AssociatedIndicators.Count - 1;
                    }
                }

                else
                {
                    indexToView = currentIndex + 1;
                    if (indexToView > indicatorList.Count - 1)
                    {
                        int nextDomainIndex = domainList.IndexOf(currentIndicatorDomain) + 1;
                        if (nextDomainIndex > domainList.Count - 1)
                        {
                            nextDomainIndex = 0;
                        }
                        string nextDomain = domainList[nextDomainIndex];
                        indicatorList = IndicatorByDomainGroup[nextDomain].AssociatedIndicators;
                        indexToView = 0;
                    }

                }

                if (indicatorList[indexToView].VM.IsWatch)
                {
                    VisualizedIndicator = indicatorList[indexToView];
                }

                else
                {
                    MoveToIndicator(previous, next);
                }
            }
        }

        /// <summary>
        /// Applies the zoom percent to the card dimensions of every indicator in every group;
        /// indicators outside the groups are left as they are.
        /// </summary>
        private void SetIndicatorDimensions()
        {
            foreach(IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
            {
                foreach(Indicator ind in domainGroup.AssociatedIndicators)
                {
                    ind.Dimensions.SetSize(ZoomRatioSlider);
                }
            }
        }

        #region Mutations des indicateurs
        // The group of an indicator: its domain, or the single "All" group when grouping is off.
        private string GroupKeyOf(Indicator ind) => IsSortedByDomain ? ind.Domain.Name : "All";

        // Counts the loads started, so a load overtaken by a later one drops its results.
        private int indicatorLoads;

        /// <summary>
        /// Full reload: clears the cards, fetches the area's indicators, then values for the
        /// watch-list ones only, and rebuilds the groups. The load counter is checked after each
        /// await, so a load overtaken by a newer one returns without touching any state and leaves
        /// IsLoading to the newer load.
        /// </summary>
        public async void UpdateIndicators()
        {
            int load = ++indicatorLoads;
            IsLoading = true;
            // IsRefreshing is left to the pull gesture: the RefreshView runs this load whenever it
            // turns true, so setting it here would load twice.
            // The old cards are cleared right away, so only the loading state shows while the
            // service calls run.
            IndicatorByDomainGroup.Clear();

            List<Indicator> indicators = await IndicatorService.GetIndicatorsOfArea(Area.VM.ID);
            if (load != indicatorLoads)
                return;
            AllIndicatorsOfArea = indicators;
            // With no indicator list the dashboard stays empty and loading ends.
            if (AllIndicatorsOfArea == null)
            {
                IsLoading = false;
                IsRefreshing = false;
                return;
            }
            List<Indicator> indicatorWatchList = AllIndicatorsOfArea.Where(i => i.VM.IsWatch == true).ToList(); //Only indicators in watch list
            List<string> strIndicatorIDs = indicatorWatchList.Select(i => i.VM.ID.ToString()).ToList();
            Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> AllIndicatorValues = await IndicatorService.GetValuesOfIndicators(Area.VM.ID, EndDate, CurrentAggregateSettings.AggregatePeriod, CurrentAggregateSettings.IsCalendar, strIndicatorIDs);
            if (load != indicatorLoads)
                return;

            ObservableDictionary<string, IndicatorByDomainGroup> indicatorByDomainGroupCopy = new ObservableDictionary<string, IndicatorByDomainGroup>();
            foreach (Indicator ind in indicatorWatchList)
            {
                // Values are attached before grouping, using the current cumul flag and aggregate
                // settings.
                ind.AssociateValues(AllIndicatorValues, IsCumulEnable, CurrentAggregateSettings);
                string domainName = GroupKeyOf(ind);
                if (!indicatorByDomainGroupCopy.TryGetValue(domainName, out IndicatorByDomainGroup groupIndic))
                {
                    groupIndic = new IndicatorByDomainGroup(domainName);
                    indicatorByDomainGroupCopy.Add(domainName, groupIndic);
                }
                groupIndic.AssociatedIndicators.Add(ind);

                // The visualizer is moved to the new object with the same ID, so it shows the
                // freshly loaded values.
                if (VisualizedIndicator != null && ind.VM.ID == VisualizedIndicator.VM.ID)
                {
                    VisualizedIndicator = ind;
                }
            }
            IndicatorByDomainGroup = new ObservableDictionary<string, IndicatorByDomainGroup>(indicatorByDomainGroupCopy); //Make sure to replace entire dict to refresh UI

            foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
            {
                // Shift summaries are counted after the swap, over the groups now bound.
                domainGroup.CountShiftSummary();
            }
            // The indicators are new objects, so their card sizes are set here to the current
            // zoom.
            SetIndicatorDimensions();
            IsLoading = false;
            IsRefreshing = false;
        }

        /// <summary>
        /// Refetches values for the given IDs only, with the current end date and aggregate
        /// settings, and updates those cards in place. Returns false, changing nothing, when the
        /// service gives no values; otherwise true, even when some IDs match no card.
        /// </summary>
        public async Task<bool> UpdateSpecificIndicators(List<int> indicatorIDs)
        {
            List<string> strIndicatorIDs = indicatorIDs.Select(id => id.ToString()).ToList();
            Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> updatedIndicatorValues = await IndicatorService.GetValuesOfIndicators(Area.VM.ID, EndDate, CurrentAggregateSettings.AggregatePeriod, CurrentAggregateSettings.IsCalendar, strIndicatorIDs);
            if (updatedIndicatorValues == null)
                return false;

            ObservableDictionary<string, IndicatorByDomainGroup> indicatorByDomainGroupCopy = new ObservableDictionary<string, IndicatorByDomainGroup>(IndicatorByDomainGroup);
            foreach (KeyValuePair<int, Dictionary<MobilePoste, IndicatorValue>> kvp in updatedIndicatorValues)
            {
                // The group key comes from the full AllIndicatorsOfArea list, and the card is then
                // looked up by ID inside that group; IDs whose card is in no group are skipped.
                string domain = GroupKeyOf(AllIndicatorsOfArea.Where(i => i.VM.ID == kvp.Key).FirstOrDefault());
                if (indicatorByDomainGroupCopy.TryGetValue(domain, out IndicatorByDomainGroup domainGroup))
                {
                    Indicator ind = domainGroup.AssociatedIndicators.Where(i => i.VM.ID == kvp.Key).FirstOrDefault();
                    if (ind != null)
                    {
                        ind.AssociateValues(updatedIndicatorValues, IsCumulEnable, CurrentAggregateSettings);
                        if (VisualizedIndicator != null && ind.VM.ID == VisualizedIndicator.VM.ID)
                        {
                            // Clearing first makes the next assignment a change of value even when
                            // ind is the object already shown, so the visualizer's bindings read
                            // it again.
                            VisualizedIndicator = null;
                            VisualizedIndicator = ind;
                        }
                    }
                }
            }
            // Copying into a new dictionary replaces the bound one so the view refreshes.
            IndicatorByDomainGroup = new ObservableDictionary<string, IndicatorByDomainGroup>(indicatorByDomainGroupCopy);
            
            foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
            {
                domainGroup.CountShiftSummary();
            }
            return true;
        }

        /// <summary>
        /// Applies new aggregate settings. When the period or calendar flag differs from the
        /// current ones, values are refetched for every indicator of the area and handed to each
        /// group; otherwise each group only recomputes what it displays from the values it holds.
        /// Example: settings with the same period and calendar flag take the no-fetch branch and
        /// are simply stored.
        /// </summary>
        private async Task UpdateAggregateValues(AggregateSettings aggregateSettings)
        {
            IsLoading = true;
            if (CurrentAggregateSettings.AggregatePeriod != aggregateSettings.AggregatePeriod || CurrentAggregateSettings.IsCalendar != aggregateSettings.IsCalendar)
            {
                List<Indicator> areaIndicators = await IndicatorService.GetIndicatorsOfArea(Area.VM.ID);
                // Without the indicators or their values, the settings and values shown stay as they were.
                if (areaIndicators == null)
                {
                    IsLoading = false;
                    return;
                }
                // All indicators of the area are requested here, not only the watch list.
                List<string> strIndicatorIDs = areaIndicators.Select(i => i.VM.ID.ToString()).ToList();
                Dictionary<int, Dictionary<MobilePoste, IndicatorValue>> AllIndicatorValues = await IndicatorService.GetValuesOfIndicators(Area.VM.ID, EndDate, aggregateSettings.AggregatePeriod, aggregateSettings.IsCalendar, strIndicatorIDs);
                if (AllIndicatorValues == null)
                {
                    IsLoading = false;
                    return;
                }
                foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
                {
                    domainGroup.SetDisplayedValues(AllIndicatorValues, IsCumulEnable, aggregateSettings);
                }
            }

            else
            {
                foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
                {
                    domainGroup.SetDisplayedValues(IsCumulEnable, aggregateSettings);
                }
            }
            CurrentAggregateSettings = aggregateSettings;
            IsLoading = false;
        }

        /// <summary>
        /// Recomputes what each group displays from the values it already holds, using the cumul
        /// flag and the current settings; no service call is made.
        /// </summary>
        public void ChangeDisplayedValues()
        {
            IsLoading = true;
            foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
            {
                domainGroup.SetDisplayedValues(IsCumulEnable, CurrentAggregateSettings);
            }
            IsLoading = false;
        }

        /// <summary>
        /// Regroups the loaded watch-list indicators under the current grouping without calling the
        /// service. The same Indicator objects are reused, so their values and card sizes carry
        /// over; when nothing was loaded the dashboard is left empty.
        /// </summary>
        public void ChangeIndicatorSort()
        {
            IsLoading = true;
            IndicatorByDomainGroup.Clear();
            if (AllIndicatorsOfArea == null)
            {
                IsLoading = false;
                return;
            }
            List<Indicator> indicatorWatchList = AllIndicatorsOfArea.Where(i => i.VM.IsWatch == true).ToList(); //Only indicators in watch list

            ObservableDictionary<string, IndicatorByDomainGroup> indicatorByDomainGroupCopy = new ObservableDictionary<string, IndicatorByDomainGroup>();
            foreach (Indicator ind in indicatorWatchList)
            {
                string groupKey = GroupKeyOf(ind);
                if (!indicatorByDomainGroupCopy.TryGetValue(groupKey, out IndicatorByDomainGroup domainGroup))
                {
                    domainGroup = new IndicatorByDomainGroup(groupKey);
                    indicatorByDomainGroupCopy.Add(groupKey, domainGroup);
                }
                domainGroup.AssociatedIndicators.Add(ind);

                if (VisualizedIndicator != null && ind.VM.ID == VisualizedIndicator.VM.ID)
                {
                    VisualizedIndicator = ind;
                }
            }
            IndicatorByDomainGroup = new ObservableDictionary<string, IndicatorByDomainGroup>(indicatorByDomainGroupCopy); //Make sure to replace entire dict to refresh UI
            
            foreach (IndicatorByDomainGroup domainGroup in IndicatorByDomainGroup.Values)
            {
                domainGroup.CountShiftSummary();
            }
            IsLoading = false;
        }
        #endregion
    }
}
