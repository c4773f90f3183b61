/*
 * These tests drive the Comments tab of the running app through a headless AppSession, acting as a
 * user would. Each test signs in and selects the second tab, then stores the tab page, the
 * Comments page and its CommentsVM in static fields that the helpers share. The helpers tap views
 * found by text, glyph or binding, set pickers and editors, and use AppHost.WaitFor until the view
 * model settles. Data and failures are staged by changing the fake server's store directly.
 * Assertions check both the visible cards and the records the server saved. The static fields must
 * be set by OpenTab, EditFurnaceComment or the equivalent steps before any helper that reads page
 * or vm runs.
 */
using System.Globalization;
using ApiServer;
using RenveTec.Host;
using RenveTec.Logic.Enum;
using RenveTec.ViewModels.Comments;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views;
using RenveTec.Views.Comments;
using RenveTec.Views.ListChoice;
using RenveTecCommon.Enum;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace RenveTec.Tests
{
    /// <summary>
    /// The Comments tab: listing, fetch filters, filters, search, expand, create, edit, linked documents.
    /// </summary>
    public class CommentsTests
    {
        /// <summary>
        /// The app-wide user singleton, through which tests change the current area and reach the
        /// treatment queue and the header popups.
        /// </summary>
        private static GlobalUserVM User => GlobalUserVM.Instance;
        /// <summary>
        /// The tab page, Comments page and view model of the running test. Every helper except
        /// NewFile reads them, so they must be set first; being static, each test overwrites what
        /// the previous one left.
        /// </summary>
        private static MainTabPage tabs;
        private static Comments page;
        private static CommentsVM vm;

        /// <summary>
        /// Signs in, selects the second tab and takes that tab's NavigationPage root as the
        /// Comments page. It then waits until no load runs and at least one comment is listed, so
        /// an area with no comments would never pass this wait.
        /// </summary>
        private static async Task OpenTab(AppSession session)
        {
            tabs = await session.SignIn();
            // Selecting the tab mirrors the user's switch; the page itself is read from
            // Children[1] either way.
            tabs.CurrentPage = tabs.Children[1];
            page = (Comments)((NavigationPage)tabs.Children[1]).RootPage;
            vm = (CommentsVM)page.BindingContext;
            // Count > 0 makes sure the list was actually filled, not only that no load is running
            // at this instant.
            await AppHost.WaitFor(() => !vm.IsLoading && vm.Comments.Count > 0);
        }

        /// <summary>
        /// Cards realizes the page's single CollectionView so its item views exist and can be
        /// searched; Single throws if the page holds none or several. The order follows the list,
        /// so in the first test index 0 is the newest comment.
        /// </summary>
        private static List<View> Cards() => AppHost.Realize(AppHost.Descendants(page).OfType<CollectionView>().Single());

        /// <summary>
        /// Returns every label text under the view in tree order; callers use Contains, so position
        /// does not matter.
        /// </summary>
        private static List<string> Texts(Element view) => AppHost.Descendants(view).OfType<Label>().Select(l => l.Text).ToList();

        /// <summary>The last label of the view showing the glyph: the form's and popups' ✓ and ✕ come last.</summary>
        private static Label Icon(Element view, string glyph) => AppHost.Descendants(view).OfType<Label>().Last(l => l.Text == glyph);

        /// <summary>
        /// Taps whatever view the host finds for the text; the same lookup returns null for an
        /// absent view, which the edit test asserts.
        /// </summary>
        private static void Tap(AppSession session, string text) => AppHost.Tap(session.Host.Find(text));

        /// <summary>
        /// Sets IsRefreshing just as a pull gesture would, then waits for both the caller's
        /// condition and the end of the refresh. The next step therefore sees the reloaded list
        /// with the spinner stopped.
        /// </summary>
        private static async Task Pull(Func<bool> loaded)
        {
            AppHost.Descendants(page).OfType<RefreshView>().Single().IsRefreshing = true;
            await AppHost.WaitFor(() => loaded() && !vm.IsRefreshing);
        }

        /// <summary>
        /// Stores a comment in area 10 dated now, so the next fetch of that area over the last week
        /// returns it. Domain defaults to Cost and IndicatorName is empty rather than null.
        /// </summary>
        private static void AddToServer(AppSession session, int id, string content, string domain = "Cost") =>
            session.Server.Store.Comments.Add(new SComment { ID = id, AreaID = 10, Date = DateTime.Now, Creator = "Jean Moulin", Content = content, Domain = domain, IndicatorName = "" });

        /// <summary>
        /// Opens the filters popup, sets the start date, includes the sub-areas and ticks them in the list.
        /// </summary>
        private static async Task<CommentFiltersPopup> FetchFilters(AppSession session, int days, params string[] subAreas)
        {
            // Tapping this glyph opens the fetch filters popup, which then becomes the host's top
            // page.
            Tap(session, "\uF0B0");
            var popup = (CommentFiltersPopup)session.Host.TopPage;
            // The first DatePicker sets the start of the fetch range. Tests pass 14 days, reaching
            // beyond the last week the tab loads by default.
            AppHost.Descendants(popup).OfType<DatePicker>().First().Date = DateTime.Today.AddDays(-days);
            AppHost.Descendants(popup).OfType<CheckBox>().First().IsChecked = true;
            // The sub-area field reads None while nothing is chosen. Tapping it stacks a
            // ListChoicePopup over the filters popup, as the next line checks.
            Tap(session, "None");
            Assert.IsType<ListChoicePopup>(session.Host.TopPage);
            // Each name is tapped in the list; "Check / uncheck all" selects every entry at once.
            foreach (string area in subAreas) Tap(session, area);
            // Confirms through the list popup's last check glyph. Waiting until the filters popup
            // is back on top ensures the list has closed before the caller taps Load.
            AppHost.Tap(Icon(session.Host.TopPage, "\uF00C"));
            await AppHost.WaitFor(() => session.Host.TopPage == popup);
            return popup;
        }

        /// <summary>
        /// Over two weeks with every sub-area, the fetch returns four comments, which the filter
        /// tests use as IDs 1 to 4. The filters popup stays open and is returned so filter choices
        /// can be made on it.
        /// </summary>
        private static async Task<CommentFiltersPopup> LoadAllFourComments(AppSession session)
        {
            var popup = await FetchFilters(session, 14, "Check / uncheck all");
            Tap(session, "Load");
            await AppHost.WaitFor(() => !vm.IsLoading && vm.Comments.Count == 4);
            return popup;
        }

        /// <summary>
        /// The opener is either the Create comment view or a card's edit glyph. The form's view
        /// model is returned so tests can read and drive CommentForm directly.
        /// </summary>
        private static async Task<(Page form, CommentFormVM fvm)> OpenForm(AppSession session, View opener)
        {
            AppHost.Tap(opener);
            await AppHost.WaitFor(() => session.Host.TopPage is CommentFormView);
            return (session.Host.TopPage, (CommentFormVM)session.Host.TopPage.BindingContext);
        }

        /// <summary>
        /// Writes size bytes into the app data directory. The bytes cycle through 0 to 250, so the
        /// content is not all zeros and a byte-for-byte comparison after upload is meaningful. For
        /// example, 4 &lt;&lt; 20 gives 4,194,304 bytes.
        /// </summary>
        private static string NewFile(string name, int size)
        {
            string path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, name);
            File.WriteAllBytes(path, Enumerable.Range(0, size).Select(i => (byte)(i % 251)).ToArray());
            return path;
        }

        /// <summary>
        /// Picks the files through the media button and returns the attachment rows.
        /// </summary>
        private static async Task<IList<View>> Attach(AppSession session, Page form, CommentFormVM fvm, params string[] paths)
        {
            // The picker paths and the "Choose files" answer to the action sheet must be queued
            // before the tap that consumes them.
            foreach (string path in paths) Xamarin.Essentials.FilePicker.Pending.Enqueue(path);
            session.Host.Answers.Enqueue("Choose files");
            Tap(session, "\uF319");
            // Waits until every path has become a media entry; a path that is never added keeps
            // this wait from ending.
            await AppHost.WaitFor(() => fvm.CommentForm.MediaInfoList.Count == paths.Length);
            // The rows are the children of the StackLayout bound to MediaInfoList, so they follow
            // the list order: rows[0] belongs to the first path.
            return AppHost.Descendants(form).OfType<StackLayout>().First(l => BindableLayout.GetItemsSource(l) == fvm.CommentForm.MediaInfoList).Children;
        }

        /// <summary>
        /// Area 10's last week holds only comment 1. After comment 5 is added and a pull, the list
        /// holds two with the newest first. Switching to child area 11 reloads the list with
        /// comment 2 only.
        /// </summary>
        [Fact]
        public void TheTabListsTheLastWeekOfTheAreaAndAPullOrAnAreaChangeReloads() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            Assert.Equal(new[] { 1 }, vm.Comments.Keys);
            Assert.Contains("Forklift nearly hit a pedestrian", Texts(Cards().Single()));

            AddToServer(session, 5, "Oven door stuck");
            await Pull(() => vm.Comments.Count == 2);
            Assert.Contains("Oven door stuck", Texts(Cards()[0]));

            // Changing the current area alone triggers the reload; no pull or tap is needed.
            User.ChangeCurrentArea(User.CurrentArea.Children.Single(a => a.VM.ID == 11));
            await AppHost.WaitFor(() => vm.Comments.Keys.SequenceEqual(new[] { 2 }));
            // The first label of the title view shows the current area's name.
            Assert.Equal("Line A", AppHost.Descendants(NavigationPage.GetTitleView(page)).OfType<Label>().First().Text);
        });

        /// <summary>
        /// Each tap targets the parent of the header button rather than the button, so touching
        /// next to the icon must open the popup paired with that glyph.
        /// </summary>
        [Fact]
        public void ATouchBesideAHeaderIconOpensThatIconsPopup() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var header = NavigationPage.GetTitleView(page);
            Page[] popups = { User.TreatmentQueuePopup, User.NotificationsPopup };
            foreach (var (glyph, popup) in new[] { "\uF33D", "\uF0F3" }.Zip(popups))
            {
                AppHost.Tap((View)AppHost.Descendants(header).OfType<Button>().Single(b => b.Text == glyph).Parent);
                Assert.Same(popup, session.Host.TopPage);
                // Closes the popup so the next glyph starts from the page again.
                await PopupNavigation.Instance.PopAllAsync();
            }
        });

        /// <summary>
        /// th-TH's default calendar in .NET is the Thai Buddhist one, whose years run 543 ahead, so
        /// the date range sent for the last week must not depend on the culture's calendar.
        /// </summary>
        [Fact]
        public void OnAPhoneWithAnotherCalendarTheTabListsTheLastWeekToo() => AppSession.Run(async session =>
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            // The culture is restored in finally, so later tests run under the original culture
            // even if sign-in fails; the initial load runs entirely inside the try.
            try { await OpenTab(session); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal(new[] { 1 }, vm.Comments.Keys);
        });

        [Fact]
        public void AFailedFirstFetchLeavesAnEmptyListThatCreationAndSearchUse() => AppSession.Run(async session =>
        {
            // A comment the server cannot read makes it fail the list; each retry question is answered No.
            session.Server.Store.Comments.Add(null);
            // The sign-in variant answers every retry question No and is handed an action that
            // removes the null entry, so the later creation can reach the server.
            tabs = await session.SignInDecliningRetries(() => session.Server.Store.Comments.Remove(null));
            // These steps repeat OpenTab without its wait for a non-empty list, which could never
            // be met here.
            tabs.CurrentPage = tabs.Children[1];
            page = (Comments)((NavigationPage)tabs.Children[1]).RootPage;
            vm = (CommentsVM)page.BindingContext;
            // The failed fetch leaves an empty collection rather than no collection, so the
            // creation and search below have a list to work on.
            Assert.Empty(vm.Comments);

            var (form, _) = await OpenForm(session, session.Host.Find("Create comment"));
            // Tapping the Quality icon chooses the comment's domain.
            Tap(session, DomainConstants.Quality_icon);
            AppHost.Descendants(form).OfType<Editor>().Single().Text = "Mould temperature too low";
            // Publish becomes enabled only once domain and content are set, and that may lag the
            // editor change, hence the wait.
            await AppHost.WaitFor(() => Icon(form, "\uF00C").IsEnabled);
            AppHost.Tap(Icon(form, "\uF00C"));
            // The saved comment gets ID 5, after the store's four existing ones. The longer
            // timeout covers the save running through the treatment queue.
            await AppHost.WaitFor(() => vm.Comments.ContainsKey(5), 30000);

            var search = AppHost.Descendants(page).OfType<SearchBar>().Single();
            // Search filters as soon as the text changes, since the assertion follows without a
            // wait. The lowercase "mould" matching "Mould" shows that case is ignored.
            search.Text = "mould";
            Assert.Equal(new[] { 5 }, vm.Comments.Keys);
            // Clearing the search restores the list built after the failed fetch, which still
            // holds only the new comment.
            search.Text = "";
            Assert.Equal(new[] { 5 }, vm.Comments.Keys);
        });

        /// <summary>
        /// While the gate is held, every request hangs. The queued false declines the retry offered
        /// after the failures.
        /// </summary>
        [Fact]
        public void AHangingServerIsAskedThreeTimesSixSecondsEachThenTheUserIsAsked() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            // The server takes no request while the test holds it.
            await session.Server.Store.Gate.WaitAsync();
            // Three attempts of six seconds each take at least 18 seconds; the upper bound of 30
            // leaves room for overhead.
            var started = DateTime.UtcNow;
            session.Host.Answers.Enqueue(false);
            try
            {
                AppHost.Descendants(page).OfType<RefreshView>().Single().IsRefreshing = true;
                // The 40-second timeout exceeds the three attempts plus the alert.
                await AppHost.WaitFor(() => !vm.IsRefreshing, 40000);
            }
            finally { session.Server.Store.Gate.Release(); }
            // A network error alert must have been shown once the attempts ran out.
            Assert.Contains(session.Host.Log, l => l.StartsWith("alert: Network error"));
            Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 18, 30);
        });

        /// <summary>
        /// Choosing Furnace A1 over 14 days only marks the filters as waiting for a reload. The
        /// list keeps comment 1 until Load fetches comments 1, 3 and 4, which are sorted because
        /// their order is not asserted.
        /// </summary>
        [Fact]
        public void FetchFiltersLoadTheChosenSubAreasOverTheChosenDates() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            await FetchFilters(session, 14, "Furnace A1");
            Assert.Equal("Furnace A1", vm.FetchFilters.SubAreaFilter.Label);
            Assert.True(vm.Filters.IsWaitingForReload);
            Assert.Equal(new[] { 1 }, vm.Comments.Keys);

            Tap(session, "Load");
            await AppHost.WaitFor(() => !vm.IsLoading && vm.Comments.Count == 3);
            Assert.Equal(new[] { 1, 3, 4 }, vm.Comments.Keys.OrderBy(k => k));
            Assert.False(vm.Filters.IsWaitingForReload);
        });

        /// <summary>
        /// Creator, domain, a check box and indicator filters narrow the four loaded comments
        /// locally. Reset brings back all four before each new combination.
        /// </summary>
        [Fact]
        public void FiltersOnTheLoadedCommentsNarrowTheListAndResetShowsAllAgain() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var popup = await LoadAllFourComments(session);
            async Task Choose(CommentFilterType type, string item)
            {
                // Finds the view whose tap recognizer carries this filter type as
                // CommandParameter, opens its choice list, picks the item, confirms and waits to
                // be back on the filters popup.
                AppHost.Tap(AppHost.Descendants(popup).OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => Equals(t.CommandParameter, type))));
                Tap(session, item);
                AppHost.Tap(Icon(session.Host.TopPage, "\uF00C"));
                await AppHost.WaitFor(() => session.Host.TopPage == popup);
            }
            async Task<int[]> Confirmed()
            {
                // Confirming closes every popup and applies the filters. The glyph then reopens
                // the filters popup for the next step, and the sorted keys are returned.
                AppHost.Tap(Icon(popup, "\uF00C"));
                await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                Tap(session, "\uF0B0");
                return vm.Comments.Keys.OrderBy(k => k).ToArray();
            }

            await Choose(CommentFilterType.Creator, "Marie Curie");
            Assert.Equal(new[] { 2, 4 }, await Confirmed());
            // The domain choices are labels showing each domain's icon. Adding Quality to the
            // creator filter narrows comments 2 and 4 down to 2.
            var domains = AppHost.Realize(AppHost.Descendants(popup).OfType<CollectionView>().Single());
            AppHost.Tap(domains.Single(d => ((Label)d).Text == DomainConstants.Quality_icon));
            Assert.Equal(new[] { 2 }, await Confirmed());

            Tap(session, "Reset");
            Assert.Equal(new[] { 1, 2, 3, 4 }, await Confirmed());
            // With all filters reset, ticking only the popup's last check box leaves comment 3.
            AppHost.Descendants(popup).OfType<CheckBox>().Last().IsChecked = true;
            Assert.Equal(new[] { 3 }, await Confirmed());

            Tap(session, "Reset");
            await Choose(CommentFilterType.IndicatorName, "Scrap rate");
            // Filters is keyed by name, and the indicator filter's label shows the chosen
            // indicator.
            Assert.Equal("Scrap rate", vm.Filters.Filters["IndicatorName"].Label);
            Assert.Equal(new[] { 2 }, await Confirmed());
        });

        [Fact]
        public void SearchAsYouTypeAndExpandAllWithOnlySmallListsExpandedAtLoad() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            // A single loaded comment starts expanded, while the five loaded after the pull all
            // start collapsed.
            Assert.True(Cards().OfType<Expander>().Single().IsExpanded);
            for (int id = 5; id <= 8; id++) AddToServer(session, id, $"Note {id}");
            await Pull(() => vm.Comments.Count == 5);
            Assert.All(Cards().OfType<Expander>(), e => Assert.False(e.IsExpanded));

            var search = AppHost.Descendants(page).OfType<SearchBar>().Single();
            // A partial, lowercase fragment is enough to match comment 1.
            search.Text = "forkl";
            Assert.Equal(new[] { 1 }, vm.Comments.Keys);
            search.Text = "";
            Assert.Equal(5, vm.Comments.Count);

            // The expand-all button is found by either glyph because its text switches between
            // them with its state.
            var expandAll = AppHost.Descendants(page).OfType<Button>().Single(b => b.Text == "\uF2D0" || b.Text == "\uF2D1");
            AppHost.Tap(expandAll);
            AppHost.Tap(expandAll);
            // After two taps from the state the load left, every card is expanded and the button
            // shows its first glyph; one more tap collapses them all.
            Assert.All(Cards().OfType<Expander>(), e => Assert.True(e.IsExpanded));
            Assert.Equal("\uF2D0", expandAll.Text);
            AppHost.Tap(expandAll);
            Assert.All(Cards().OfType<Expander>(), e => Assert.False(e.IsExpanded));
        });

        /// <summary>
        /// Domain, poste, spoken content and two files are set. One file is renamed and the other
        /// removed, which enables publish. Publishing queues the save and then one upload, and both
        /// must finish.
        /// </summary>
        [Fact]
        public void CreateWithSpeechAndMediaQueuesTheSaveAndTheChunkedUploads() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var (form, fvm) = await OpenForm(session, session.Host.Find("Create comment"));
            Assert.Equal("Create comment", form.Title);
            var publish = Icon(form, "\uF00C");
            Assert.False(publish.IsEnabled);

            Tap(session, DomainConstants.Quality_icon);
            Tap(session, PosteConstants.Night_icon);
            // The headless speech-to-text returns the queued phrase when the microphone glyph is
            // tapped. The wait also covers the toggle switching itself off.
            HeadlessSpeechToText.Pending.Enqueue("Mould temperature too low");
            Tap(session, "\uF130");
            await AppHost.WaitFor(() => fvm.CommentForm.Content == "Mould temperature too low" && !fvm.SpeechToggleRunning);
            string report = NewFile("scan.pdf", 4 << 20);
            var rows = await Attach(session, form, fvm, report, NewFile("notes.txt", 10));
            // On the first row, the edit glyph shows an entry and the check glyph keeps the new
            // name; the delete glyph then removes the second row.
            AppHost.Tap(Icon(rows[0], "\uF044"));
            AppHost.Descendants(rows[0]).OfType<Entry>().First().Text = "Mould report";
            AppHost.Tap(Icon(rows[0], "\uF00C"));
            AppHost.Tap(Icon(rows[1], "\uF1F8"));
            Assert.Equal(new[] { "Mould report" }, fvm.CommentForm.MediaInfoList.Select(m => m.Name));
            await AppHost.WaitFor(() => publish.IsEnabled);

            AppHost.Tap(publish);
            // Publishing shows the treatment queue popup at once instead of waiting for the
            // server.
            Assert.IsType<TreatmentQueuePopup>(session.Host.TopPage);
            var queue = User.TreatmentQueueVMInstance.Queue;
            await AppHost.WaitFor(() => queue.Count == 2 && queue.All(j => j.Logic.Status == TreatmentStatus.Done), 30000);
            // The upload is labelled with the new name plus the original file's extension.
            Assert.Equal(new[] { "Create comment", "Upload Mould report.pdf" }, queue.Select(j => j.Logic.TreatmentLabel));
            Assert.True(vm.Comments.ContainsKey(5));
            Assert.Same(page, ((NavigationPage)tabs.Children[1]).CurrentPage);
            var saved = session.Server.Store.Comments.Single(c => c.ID == 5);
            // The saved comment keeps the spoken content, the Quality domain, the Night poste and
            // the current area 10.
            Assert.Equal(("Mould temperature too low", "Quality", MobilePoste.Night, 10), (saved.Content, saved.Domain, saved.Poste.Value, saved.AreaID));
            var doc = session.Server.Store.Documents.Single(d => d.CommentID == 5);
            Assert.Equal("Mould report.pdf", doc.Name);
            Assert.Equal(File.ReadAllBytes(report), doc.Content);

            // The finished save, tapped in the queue, opens the comment in the Comments tab.
            tabs.CurrentPage = tabs.Children[0];
            // With the first tab shown and comment 5 collapsed, both the tab switch and the
            // expansion awaited below can only come from the queue command.
            vm.Comments[5].IsExpanded = false;
            User.TreatmentQueueVMInstance.ToggleTreatmentCommand.Execute(queue[0]);
            await AppHost.WaitFor(() => vm.Comments[5].IsExpanded);
            Assert.Same(tabs.Children[1], tabs.CurrentPage);
        });

        /// <summary>
        /// Shows Furnace A1, whose comment 3 has a linked document, and opens the comment's form from its card.
        /// </summary>
        private static async Task<(Page form, CommentFormVM fvm)> EditFurnaceComment(AppSession session)
        {
            await OpenTab(session);
            User.ChangeCurrentArea(User.CurrentArea.Children[0].Children.Single(a => a.VM.ID == 13));
            await AppHost.WaitFor(() => vm.Comments.Keys.SequenceEqual(new[] { 3 }) && !vm.IsLoading);
            var (form, fvm) = await OpenForm(session, Icon(Cards().Single(), "\uF044"));
            await AppHost.WaitFor(() => fvm.HasLinkedDocument);
            return (form, fvm);
        }

        /// <summary>
        /// The edit form shows the domain, text and document of comment 3. It offers no Night poste
        /// icon, and saving updates both the list and the server through one queued "Edit comment"
        /// job.
        /// </summary>
        [Fact]
        public void EditShowsTheCommentWithItsDocumentsAndSavesTheChange() => AppSession.Run(async session =>
        {
            var (form, fvm) = await EditFurnaceComment(session);
            Assert.Equal("Edit comment", form.Title);
            Assert.Equal("Environment", fvm.CommentForm.DomainSelection.Selected.ObjectItem.Name);
            var editor = AppHost.Descendants(form).OfType<Editor>().Single();
            Assert.Equal("Exhaust filter replaced", editor.Text);
            Assert.Null(session.Host.Find(PosteConstants.Night_icon));
            Assert.Contains("Filter photo.jpg", Texts(form));

            editor.Text = "Exhaust filter replaced twice";
            AppHost.Tap(Icon(form, "\uF00C"));
            await AppHost.WaitFor(() => vm.Comments[3].VM.Content == "Exhaust filter replaced twice", 30000);
            Assert.Equal("Exhaust filter replaced twice", session.Server.Store.Comments.Single(c => c.ID == 3).Content);
            Assert.Equal("Edit comment", User.TreatmentQueueVMInstance.Queue.Single().Logic.TreatmentLabel);
        });

        [Fact]
        public void ALinkedDocumentDownloadsThroughTheQueueAndManageOpensItInDocuments() => AppSession.Run(async session =>
        {
            await EditFurnaceComment(session);
            var opened = Xamarin.Essentials.Launcher.Opened;
            // Launcher.Opened records every file the app opens; its count is taken first so that
            // only a newly opened file ends the wait.
            int count = opened.Count;
            Tap(session, "\uF33D");
            await AppHost.WaitFor(() => opened.Count > count, 30000);
            Assert.Equal("Downloading Filter photo.jpg", User.TreatmentQueueVMInstance.Queue.Single().Logic.TreatmentLabel);
            // The opened file's bytes must equal document 111 on the server.
            Assert.Equal(session.Server.Store.Documents.Single(d => d.ID == 111).Content, File.ReadAllBytes(opened.Last()));

            // Manage switches to the fourth tab and keeps area 13 as the current area.
            Tap(session, "Manage");
            await AppHost.WaitFor(() => tabs.CurrentPage == tabs.Children[3]);
            Assert.Equal(13, User.CurrentArea.VM.ID);
            var documents = (NavigationPage)tabs.Children[3];
            await AppHost.WaitFor(() => documents.CurrentPage.BindingContext is ViewModels.Documents.DocumentsVM d && d.Documents.Any(x => x.VM.ID == 111));
            // A navigation stack of two means a documents page was pushed above the tab's root
            // page.
            Assert.Equal(2, documents.Navigation.NavigationStack.Count);
        });

        [Fact]
        public void ClosingTheFormDiscardsTheAttachedMedia() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var (form, fvm) = await OpenForm(session, session.Host.Find("Create comment"));
            await Attach(session, form, fvm, NewFile("photo.jpg", 100));
            // Tapping the close glyph returns to the Comments page and empties the form's media
            // list.
            AppHost.Tap(Icon(form, "\uF00D"));
            await AppHost.WaitFor(() => session.Host.TopPage == page);
            Assert.Empty(fvm.CommentForm.MediaInfoList);
            // The pause gives any job created by the closed form time to reach the queue before it
            // is checked for emptiness.
            await Task.Delay(2500);
            Assert.Empty(User.TreatmentQueueVMInstance.Queue);
        });

        /// <summary>
        /// A domain filter hides comment 1, a reply notification for it clears the filters, and a
        /// change to Furnace A1 rebuilds the domain choices from its own comments.
        /// </summary>
        [Fact]
        public void FilterChoicesFollowTheLoadedCommentsAndAReplyClearsThem() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var furnace = User.CurrentArea.Children[0].Children.Single(a => a.VM.ID == 13);
            await LoadAllFourComments(session);
            void Quality()
            {
                // Executes the domain item's command and the confirm command on the view model
                // directly, without opening the popups.
                vm.Filters.DomainFilter.Items["Quality"].Command.Execute(null);
                vm.Filters.ConfirmFiltersCommand.Execute(null);
                Assert.Equal(new[] { 2 }, vm.Comments.Keys);
            }
            Quality();

            // A reply to comment 1, hidden by the filter, clears the filters to show it.
            User.NavigateToScope(new Models.NavigateToScopeInfo(MobileNotificationOrigin.CommentReply, 10, 1));
            // All four comments reappear because the reply navigation cleared the filters.
            await AppHost.WaitFor(() => vm.Comments.Count == 4);
            Quality();

            // Comment 3 is the only one of Furnace A1: the Quality choice is gone, so it filters nothing.
            User.ChangeCurrentArea(furnace);
            // The domain choices are rebuilt from the newly loaded comments and drop to one.
            await AppHost.WaitFor(() => !vm.IsLoading && vm.Filters.DomainFilter.Items.Count == 1);
            Assert.Equal(new[] { 3 }, vm.Comments.Keys);
        });

        [Fact]
        public void PublishNeedsContentAndAFailedSaveHoldsItsUploadsUntilARetry() => AppSession.Run(async session =>
        {
            await OpenTab(session);
            var (form, fvm) = await OpenForm(session, session.Host.Find("Create comment"));
            // Renaming the single row and then tapping the close glyph keeps its previous name,
            // which is shown without the file's extension.
            var row = (await Attach(session, form, fvm, NewFile("photo.jpg", 100)))[0];
            AppHost.Tap(Icon(row, "\uF044"));
            AppHost.Descendants(row).OfType<Entry>().First().Text = "Leak";
            AppHost.Tap(Icon(row, "\uF00D"));
            Assert.Equal("photo", fvm.CommentForm.MediaInfoList.Single().Name);

            // The site's disk use has arrived, so only the content can hold the publish back.
            await AppHost.WaitFor(() => fvm.CommentForm.IsValidMedia);
            // Publish is called directly on blank content; after a short pause nothing has been
            // queued.
            var queue = User.TreatmentQueueVMInstance.Queue;
            fvm.CommentForm.Content = "  ";
            fvm.Publish();
            await Task.Delay(100);
            Assert.Empty(queue);

            // The server refuses the save while the area is unknown to it.
            var area = session.Server.Store.Area(10);
            // The save is refused while area 10 goes by another ID on the server. The upload then
            // stays Waiting behind the failed save, and the server stores no comment 5.
            area.ID = -10;
            fvm.CommentForm.Content = "Oven door stuck";
            AppHost.Tap(Icon(form, "\uF00C"));
            await AppHost.WaitFor(() => queue.Count == 2 && queue[0].Logic.Status == TreatmentStatus.Failed);
            Assert.Equal(TreatmentStatus.Waiting, queue[1].Logic.Status);
            Assert.DoesNotContain(session.Server.Store.Comments, c => c.ID == 5);

            // With the ID restored, retrying the failed save lets both jobs finish. The stored
            // document keeps the file's original name with its extension.
            area.ID = 10;
            User.TreatmentQueueVMInstance.RetryCommand.Execute(queue[0]);
            await AppHost.WaitFor(() => queue.All(j => j.Logic.Status == TreatmentStatus.Done), 30000);
            Assert.True(vm.Comments.ContainsKey(5));
            Assert.Equal("photo.jpg", session.Server.Store.Documents.Single(d => d.CommentID == 5).Name);
        });
    }
}
