/*
 * Lists the comments of the current area in two stages. FetchCommentUpdate fetches from the server
 * with FetchFilters (dates and sub-areas) and fills the StaticComments cache. CommentFiltering
 * then applies the local Filters predicate to build Comments, the dictionary shown in the view.
 * Search, create and edit callbacks work from the cache. An "areaChanged" message reloads the data
 * and, for a comment-reply notification, expands that comment and scrolls to it.
 */
using RenveTec.Helpers;
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.ViewModels.Comments;
using RenveTec.ViewModels.GlobalUser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RenveTec.Logic.Enum;
using RenveTec.Logic;
using RenveTec.Views.Comments;

namespace RenveTec.ViewModels.Comments
{
    class CommentsVM : BaseListingVM
    {
        /// <summary>
        /// Holds every fetched comment keyed by VM ID. Comments is rebuilt from it on each
        /// filtering pass.
        /// </summary>
        private Dictionary<int, Comment> StaticComments { get; set; } = new Dictionary<int, Comment>();
        public ObservableDictionary<int, Comment> _comments = new ObservableDictionary<int, Comment>();
        public ObservableDictionary<int, Comment> Comments { get => _comments; set => Set(ref _comments, value); }

        public CommentFetchFiltersVM FetchFilters { get; set; } = new();
        public CommentFiltersVM Filters { get; set; } = new();
        public ICommand RefreshCommand { get; private set; }
        public CommentFiltersPopup FiltersPopup;

        public CommentsVM()
        {
            // Changing a fetch filter only marks the local filters as waiting. A server fetch
            // happens only on confirm.
            FetchFilters.TriggerSomethingChangedCommand = new Command(() => { Filters.IsWaitingForReload = true; });
            FetchFilters.ConfirmFetchFiltersCommand = new Command(() => FetchCommentUpdate());
            FetchFilters.LoadSubAreas();
            Filters.ConfirmFiltersCommand = new Command(() => CommentFiltering());


            FiltersPopup = new CommentFiltersPopup(this.FetchFilters, this.Filters);

            FilterBySearchCommand = new Command<string>(text => FilterBySearch(text));
            ExpandAllCommand = new Command(() => ExpandAll());
            CreateConfirmCommand = new Command<Comment>((commentCreated) => AddCommentToList(commentCreated));
            EditConfirmCommand = new Command<Comment>((commentEdited) => EditComment(commentEdited));
            RefreshCommand = new Command(async () => { IsRefreshing = true; await FetchCommentUpdate(); IsRefreshing = false; });
            // Called without await, so the constructor returns before the first fetch ends.
            FetchCommentUpdate();

            MessagingCenter.Subscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged", async (GlobalUserVM sender, NavigateToScopeInfo notifInfo) =>
            {
                // A null notification counts as a plain area change and always reloads.
                if (notifInfo == null || (notifInfo is not null && notifInfo.ShouldReloadData))
                {
                    FetchFilters.LoadSubAreas();
                    await FetchCommentUpdate();
                }

                // Local filters are reset so the notified comment can't be hidden. Its position in
                // Values is used as the scroll index, which needs CommentCollection to have been
                // assigned.
                if (notifInfo != null && notifInfo.Origin == RenveTecCommon.Enum.MobileNotificationOrigin.CommentReply)
                {
                    Filters.ResetFilters();
                    CommentFiltering();
                    if (Comments.TryGetValue(notifInfo.EntityID, out Comment foundNotificationComment))
                    {
                        foundNotificationComment.IsExpanded = true;
                        int index = Comments.Values.ToList().IndexOf(foundNotificationComment);
                        CommentCollection.ScrollTo(index, -1, ScrollToPosition.Start, true);
                    }
                }
            });
        }
        private CommentService CommentService = new CommentService();
        public CollectionView CommentCollection;

        /// <summary>
        /// A null result keeps the earlier cache, and the result is true either way.
        /// CommentFiltering ends both loading flags.
        /// </summary>
        public async Task<bool> FetchCommentUpdate()
        {
            Filters.IsWaitingForReload = false;
            FetchFilters.SetLoading(true);
            Filters.SetLoading(true);

            IsLoading = true;

            var startDate = FetchFilters.StartDate;
            var endDate = FetchFilters.EndDate;
            var includeSubAreas = FetchFilters.IsSubAreasInclude;
            List<string> subAreaIDs = FetchFilters.SubAreaFilter.GetSelectedItems();

            var comments = await CommentService.GetCommentsOfArea(Area.VM.ID, startDate, endDate, includeSubAreas, subAreaIDs);
            if (comments != null)
            {
                StaticComments = comments.ToDictionary(c => c.VM.ID);
                Filters.GenerateFiltersFromComments(comments);
            }
           
            FetchFilters.SetLoading(false);
            CommentFiltering();
            return true;
        }

        /// <summary>
        /// With a match count of 4 or fewer every comment is expanded. With 5 or more, expansion
        /// stays as it is.
        /// </summary>
        public void CommentFiltering()
        {
            Predicate<Comment> filterPredicate = Filters.GetPredicate();

            if (StaticComments != null)
            {
                var result = StaticComments.Where((comment) => filterPredicate(comment.Value))
                                           .ToDictionary(c => c.Key, c => c.Value);
                Comments = new ObservableDictionary<int, Comment>(result); ;
                if (Comments.Count <= MAX_COMMENT_FORCE_EXPAND_ALL) { ExpandAll(true); }
            }

            Filters.SetLoading(false);
            IsLoading = false;
        }

        private void FilterBySearch(string searchText)
        {
            // Empty or whitespace text shows every cached comment, without the Filters predicate.
            if (string.IsNullOrWhiteSpace(searchText)) { Comments = new ObservableDictionary<int, Comment>(StaticComments); return; }

            var comments = CommentService.GetCommentsContainsString(StaticComments.Values.ToList(), searchText);
            Comments = new ObservableDictionary<int, Comment>(comments.ToDictionary(c => c.VM.ID));
        }
        private const int MAX_COMMENT_FORCE_EXPAND_ALL = 4;

        /// <summary>
        /// Null flips IsAllExpand, and a value sets it. The result is applied to each shown
        /// comment.
        /// </summary>
        private void ExpandAll(bool? shouldExpand = null)
        {
            IsAllExpand = shouldExpand != null ? (bool)shouldExpand : !IsAllExpand;
            foreach (var entry in Comments)
            {
                entry.Value.IsExpanded = IsAllExpand;
            }
        }

        private void AddCommentToList(Comment commentCreated)
        {
            IsLoading = true;
            // The date checks are strict, so a comment dated exactly at StartDate or EndDate is
            // not cached. Duplicate IDs are skipped.
            if (commentCreated != null && !StaticComments.ContainsKey(commentCreated.VM.ID) && commentCreated.VM.Date > FetchFilters.StartDate && commentCreated.VM.Date < FetchFilters.EndDate)
            {
                StaticComments.Add(commentCreated.VM.ID, commentCreated);
                Filters.GenerateFiltersFromComments(StaticComments.Values.ToList());
            }
            CommentFiltering();
        }

        private void EditComment(Comment commentEdited)
        {
            IsLoading = true;
            if (commentEdited != null)
            {
                // The indexer adds the comment if its ID is missing and replaces it if present.
                // Comments is rebuilt anyway by CommentFiltering.
                StaticComments[commentEdited.VM.ID] = commentEdited;
                Comments[commentEdited.VM.ID] = commentEdited;
                Filters.GenerateFiltersFromComments(StaticComments.Values.ToList());
            }
            CommentFiltering();
        }
    }
}
