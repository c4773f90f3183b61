/*
 * Drives the Actions tab of the running app end to end through AppSession and AppHost: each test
 * signs in against the seeded server, opens the tab, taps labels found by text or glyph, and
 * checks both the view models and the server's Store. The helpers chain: OpenTab signs in and
 * waits for a loaded list, Rows realises the cards, Choose and Confirm work a list-choice popup,
 * and OpenForm and OpenChat wait until their page or popup is ready. Loads, popups and publishing
 * end asynchronously, so every check after them waits through AppHost.WaitFor, with 30000 passed
 * where the treatment queue must reach the server first.
 */
using RenveTec.Host;
using RenveTec.Logic.Enum;
using RenveTec.ViewModels.Actions;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views;
using RenveTec.Views.Actions;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xunit;

namespace RenveTec.Tests
{
    /// <summary>
    /// The Actions tab: list, filters, search, create, edit, chat, linked documents, notifications.
    /// </summary>
    public class ActionsTests
    {
        /// <summary>
        /// Read on each use rather than stored, because each AppSession.Run clears the singleton's
        /// _instance field, so a stored value could belong to an earlier run.
        /// </summary>
        private static GlobalUserVM User => GlobalUserVM.Instance;

        /// <summary>
        /// Selects the third tab, index 2, whose NavigationPage holds the Actions page, and waits
        /// until the list has at least one action and is no longer loading; the failed-fetch test
        /// needs an empty list, so it opens the tab itself.
        /// </summary>
        private static async Task<(Actions page, ActionsVM vm)> OpenTab(AppSession session)
        {
            MainTabPage tabs = await session.SignIn();
            tabs.CurrentPage = tabs.Children[2];
            var page = (Actions)((NavigationPage)tabs.Children[2]).RootPage;
            var vm = (ActionsVM)page.BindingContext;
            await AppHost.WaitFor(() => vm.Actions.Count > 0 && !vm.IsLoading);
            return (page, vm);
        }

        /// <summary>
        /// Realises the item views of the page's only CollectionView, each an Expander card; Cast
        /// throws if a template yields another view type. The list is a snapshot, so tests call
        /// Rows again after the list changes.
        /// </summary>
        private static List<Expander> Rows(Actions page) => AppHost.Realize(AppHost.Descendants(page).OfType<CollectionView>().Single()).Cast<Expander>().ToList();

        /// <summary>
        /// First throws when no Label has exactly this text, so a missing text fails the test at
        /// that step.
        /// </summary>
        private static Label Label(Element root, string text) => AppHost.Descendants(root).OfType<Label>().First(l => l.Text == text);

        /// <summary>
        /// LastOrDefault gives null on an empty popup stack, and null fails the type test, so the
        /// wait goes on until a T is on top.
        /// </summary>
        private static async Task Popup<T>() => await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is T);

        /// <summary>Taps the check mark that confirms a popup or publishes a form.</summary>
        private static void Confirm(Element root) => AppHost.Tap(AppHost.Descendants(root).OfType<Label>().Last(l => l.Text == "\uF00C"));

        /// <summary>Taps the items in the list choice popup on top, then its confirm button.</summary>
        private static async Task Choose(AppSession session, params string[] items)
        {
            // The popup is kept so the last wait can tell when it has closed.
            await Popup<Views.ListChoice.ListChoicePopup>();
            var popup = session.Host.TopPage;
            // Items are tapped once each, in order; several items make a multi-selection, as with
            // 'Line A' and 'Furnace A1' in the fetch filter test.
            foreach (string item in items) AppHost.Tap(Label(popup, item));
            Confirm(popup);
            // Once the popup is no longer on top, the choice has been applied and the caller's
            // page can be used again.
            await AppHost.WaitFor(() => session.Host.TopPage != popup);
        }

        /// <summary>Taps the view that opens the action form and waits until the form is loaded.</summary>
        private static async Task<(ActionFormView form, ActionFormVM vm)> OpenForm(AppSession session, View opener)
        {
            AppHost.Tap(opener);
            // The form counts as ready only when it is on top and its view model has stopped
            // loading, so the fields filled by the load can be read at once.
            await AppHost.WaitFor(() => session.Host.TopPage is ActionFormView form && !((ActionFormVM)form.BindingContext).IsLoading);
            return ((ActionFormView)session.Host.TopPage, (ActionFormVM)session.Host.TopPage.BindingContext);
        }

        /// <summary>Taps the chat icon of the first card and waits for its three messages.</summary>
        private static async Task<(ActionChatPopup chat, ActionChatVM vm)> OpenChat(AppSession session, Actions page)
        {
            // Only the first card is searched, so the chat opened is that of the first row, action
            // 1.
            AppHost.Tap(Label(Rows(page)[0], "\uF4B6"));
            await Popup<ActionChatPopup>();
            var chat = (ActionChatPopup)session.Host.TopPage;
            var vm = (ActionChatVM)chat.BindingContext;
            // Three is the number of seeded messages of action 1; the chat test counts on from it:
            // 4 after a refresh, then 5 and 6 after two sends.
            await AppHost.WaitFor(() => vm.Messages.Count == 3);
            return (chat, vm);
        }

        /// <summary>
        /// Wraps a synchronous UI step as a completed Task so it fits the Func&lt;Task&gt;
        /// parameter of Filter.
        /// </summary>
        private static Task Do(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        [Fact]
        public void ListShowsTheAreasActionsColouredAndReloadsOnPullAndOnAreaChange() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var rows = Rows(page);
            // The card title is the third child of the FlexLayout inside the header Frame; the
            // three rows are actions 1, 4 and 5.
            Assert.Equal(new[] { "Oil leak near press 3", "Second coffee machine", "Exhaust smoke too dark" }, rows.Select(r => ((Label)((FlexLayout)((Frame)r.Header).Content).Children[2]).Text));
            // rows[1] shows action 4; its date label is found by the view model's FormattedDate
            // text and must be grey and struck through.
            Label canceledDate = Label(rows[1], vm.Actions[4].FormattedDate);
            Assert.Equal(Color.Gray, canceledDate.TextColor);
            Assert.Equal(TextDecorations.Strikethrough, canceledDate.TextDecorations);
            Assert.Equal(Color.White, Label(rows[0], "Oil leak near press 3").TextColor);
            Assert.Equal(Color.FromHex("#FF9800"), Label(rows[0], "In progress").TextColor);

            // Changing the server copy of action 1 and then setting IsRefreshing, as a pull would,
            // checks that the refresh fetches again rather than reusing the loaded data.
            session.Server.Store.Actions[0].ProblemDescription = "Oil leak fixed";
            AppHost.Descendants(page).OfType<RefreshView>().Single().IsRefreshing = true;
            // Waiting also for IsRefreshing to drop means the refresh has fully ended before the
            // area change.
            await AppHost.WaitFor(() => vm.Actions[1].VM.ProblemDescription == "Oil leak fixed" && !vm.IsRefreshing);

            await Constants.OpenPopup(User.AreaNavigationPopup);
            // The fourth child of the row holding 'Line A' in the area navigation popup switches
            // the current area to Line A; after that, only action 2 is listed.
            AppHost.Tap(((FlexLayout)session.Host.Find("Line A").Parent).Children[3]);
            await AppHost.WaitFor(() => vm.Actions.Keys.SequenceEqual(new[] { 2 }));
            // Action 2's title uses the FadRed colour from Constants, while action 1's title above
            // is white.
            Assert.Equal(Constants.GetColor("FadRed"), Label(Rows(page)[0], "Scratches on glass sheets").TextColor);
        });

        [Fact]
        public void FetchFiltersLoadSubAreasAndArchivedAndListFiltersNarrowResetAndConfirm() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            AppHost.Tap(session.Host.Find("\uF0B0"));
            await Popup<ActionFiltersPopup>();
            var filters = session.Host.TopPage;
            var boxes = AppHost.Descendants(filters).OfType<CheckBox>().ToList();
            boxes[0].IsChecked = true;
            boxes[1].IsChecked = true;
            // Checking the first two boxes only sets IsWaitingForReload; nothing is fetched until
            // Load is tapped.
            Assert.True(vm.Filters.IsWaitingForReload);
            AppHost.Tap(session.Host.Find("None"));
            // Tapping 'None' opens the sub-area choice; adding Line A and Furnace A1 widens the
            // fetch so Load returns five actions.
            await Choose(session, "Line A", "Furnace A1");
            AppHost.Tap(session.Host.Find("Load"));
            await AppHost.WaitFor(() => vm.Actions.Count == 5 && !vm.IsLoading);
            // After a fetch every card is collapsed; after the first Filter call below, every card
            // is expanded again.
            Assert.All(vm.Actions.Values, a => Assert.False(a.IsExpanded));
            // Kept so the date filter below can pick action 5's creation day exactly.
            DateTime created5 = vm.Actions[5].VM.CreationDate.Date;

            // Each call reopens the popup if it is closed, taps Reset so earlier picks do not add
            // up, applies one pick, confirms, waits for an empty popup stack and compares the
            // sorted keys with expected.
            async Task Filter(Func<Task> pick, params int[] expected)
            {
                // Reset and Confirm are tapped on the kept reference, so a reopened popup has to
                // be that same instance; only the first call finds it still on top.
                if (session.Host.TopPage != filters)
                {
                    AppHost.Tap(session.Host.Find("\uF0B0"));
                    await Popup<ActionFiltersPopup>();
                }
                AppHost.Tap(Label(filters, "Reset"));
                await pick();
                Confirm(filters);
                await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal(expected, vm.Actions.Keys.OrderBy(k => k));
            }
            async Task List(ActionFilterType type, string item)
            {
                // The label is found by the ActionFilterType set as its tap CommandParameter, not
                // by its text.
                AppHost.Tap(AppHost.Descendants(filters).OfType<Label>().First(l => l.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => type.Equals(g.CommandParameter))));
                await Choose(session, item);
            }
            // Each expected set is what one filter leaves of the five fetched actions: status Open
            // keeps 2 and 5, priority 2 keeps 1 and 5, and so on.
            await Filter(() => List(ActionFilterType.Status, "Open"), 2, 5);
            Assert.All(vm.Actions.Values, a => Assert.True(a.IsExpanded));
            await Filter(() => List(ActionFilterType.Priority, "2"), 1, 5);
            await Filter(() => List(ActionFilterType.Manager, "Dev User"), 2, 4);
            await Filter(() => List(ActionFilterType.Localisation, "Burner zone"), 3, 5);
            await Filter(() => List(ActionFilterType.Creator, "Marie Curie"), 2);
            // Tapping the cost domain icon leaves action 4 alone.
            await Filter(() => Do(() => AppHost.Tap(Label(filters, DomainConstants.Cost_icon))), 4);
            // The third check box is a list filter that leaves action 1 alone.
            await Filter(() => Do(() => boxes[2].IsChecked = true), 1);
            // Setting the date picker to action 5's creation day leaves action 5 alone.
            await Filter(() => Do(() => AppHost.Descendants(filters).OfType<DatePicker>().Single().Date = created5), 5);
            // With nothing picked after Reset, all five actions come back, which shows that Reset
            // clears every filter above.
            await Filter(() => Task.CompletedTask, 1, 2, 3, 4, 5);
        });

        [Fact]
        public void SearchFiltersAsYouTypeAndExpandAllTogglesEveryCard() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var search = AppHost.Descendants(page).OfType<SearchBar>().Single();
            // The search applies on each Text change with no wait, and it ignores case: 'SEAL'
            // matches action 1, and 'marie' matches actions 1 and 5.
            search.Text = "SEAL";
            Assert.Equal(new[] { 1 }, vm.Actions.Keys);
            search.Text = "marie";
            Assert.Equal(new[] { 1, 5 }, vm.Actions.Keys);
            // Clearing the text restores the three actions of the area.
            search.Text = "";
            Assert.Equal(3, vm.Actions.Count);

            var rows = Rows(page);
            // Every card is expanded after the search, so the first tap of the expand-all button
            // collapses them all.
            Assert.All(rows, r => Assert.True(r.IsExpanded));
            var expandAll = AppHost.Descendants(page).OfType<Button>().Single(b => b.Command == vm.ExpandAllCommand);
            AppHost.Tap(expandAll);
            Assert.All(rows, r => Assert.False(r.IsExpanded));
            // Tapping one header expands only rows[2], action 5; with the cards mixed, the next
            // expand-all tap expands every card rather than toggling each one.
            AppHost.Tap(rows[2].Header);
            Assert.True(vm.Actions[5].IsExpanded);
            AppHost.Tap(expandAll);
            Assert.All(rows, r => Assert.True(r.IsExpanded));
        });

        [Fact]
        public void CreatePublishesTheFilledFormWithPinsAndMediaThroughTheQueue() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var (form, fvm) = await OpenForm(session, session.Host.Find("Create action"));
            // The publish label is the last confirm glyph on the form and stays disabled until the
            // required fields are set.
            Label publish = AppHost.Descendants(form).OfType<Label>().Last(l => l.Text == "\uF00C");
            // The first Entry starts with the signed-in user's name as creator.
            Assert.Equal("Dev User", AppHost.Descendants(form).OfType<Entry>().First().Text);
            Assert.False(publish.IsEnabled);

            // Each pair is the text a field shows now and the choice to make: localisation,
            // manager, priority 1 to 3, and status Open to In progress.
            foreach (var (field, choice) in new[] { ("Main entrance", "Main entrance"), ("Marie Curie", "Dev User"), ("1", "3"), ("Open", "In progress") })
            {
                AppHost.Tap(Label(form, field));
                await Choose(session, choice);
            }
            AppHost.Tap(Label(form, DomainConstants.Quality_icon));
            // Overwriting the creator Entry checks that the stored Creator is what was typed, not
            // the signed-in user.
            AppHost.Descendants(form).OfType<Entry>().First().Text = "Jean Moulin";
            var mics = AppHost.Descendants(form).OfType<Label>().Where(l => l.Text == "\uF130").ToList();
            // The three microphone labels are paired in order with the problem, action description
            // and comment texts, each queued for the headless speech service to return.
            foreach (var (mic, text) in mics.Zip(new[] { "Cracked window", "Replace the pane", "Urgent" }))
            {
                Host.HeadlessSpeechToText.Pending.Enqueue(text);
                AppHost.Tap(mic);
                // Waiting for SpeechToggleRunning to drop keeps one recognition from overlapping
                // the next tap.
                await AppHost.WaitFor(() => !fvm.SpeechToggleRunning);
            }
            // Tapping 'Line A' pins that sub-area, which the server stores as pin 11.
            AppHost.Tap(Label(form, "Line A"));
            string photo = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "window.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });
            Xamarin.Essentials.MediaPicker.Pending.Enqueue(photo);
            AppHost.Tap(Label(form, "\uF319"));
            await AppHost.WaitFor(() => fvm.ActionForm.MediaInfoList.Count == 1);
            await AppHost.WaitFor(() => publish.IsEnabled);

            AppHost.Tap(publish);
            // Publishing shows the treatment queue popup at once; the queue then holds two
            // treatments, which the checks below find as the stored action and its uploaded
            // document.
            Assert.Same(User.TreatmentQueuePopup, session.Host.TopPage);
            await AppHost.WaitFor(() => User.TreatmentQueueVMInstance.Queue.Count == 2);
            await AppHost.WaitFor(() => vm.Actions.Values.Any(a => a.VM.ProblemDescription == "Cracked window"), 30000);
            var stored = session.Server.Store.Actions.Last();
            // One tuple checks every field sent; the stored status name is InProgress, not the 'In
            // progress' label that the form shows.
            Assert.Equal(("Jean Moulin", "Dev User", "Main entrance", 3, "InProgress", "Quality", "Replace the pane", "Urgent", 11),
                (stored.Creator, stored.Manager.Name, stored.Localisation.Name, stored.Priority, stored.Status.Name, stored.Domain, stored.ActionDescription, stored.Comment, stored.Pins.Single()));
            // The picked photo becomes a document of the new action, named from the file.
            await AppHost.WaitFor(() => session.Server.Store.Documents.Any(d => d.ActionID == stored.ID && d.Name.StartsWith("window")), 30000);
        });

        [Fact]
        public void TheFormListsTheSubAreasInTreeOrderEachTimeItOpens() => AppSession.Run(async session =>
        {
            var (page, _) = await OpenTab(session);
            // Opening the form twice checks that the pinned sub-area keys come as 10, 11, 13, 14,
            // 12 each time, neither duplicated nor reordered by a second open.
            for (int time = 0; time < 2; time++)
            {
                var (_, fvm) = await OpenForm(session, session.Host.Find("Create action"));
                Assert.Equal(new[] { 10, 11, 13, 14, 12 }, fvm.ActionForm.PinnedSubAreas.Keys);
                // Popping the form returns to the Actions page before the next open.
                await page.Navigation.PopAsync();
            }
        });

        [Fact]
        public void EditOpensOnlyAnEditableActionFilledWithItsValuesPinsAndDocumentsAndSavesTheChange() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            // A pin added to the server copy of action 1 must show as the only selected sub-area
            // in the form.
            session.Server.Store.Actions[0].Pins.Add(11);
            var rows = Rows(page);
            // Tapping the edit glyph of rows[2] must not open a form: the form comes from rows[0],
            // and a navigation stack of two pages shows that only one form was pushed.
            AppHost.Tap(Label(rows[2], "\uF044"));
            var (form, fvm) = await OpenForm(session, Label(rows[0], "\uF044"));
            await AppHost.WaitFor(() => fvm.HasLinkedDocument);
            var texts = AppHost.Descendants(form).OfType<Label>().Select(l => l.Text).ToList();
            Assert.Equal("Edit action", form.Title);
            Assert.Equal(2, page.Navigation.NavigationStack.Count);
            // Assert.Subset only needs these texts among the form's labels: localisation, manager,
            // priority, status and the linked document's name.
            Assert.Subset(texts.ToHashSet(), new HashSet<string> { "Main entrance", "Marie Curie", "2", "In progress", "Leak photo.jpg" });
            Assert.Equal("Oil leak near press 3", AppHost.Descendants(form).OfType<Editor>().First().Text);
            Assert.Equal(new[] { 11 }, fvm.ActionForm.PinnedSubAreas.Where(p => p.Value.IsSelected).Select(p => p.Key));
            Assert.Equal("Safety", fvm.ActionForm.DomainSelection.Selected.ObjectItem.Name);

            AppHost.Descendants(form).OfType<Editor>().First().Text = "Oil leak near press 4";
            AppHost.Tap(Label(form, "In progress"));
            // The status is changed through the same list-choice popup; the save goes through the
            // treatment queue, hence the long wait.
            await Choose(session, "Done");
            Confirm(form);
            await AppHost.WaitFor(() => vm.Actions[1].VM.ProblemDescription == "Oil leak near press 4", 30000);
            // Store.Actions[0] is action 1: its description and status are changed and its pin is
            // kept.
            Assert.Equal(("Oil leak near press 4", "Done", 11), (session.Server.Store.Actions[0].ProblemDescription, session.Server.Store.Actions[0].Status.Name, session.Server.Store.Actions[0].Pins.Single()));
            Assert.Contains("Oil leak near press 4", AppHost.Descendants(Rows(page)[0]).OfType<Label>().Select(l => l.Text));
        });

        [Fact]
        public void ChatShowsTagsAsNamesRefreshesAndSendsATagChosenAfterAt() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var (chat, cvm) = await OpenChat(session, page);
            // Collects the HTML labels of the realised messages; a tag in a stored message is
            // shown as the user's name in bold blue.
            var html = AppHost.Realize(chat.FindByName<CollectionView>("MessageCollection")).SelectMany(v => AppHost.Descendants(v).OfType<Label>()).Where(l => l.TextType == TextType.Html).Select(l => l.Text).ToList();
            Assert.Contains("Thanks <strong><font color=\"#007bff\">Marie Curie</font></strong> please check tomorrow ", html);

            session.Server.Store.Messages.Add(new ApiServer.SMessage { ID = 9, ActionID = 1, Author = "Jean Moulin", Message = "On my way", SendOn = DateTime.Now });
            AppHost.Tap(Label(chat, "\uF2F1"));
            await AppHost.WaitFor(() => cvm.Messages.Count == 4 && !cvm.IsRefreshing);

            var editor = chat.FindByName<Editor>("messageEditor");
            editor.Text = "Please @";
            // A lone '@' offers all three taggable users; '@cur' then narrows the realised list to
            // a single user.
            Assert.Equal(3, cvm.TaggableUsers.Count);
            editor.Text = "Please @cur";
            Assert.True(cvm.IsTagListVisible);
            var marie = AppHost.Realize(chat.FindByName<CollectionView>("AvailableUsersForTagCollection")).Single();
            AppHost.Tap(AppHost.Descendants(marie).OfType<Label>().First());
            // Choosing the user replaces only '@cur' with the user's code in braces plus a
            // trailing space, and hides the list.
            Assert.Equal("Please {{MCU002}} ", editor.Text);
            Assert.False(cvm.IsTagListVisible);
            editor.Text += "look";
            AppHost.Tap(session.Host.Find("\uF1D8"));
            await AppHost.WaitFor(() => cvm.Messages.Count == 5 && !cvm.IsSending);
            // On sending, the code tag is stored as the name tag with an underscore, while the
            // view model renders it back as the bold name.
            Assert.Equal("Please {{Marie_Curie}} look", session.Server.Store.Messages.Last().Message);
            Assert.Equal("Please <strong><font color=\"#007bff\">Marie Curie</font></strong> look ", cvm.Messages.Last().HtmlMessage);
            // The editor is emptied after a successful send; ?? treats null as empty.
            Assert.Equal("", editor.Text ?? "");

            editor.Text = "Please @mar";
            Assert.True(cvm.IsTagListVisible);
            AppHost.Tap(session.Host.Find("\uF1D8"));
            await AppHost.WaitFor(() => cvm.Messages.Count == 6 && !cvm.IsSending);
            // Sending while the tag list is open and no user has been chosen sends '@mar' as plain
            // text, empties the editor and closes the list.
            Assert.Equal(("Please @mar ", "", false), (cvm.Messages.Last().HtmlMessage, editor.Text ?? "", cvm.IsTagListVisible));

            // Only the word being typed becomes the tag: an e-mail address before it stays.
            editor.Text = "Mail jean@example.com please @";
            editor.Text = "Mail jean@example.com please @cur";
            AppHost.Tap(AppHost.Descendants(AppHost.Realize(chat.FindByName<CollectionView>("AvailableUsersForTagCollection")).Single()).OfType<Label>().First());
            Assert.Equal("Mail jean@example.com please {{MCU002}} ", editor.Text);
        });

        [Fact]
        public void LinkedDocumentDownloadsThroughTheQueueAndManageOpensTheDocumentsTab() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var (form, fvm) = await OpenForm(session, Label(Rows(page)[0], "\uF044"));
            await AppHost.WaitFor(() => fvm.HasLinkedDocument);
            // The document row is the FlexLayout that holds the name label; its fourth child
            // downloads and opens the file, and its third child opens the documents tab.
            var row = (FlexLayout)Label(form, "Leak photo.jpg").Parent;
            // Counting before the tap lets the wait detect a new open even if Opened already holds
            // entries.
            int opened = Xamarin.Essentials.Launcher.Opened.Count;
            AppHost.Tap(row.Children[3]);
            await AppHost.WaitFor(() => Xamarin.Essentials.Launcher.Opened.Count > opened, 30000);
            string path = Xamarin.Essentials.Launcher.Opened.Last();
            Assert.EndsWith("Leak photo.jpg", path);
            // The opened file must hold the same bytes as document 110 on the server.
            Assert.Equal(session.Server.Store.Documents.Single(d => d.ID == 110).Content, File.ReadAllBytes(path));

            AppHost.Tap(row.Children[2]);
            var tabs = (MainTabPage)session.Host.App.MainPage;
            await AppHost.WaitFor(() => tabs.CurrentPage == tabs.Children[3]);
            // The documents tab, index 3, must end with the tools of document 110 on top.
            await AppHost.WaitFor(() => (session.Host.TopPage.BindingContext as ViewModels.Documents.DocumentToolsVM)?.Document.VM.ID == 110);
        });

        [Fact]
        public void ChatAndWorkflowNotificationsOpenTheActionsTabWithTheActionExpanded() => AppSession.Run(async session =>
        {
            var extra = ApiServer.Json.Copy<ApiServer.SAction>(session.Server.Store.Actions[3]);
            extra.ID = 7;
            // A copy of the fourth seeded action, given ID 7, makes four actions in the user's
            // area.
            session.Server.Store.Actions.Add(extra);
            // SignIn is called instead of OpenTab so the Actions tab is not selected beforehand,
            // and only the notification can switch to it.
            MainTabPage tabs = await session.SignIn();
            var vm = (ActionsVM)((NavigationPage)tabs.Children[2]).RootPage.BindingContext;
            var notifications = (ViewModels.Notifications.NotificationsVM)User.NotificationsPopup.BindingContext;
            // Twelve is the seeded notification count.
            await AppHost.WaitFor(() => notifications.Notifications.Count == 12 && vm.Actions.Count == 4);
            Assert.All(vm.Actions.Values, a => Assert.False(a.IsExpanded));

            // Both notifications point at action 1; only notification 7 must also open its chat
            // popup.
            foreach (int id in new[] { 8, 7 })
            {
                await AppSession.ReadNotification(id);
                await AppHost.WaitFor(() => tabs.CurrentPage == tabs.Children[2] && vm.Actions[1].IsExpanded);
                Assert.Equal(new[] { 1 }, vm.Actions.Values.Where(a => a.IsExpanded).Select(a => a.VM.ID));
                Assert.Equal(id == 7, session.Host.TopPage is ActionChatPopup);
                // Collapsing action 1 again lets the next notification's wait see it expand anew.
                vm.Actions[1].IsExpanded = false;
            }
            // The chat left open by notification 7 loads action 1's three messages.
            await AppHost.WaitFor(() => ((ActionChatVM)session.Host.TopPage.BindingContext).Messages.Count == 3);
        });

        [Fact]
        public void ADomainFilterWhoseDomainIsGoneAfterAReloadHidesNothing() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            AppHost.Tap(session.Host.Find("\uF0B0"));
            await Popup<ActionFiltersPopup>();
            AppHost.Tap(Label(session.Host.TopPage, DomainConstants.Safety_icon));
            Confirm(session.Host.TopPage);
            // The Safety domain filter leaves action 1 alone and applies on confirm, with no
            // reload.
            Assert.Equal(new[] { 1 }, vm.Actions.Keys);

            await Constants.OpenPopup(User.AreaNavigationPopup);
            AppHost.Tap(((FlexLayout)session.Host.Find("Line A").Parent).Children[3]);
            // After moving to Line A the list is exactly action 2, so the Safety filter left from
            // the old area hides nothing.
            await AppHost.WaitFor(() => vm.Actions.Keys.SequenceEqual(new[] { 2 }));
        });

        [Fact]
        public void AChatNotificationOfAnArchivedActionTurnsArchivedOnAndOpensItsChat() => AppSession.Run(async session =>
        {
            // A chat notification for action 3, added before sign-in, makes 13 notifications: the
            // 12 seeded and this one.
            session.Server.Store.Notifications.Add(new ApiServer.SNotif { ID = 20, User = "DEV001", Title = "NewChatMessage", Origin = RenveTecCommon.Enum.MobileNotificationOrigin.Chat, EntityID = 3, OriginDomain = "Delivery", SendDate = DateTime.Now });
            MainTabPage tabs = await session.SignIn();
            var vm = (ActionsVM)((NavigationPage)tabs.Children[2]).RootPage.BindingContext;
            var notifications = (ViewModels.Notifications.NotificationsVM)User.NotificationsPopup.BindingContext;
            await AppHost.WaitFor(() => notifications.Notifications.Count == 13);
            await AppSession.ReadNotification(20);

            // TryGetValue is needed because action 3 is listed only after the notification has
            // turned archived on and changed the area.
            await AppHost.WaitFor(() => vm.Actions.TryGetValue(3, out var done) && done.IsExpanded);
            Assert.True(vm.FetchFilters.IsArchivedInclude);
            // Reading the notification also moves the current area to 13.
            Assert.Equal(13, User.CurrentArea.VM.ID);
            Assert.IsType<ActionChatPopup>(session.Host.TopPage);
        });

        [Fact]
        public void AFailedSendOrEditKeepsWhatTheUserHas() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            var (chat, cvm) = await OpenChat(session, page);
            // Removing action 1 from the server makes both the chat send and the later edit of
            // that action fail.
            session.Server.Store.Actions.RemoveAt(0);
            chat.FindByName<Editor>("messageEditor").Text = "Lost";
            AppHost.Tap(session.Host.Find("\uF1D8"));
            await AppHost.WaitFor(() => !cvm.IsSending);
            // The failed send keeps the typed text and adds no message.
            Assert.Equal(("Lost", 3), (chat.FindByName<Editor>("messageEditor").Text, cvm.Messages.Count));
            await Constants.ClosePopup();

            var (form, _) = await OpenForm(session, Label(Rows(page)[0], "\uF044"));
            AppHost.Descendants(form).OfType<Editor>().First().Text = "Gone";
            Confirm(form);
            var queue = User.TreatmentQueueVMInstance;
            // The edit goes through the treatment queue, so its failure shows as the first queue
            // entry turning Failed.
            await AppHost.WaitFor(() => queue.Queue.FirstOrDefault()?.Logic.Status == TreatmentStatus.Failed);
            // The list keeps the old description, so 'Gone' is not applied locally after the
            // failure.
            Assert.Equal("Oil leak near press 3", vm.Actions[1].VM.ProblemDescription);
        });

        [Fact]
        public void AFailedFirstFetchLeavesAnEmptyListThatCreationAndSearchUse() => AppSession.Run(async session =>
        {
            // An action without a status makes the server fail the list; each retry question is answered No.
            session.Server.Store.Actions.Add(new ApiServer.SAction { ID = 99, AreaID = 10 });
            // The repair removes action 99, the last one in the Store, only once every declined
            // retry has been logged.
            MainTabPage tabs = await session.SignInDecliningRetries(() => session.Server.Store.Actions.RemoveAt(session.Server.Store.Actions.Count - 1));
            tabs.CurrentPage = tabs.Children[2];
            var page = (Actions)((NavigationPage)tabs.Children[2]).RootPage;
            var vm = (ActionsVM)page.BindingContext;
            // The failed fetch leaves the dictionary empty rather than breaking the tab.
            Assert.Empty(vm.Actions);

            var (form, _) = await OpenForm(session, session.Host.Find("Create action"));
            AppHost.Descendants(form).OfType<Editor>().First().Text = "Broken pallet";
            AppHost.Tap(Label(form, DomainConstants.Quality_icon));
            Label publish = AppHost.Descendants(form).OfType<Label>().Last(l => l.Text == "\uF00C");
            // A description and a domain are enough here to enable publishing.
            await AppHost.WaitFor(() => publish.IsEnabled);
            AppHost.Tap(publish);
            await AppHost.WaitFor(() => vm.Actions.Values.Any(a => a.VM.ProblemDescription == "Broken pallet"), 30000);

            var search = AppHost.Descendants(page).OfType<SearchBar>().Single();
            search.Text = "pallet";
            // Searching and then clearing the search both show just the created action, so the
            // search works on the list built after the failed fetch.
            Assert.Single(vm.Actions);
            search.Text = "";
            Assert.Single(vm.Actions);
        });

        [Fact]
        public void EditingASubAreasActionOffersThatAreasChoices() => AppSession.Run(async session =>
        {
            var (page, vm) = await OpenTab(session);
            AppHost.Tap(session.Host.Find("\uF0B0"));
            await Popup<ActionFiltersPopup>();
            // The second check box is set and Line A chosen so that Load brings action 2 into the
            // list.
            AppHost.Descendants(session.Host.TopPage).OfType<CheckBox>().ElementAt(1).IsChecked = true;
            AppHost.Tap(session.Host.Find("None"));
            await Choose(session, "Line A");
            AppHost.Tap(session.Host.Find("Load"));
            await AppHost.WaitFor(() => vm.Actions.ContainsKey(2) && !vm.IsLoading);
            await Constants.ClosePopup();

            // The card is found by its binding context, a pair of ID 2 and its action;
            // KeyValuePair equality compares both the key and the value.
            var row = Rows(page).Single(r => r.BindingContext.Equals(new KeyValuePair<int, Models.PCSAction>(2, vm.Actions[2])));
            AppHost.Tap(row.Header);
            var (_, fvm) = await OpenForm(session, Label(row, "\uF044"));
            // The form offers the localisations of action 2's own area, so its selection is 'Line
            // A conveyor'.
            Assert.Equal("Line A conveyor", fvm.ActionForm.LocalisationSelection.Selected.ObjectItem.Name);
        });
    }
}
