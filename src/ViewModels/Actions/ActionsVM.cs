/*
 * Keeps the current area's actions for a list view. Actions are fetched through ActionService into
 * a master dictionary, and the displayed Actions dictionary is derived from it by filter
 * predicates or by a text search. FetchActionUpdate reloads the master set and the filter choices,
 * then calls ActionFiltering to rebuild Actions. The create and edit commands patch the master set
 * and refilter. An "areaChanged" message may refetch, and for chat or workflow notifications it
 * resets the filters, expands and scrolls to the target action, and for chat opens its popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.Helpers;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views.Actions;
using RenveTecCommon.Enum;

namespace RenveTec.ViewModels.Actions
{
    public class ActionsVM : BaseListingVM
    {
        /// <summary>
        /// When a filter pass leaves this many actions or fewer, all of them are forced expanded.
        /// For example, 3 results are all expanded, while 4 results keep their own states.
        /// </summary>
        private const int MAX_ACTION_FORCE_EXPAND_ALL = 3;
        ActionService ActionService = new ActionService();
        public CollectionView ActionCollection;
        public ActionFiltersPopup FiltersPopup;
        public ActionFetchFiltersVM FetchFilters { get; set; } = new ActionFetchFiltersVM();
        public ActionFiltersVM Filters { get; set; } = new ActionFiltersVM();
        public ICommand OpenChatCommand { get; set; }

        /// <summary>
        /// Master set of fetched actions keyed by VM.ID. Filtering and search rebuild Actions from
        /// it, so narrowing the view never drops fetched data.
        /// </summary>
        private Dictionary<int, PCSAction> StaticActions { get; set; } = new Dictionary<int, PCSAction>();

        public ObservableDictionary<int, PCSAction> _actions = new ObservableDictionary<int, PCSAction>();
        /// <summary>
        /// Assigning a new dictionary goes through Set, which raises the "Actions" change
        /// notification.
        /// </summary>
        public ObservableDictionary<int, PCSAction> Actions { get => _actions; set => Set(ref _actions, value, "Actions"); }

        public ICommand RefreshCommand { get; private set; }

        public ActionsVM() : base()
        {
            // Changing a fetch option only flags that a reload is pending; the fetch itself runs
            // on confirm.
            FetchFilters.TriggerSomethingChangedCommand = new Command(() => Filters.IsWaitingForReload = true);
            // The command starts the fetch without awaiting it.
            FetchFilters.ConfirmFetchFiltersCommand = new Command(() => FetchActionUpdate()); // note that the whole process is async
            FetchFilters.LoadSubAreas(); // preload subareas data

            Filters.ConfirmFiltersCommand = new Command(ActionFiltering);

            FiltersPopup = new ActionFiltersPopup(FetchFilters, Filters);
            FilterBySearchCommand = new Command<string>((string text) => FilterBySearch(text));
            ExpandAllCommand = new Command(() => ExpandAll());

            CreateConfirmCommand = new Command<PCSAction>((PCSAction actionCreated) => AddActionToList(actionCreated));
            EditConfirmCommand = new Command<PCSAction>((PCSAction actionEdited) => EditAction(actionEdited));

            // IsRefreshing stays true until the awaited fetch and the filtering that follows it
            // have both finished.
            RefreshCommand = new Command(async () =>
            {
                IsRefreshing = true;
                await FetchActionUpdate();
                IsRefreshing = false;
            });

            // The first load starts without waiting, so Actions stays empty until it completes.
            _ = FetchActionUpdate();

            // Navigate to action from push notification
            // Subscribe to area changing event
            // After that, preload subareas list
            MessagingCenter.Subscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged", async (GlobalUserVM sender, NavigateToScopeInfo notifInfo) =>
            {
                // Refetches when no info is given, when a reload is requested, or when the target
                // is archived but the current fetch excludes archived actions.
                if ((notifInfo == null) || (notifInfo?.ShouldReloadData == true) || (!FetchFilters.IsArchivedInclude && notifInfo.IsArchived))
                {
                    FetchFilters.LoadSubAreas();
                    if (notifInfo != null && notifInfo.IsArchived)
                    {
                        // Archived actions are switched on so that the target action is included
                        // in the next fetch.
                        FetchFilters.IsArchivedInclude = true;
                    }

                    await FetchActionUpdate();
                }

                if (notifInfo != null 
                    && (notifInfo.Origin == MobileNotificationOrigin.Chat 
                    || notifInfo.Origin == MobileNotificationOrigin.Workflow))
                {
                    // We receive notification from Action Chat
                    Filters.ResetFilters(); // do this to reset "visibleIds" list
                    // Refiltering with cleared filters puts the target action into Actions if it
                    // was fetched.
                    ActionFiltering();

                    if (Actions.TryGetValue(notifInfo.EntityID, out PCSAction notificationAction))
                    {
                        notificationAction.IsExpanded = true;
                        // ScrollTo takes an item index, so the action's position among
                        // Actions.Values is looked up; -1 is passed as the group index.
                        int actionIndex = Actions.Values.ToList().IndexOf(notificationAction);
                        ActionCollection.ScrollTo(actionIndex, -1, ScrollToPosition.Start);

                        // Open chat popup
                        if (notifInfo.Origin == MobileNotificationOrigin.Chat) await Constants.OpenPopup(new ActionChatPopup(notificationAction));
                    }
                }
            });
        }

        /// <summary>
        /// Fetch actions stuff (along with filtering, but basically is the "master" fetch)
        /// </summary>
        public async Task<bool> FetchActionUpdate()
        {
            // Cleared because this fetch applies the current fetch options.
            Filters.IsWaitingForReload = false;

            FetchFilters.SetLoading(true);
            Filters.SetLoading(true);
            IsLoading = true;

            bool isArchivedInclude = FetchFilters.IsArchivedInclude;
            bool isSubAreasInclude = FetchFilters.IsSubAreasInclude;
            // The options are read before the await, so the request uses their values at call
            // time.
            List<string> subAreaIDs = FetchFilters.SubAreaFilter.GetSelectedItems();

            List<PCSAction> fetchedActions = await ActionService.GetActionsOfArea(Area.VM.ID, isArchivedInclude, isSubAreasInclude, subAreaIDs);

            // On a null result, the previous master set and filter choices are kept and the
            // existing data is refiltered.
            if (fetchedActions != null)
            {
                StaticActions = fetchedActions.ToDictionary(c => c.VM.ID);
                Filters.GenerateFiltersFromActions(fetchedActions);
            }

            FetchFilters.SetLoading(false);
            // ActionFiltering turns off the Filters loading state and IsLoading itself, so they
            // are not reset here.
            ActionFiltering();

            return true;
        }

        public void ActionFiltering()
        {
            Filters.SetLoading(true);
            IsLoading = true;

            if (StaticActions != null)
            {
                Predicate<PCSAction> predicate = Filters.GetPredicate();
                // Keeps each master entry whose action passes the predicate, and keeps its key.
                var filteredActions = StaticActions.Where(action => predicate(action.Value)).ToDictionary(c => c.Key, c => c.Value);
                Actions = new ObservableDictionary<int, PCSAction>(filteredActions);

                // ExpandAll(true) also sets IsAllExpand, so a later toggle starts from expanded.
                if(Actions.Count <= MAX_ACTION_FORCE_EXPAND_ALL)
                    ExpandAll(true);
            }

            Filters.SetLoading(false);
            IsLoading = false;
        }

        private void FilterBySearch(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // An empty search shows every fetched action and ignores the active filters;
                // before any fetch has succeeded there are none.
                Actions = new ObservableDictionary<int, PCSAction>(StaticActions); // copy
            }
            else
            {
                // Matching is done by ActionService over all master values, regardless of the
                // active filters.
                List<PCSAction> searchActions = ActionService.GetActionsContainsString(StaticActions.Values.ToList(), searchText);
                Actions = new ObservableDictionary<int, PCSAction>(searchActions.ToDictionary(a => a.VM.ID)); // copy
            }
        }

        /// <summary>
        /// Expand/Collapse all action in collection view
        /// </summary>
        /// <param name="shouldExpand">True if expand, False if collapse, NULL if switch all actions' IsExpanded</param>
        private void ExpandAll(bool? shouldExpand = null)
        {
            // With null, IsAllExpand is toggled: from false, ExpandAll() sets it to true and
            // expands every displayed action. Only actions currently in Actions are changed.
            IsAllExpand = shouldExpand == null ? !IsAllExpand : (bool)shouldExpand; // switch mode or force expand/collapse
            foreach (var entry in Actions)
                entry.Value.IsExpanded = IsAllExpand;
        }

        private void AddActionToList(PCSAction actionCreated)
        {
            // ActionFiltering clears IsLoading when it finishes.
            IsLoading = true;
            // A duplicate ID is ignored, but the list is still refiltered.
            if (actionCreated != null && !StaticActions.ContainsKey(actionCreated.VM.ID))
            {
                StaticActions.Add(actionCreated.VM.ID, actionCreated);

                // - If an action was created, refresh fetchFilters
                Filters.GenerateFiltersFromActions(StaticActions.Values.ToList());
            }
            ActionFiltering();
        }

        private void EditAction(PCSAction actionEdited)
        {
            IsLoading = true;
            if (actionEdited != null)
            {
                // Indexer assignment replaces the entry with this ID, or adds it if it is new.
                StaticActions[actionEdited.VM.ID] = actionEdited; // StaticActions has no order-by
                // The refilter below replaces Actions again and drops the edited action if it no
                // longer passes the filters.
                Actions[actionEdited.VM.ID] = actionEdited; // To reflect on ui
                Filters.GenerateFiltersFromActions(StaticActions.Values.ToList());
            }
            ActionFiltering();
        }
    }
}
