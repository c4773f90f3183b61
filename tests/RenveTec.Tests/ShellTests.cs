/*
 * Tests the app shell through AppSession: the login page, sign-in and its version check against
 * the test server, token refresh on a second start, site and area choice, notifications and
 * logout. Dialog answers are queued on the host before the action that shows the dialog, and
 * outcomes are read from the host log, the main page, the GlobalUserVM singleton and the server
 * store. Tests that change the server store or an environment variable do so before sign-in, since
 * the values are read during start-up.
 */
using RenveTec.Host;
using RenveTec.Views;
using RenveTec.Views.Navigation;
using RenveTec.ViewModels.GlobalNavigation;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.ViewModels.Notifications;
using RenveTec.Logic.Enum;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace RenveTec.Tests
{
    /// <summary>
    /// The app's start, sign-in, version check, site and area navigation, notifications and logout.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// The singleton is read again on each access, so it always gives the current session's
        /// user.
        /// </summary>
        private static GlobalUserVM User => GlobalUserVM.Instance;

        [Fact]
        public void StartShowsTheLoginPageWithTheVersion() => AppSession.Run(async session =>
        {
            // The version label is on the login page before any sign-in.
            await AppHost.WaitFor(() => session.Host.Find("v1.0.0") != null);
            Assert.IsType<LoginPage>(session.Host.App.MainPage);
        });

        [Fact]
        public void SignInLoadsTheUserAndOpensTheTabsAfterTheVersionCheck() => AppSession.Run(async session =>
        {
            // Sign-in loads the user's info, sites, area, statuses, taggable users and team
            // leader, passing through StartupPage before the four tabs.
            MainTabPage tabs = await session.SignIn();

            Assert.Equal("Dev User", User.Info.FullName);
            Assert.Equal("DEV001", User.Info.SGID);
            Assert.Equal(new[] { "Chicago", "Lyon" }, User.Sites.Select(s => s.Name));
            Assert.Equal("Lyon plant", User.CurrentArea.VM.Name);
            Assert.Equal(5, User.ActionStatuses.Count);
            Assert.Equal(3, User.TaggableUsers.Count);
            Assert.Equal("Paul Martin", User.AreaTeamLeaders.Single().Name);
            Assert.Contains("page: StartupPage", session.Host.Log);
            Assert.Equal(new[] { "Dashboard", "Comments", "Actions", "Documents" }, tabs.Children.Select(t => t.Title));
        });

        [Fact]
        public void AUserWhoseTopAreaHasAParentOutsideTheListSignsInOnThatArea() => AppSession.Run(async session =>
        {
            // Parent 1 is not in the area list, so area 10 is still taken as the top area.
            session.Server.Store.Areas.Single(a => a.ID == 10).ParentID = 1;
            await session.SignIn();
            Assert.Equal("Lyon plant", User.CurrentArea.VM.Name);
            Assert.Equal(new[] { "Line A", "Line B" }, User.CurrentArea.Children.Select(a => a.VM.Name));
        });

        [Fact]
        public void FailedSignInShowsConnectionFailedAndStaysOnLogin() => AppSession.Run(async session =>
        {
            // With the server stopped, Log in only raises the connection alert and the app stays
            // on the login page.
            await session.Server.StopAsync();
            AppHost.Tap(session.Host.Find("Log in"));
            await AppHost.WaitFor(() => session.Host.Log.Any(l => l.StartsWith("alert: Failed | The connection failed")));
            Assert.IsType<LoginPage>(session.Host.App.MainPage);
        });

        [Fact]
        public void ASecondStartSignsInByItselfWithTheRefreshToken() => AppSession.Run(async session =>
        {
            await session.SignIn();
            string firstRefreshToken = await Xamarin.Essentials.SecureStorage.GetAsync("refresh_token");
            // The access token is made out of date, so only the refresh token can sign in again.
            await Xamarin.Essentials.SecureStorage.SetAsync("expires_token", DateTime.UtcNow.AddMinutes(-1).ToString());

            // A second host on the same server starts with the storage left by the first.
            AppHost restarted = AppHost.Start(session.Server.BaseAddress.ToString());

            await AppHost.WaitFor(() => restarted.App.MainPage is MainTabPage);
            Assert.DoesNotContain(restarted.Log, l => l.StartsWith("alert"));
            // Exactly one refresh token was used, and it is the one saved at the first sign-in.
            Assert.Equal(new[] { firstRefreshToken }, session.Server.Store.UsedRefreshTokens);
        });

        [Fact]
        public void NewerVersionPromptsAndSkipOpensTheTabsWhileDownloadAsksTheStore() => AppSession.Run(async session =>
        {
            session.Server.Store.LatestVersion = "1.2.0";
            int storeOpenings = Plugin.LatestVersion.CrossLatestVersion.StoreOpenings;
            // The first prompt is answered true, which opens the store and shows the prompt again;
            // the second, false, is Skip and goes on to the tabs.
            session.Host.Answers.Enqueue(true);
            session.Host.Answers.Enqueue(false);
            await session.SignIn();

            Assert.Equal(2, session.Host.Log.Count(l => l.StartsWith("alert: v1.2.0 Available")));
            Assert.Contains("-> Skip", session.Host.Log.Last(l => l.StartsWith("alert:")));
            Assert.Equal(storeOpenings + 1, Plugin.LatestVersion.CrossLatestVersion.StoreOpenings);
        });

        [Fact]
        public void MandatoryVersionKeepsTheUserOnTheStartupPage() => AppSession.Run(async session =>
        {
            session.Server.Store.LatestVersion = "2.0";
            session.Server.Store.Mandatory = true;
            // Both false answers are Retry, and a third prompt still follows, so the app never
            // leaves StartupPage.
            session.Host.Answers.Enqueue(false);
            session.Host.Answers.Enqueue(false);
            AppHost.Tap(session.Host.Find("Log in"));
            // After each Retry the prompt comes back: the user cannot go on.
            await AppHost.WaitFor(() => session.Host.Log.Count(l => l.StartsWith("alert: v2.0 Available")) >= 3);
            Assert.Equal(2, session.Host.Log.Count(l => l.Contains("-> Retry")));
            Assert.IsType<StartupPage>(session.Host.App.MainPage);
        });

        [Fact]
        public void VersionsAreComparedPartByPart() => AppSession.Run(async session =>
        {
            // 1.10.0 is newer than a mandatory 1.9.0: no prompt.
            session.Server.Store.LatestVersion = "1.9.0";
            session.Server.Store.Mandatory = true;
            // Overrides the app version for this sign-in only; the finally block clears it so
            // later tests see the normal version.
            Environment.SetEnvironmentVariable("RENVETEC_APP_VERSION", "1.10.0");
            try { await session.SignIn(); }
            finally { Environment.SetEnvironmentVariable("RENVETEC_APP_VERSION", null); }
            Assert.DoesNotContain(session.Host.Log, l => l.StartsWith("alert"));
        });

        [Fact]
        public void SiteChoiceGroupsMarksSearchesAndReloadsTheAreas() => AppSession.Run(async session =>
        {
            await session.SignIn();
            await Constants.OpenPopup(User.AreaNavigationPopup);
            AppHost.Tap(session.Host.Find("Change"));
            var popup = (SiteChoicePopup)session.Host.TopPage;
            var vm = (SiteChoicePopupVM)popup.BindingContext;

            // Sites are grouped under their business unit names, and the current site starts
            // selected.
            Assert.Equal(new[] { "Abrasives", "Glass" }, vm.SiteByBUGroup.Select(g => g.BUName));
            Assert.Equal("Lyon", vm.CurrentSite.ObjectItem.Name);
            Assert.True(vm.CurrentSite.IsSelected);

            // Search matches the business unit name, so "abra" leaves only the Abrasives group
            // with Chicago; clearing it brings back both groups.
            popup.FindByName<SearchBar>("searchBar").Text = "abra";
            Assert.Equal("Chicago", vm.SiteByBUGroup.Single().Single().ObjectItem.Name);
            popup.FindByName<SearchBar>("searchBar").Text = "";
            Assert.Equal(2, vm.SiteByBUGroup.Count);

            var chicago = AppHost.Realize(AppHost.Descendants(popup).OfType<CollectionView>().Single())
                .OfType<Button>().Single(b => b.Text == "Chicago");
            AppHost.Tap(chicago);
            // Choosing a site loads its top area and keeps the area popup on top.
            await AppHost.WaitFor(() => User.CurrentArea.VM.Name == "Chicago plant");
            Assert.Equal("Chicago", User.CurrentSite.Name);
            Assert.IsType<AreaNavigationPopup>(session.Host.TopPage);
        });

        [Fact]
        public void ChoosingAnAreaMakesItCurrentAndEveryTabReloadsForIt() => AppSession.Run(async session =>
        {
            MainTabPage tabs = await session.SignIn();
            await Constants.OpenPopup(User.AreaNavigationPopup);
            var popup = session.Host.TopPage;
            // Only labels with a space are kept, which leaves the area names shown in the tree.
            Assert.Equal(new[] { "Lyon plant", "Line A", "Furnace A1", "Cutting A2", "Line B" },
                AppHost.Descendants(popup).OfType<Label>().Select(l => l.Text).Where(t => t.Contains(' ')));

            // Children[3] of the row holding the "Line A" label is the control that picks that
            // area.
            var lineA = (FlexLayout)session.Host.Find("Line A").Parent;
            AppHost.Tap(lineA.Children[3]);
            await AppHost.WaitFor(() => User.CurrentArea.VM.Name == "Line A" && PopupNavigation.Instance.PopupStack.Count == 0);

            var pages = tabs.Children.Select(t => ((NavigationPage)t).RootPage.BindingContext).ToList();
            var comments = (ViewModels.Comments.CommentsVM)pages[1];
            var actions = (ViewModels.Actions.ActionsVM)pages[2];
            var documents = (ViewModels.Documents.DocumentsVM)pages[3];
            // Every tab reloads for Line A: comments and actions keyed by 2 only, documents
            // listing 112, and the dashboard loaded with no indicators.
            await AppHost.WaitFor(() => comments.Comments.Keys.SequenceEqual(new[] { 2 }) && actions.Actions.Keys.SequenceEqual(new[] { 2 })
                && documents.Documents.Any(d => d.VM.ID == 112) && !((ViewModels.BaseVM)pages[0]).IsLoading);
            Assert.Empty(((ViewModels.Dashboard.DashboardVM)pages[0]).AllIndicatorsOfArea);
        });

        [Fact]
        public void ReadingANotificationMarksItReadAndOpensItsTabForItsArea() => AppSession.Run(async session =>
        {
            MainTabPage tabs = await session.SignIn();
            var vm = (NotificationsVM)User.NotificationsPopup.BindingContext;
            await AppHost.WaitFor(() => vm.Notifications.Count == 12);
            // Twelve notifications are loaded, eight of them unread.
            Assert.Equal(8, User.NotificationNumber);

            // Notification 1 points to an action in area 11, so reading it switches to that area
            // and to the Actions tab with no popup left.
            await AppSession.ReadNotification(1);

            await AppHost.WaitFor(() => User.CurrentArea?.VM.ID == 11 && User.NotificationNumber == 7);
            Assert.Equal(TabAvailable.Actions, User.CurrentTab);
            Assert.Same(tabs.Children[2], tabs.CurrentPage);
            Assert.Empty(PopupNavigation.Instance.PopupStack);

            // A task without its action only marks itself read.
            session.Server.Store.Notifications.Add(new ApiServer.SNotif { ID = 20, User = "DEV001", Title = "ActionDue", Origin = RenveTecCommon.Enum.MobileNotificationOrigin.AreaTask, SendDate = DateTime.Now });
            // An action of another site opens in its own area, not in that site's top area.
            session.Server.Store.Notifications.Add(new ApiServer.SNotif { ID = 21, User = "DEV001", Title = "NewActionAssigned", Origin = RenveTecCommon.Enum.MobileNotificationOrigin.Action, EntityID = 6, SendDate = DateTime.Now });
            vm.RefreshCommand.Execute(null);
            await AppHost.WaitFor(() => vm.Notifications.Count == 14);
            await AppSession.ReadNotification(20);
            // Two unread ones were added and one read, so the badge goes from 7 back to 8.
            await AppHost.WaitFor(() => session.Server.Store.Notifications.Single(n => n.ID == 20).Read && User.NotificationNumber == 8);
            Assert.Equal(11, User.CurrentArea.VM.ID);
            await AppSession.ReadNotification(21);
            await AppHost.WaitFor(() => User.CurrentSite.Name == "Chicago" && User.NotificationNumber == 7 && !User.IsLoading);
            // The area is checked in a second wait, after the site change and loading are over.
            await AppHost.WaitFor(() => User.CurrentArea.VM.ID == 21);
            Assert.Equal("Packaging", User.CurrentArea.VM.Name);
        });

        [Fact]
        public void ReadAllMarksEveryNotificationReadAndTheBadgeShowsZero() => AppSession.Run(async session =>
        {
            await session.SignIn();
            var vm = (NotificationsVM)User.NotificationsPopup.BindingContext;
            await AppHost.WaitFor(() => vm.Notifications.Count == 12);
            await Constants.OpenPopup(User.NotificationsPopup);
            // One arrives after the last load: it is read too, and shows at the next load.
            session.Server.Store.Notifications.Add(new ApiServer.SNotif { ID = 20, User = "DEV001", Title = "NewComment", Origin = RenveTecCommon.Enum.MobileNotificationOrigin.Comment, EntityID = 1, SendDate = DateTime.Now });

            AppHost.Tap(session.Host.Find("Read all"));

            // Read all marks read on the server too, including the one added after the last load.
            await AppHost.WaitFor(() => User.NotificationNumber == 0);
            Assert.Equal("0", User.NotificationNumberLabel);
            Assert.All(vm.Notifications, n => Assert.True(n.VM.Read));
            Assert.All(session.Server.Store.Notifications.Where(n => n.User == "DEV001"), n => Assert.True(n.Read));
        });

        [Fact]
        public void LogoutAfterConfirmationClearsTheTokensAndDecliningKeepsTheUserIn() => AppSession.Run(async session =>
        {
            MainTabPage tabs = await session.SignIn();

            // The first prompt is declined, so the tabs and the refresh token stay.
            session.Host.Answers.Enqueue(false);
            App.Logout();
            await AppHost.WaitFor(() => session.Host.Log.Last().StartsWith("alert: Log out?"));
            Assert.Same(tabs, session.Host.App.MainPage);
            Assert.NotNull(await Xamarin.Essentials.SecureStorage.GetAsync("refresh_token"));

            // With no answer queued, this second prompt goes on to the login page and both tokens
            // are gone from storage.
            App.Logout();
            await AppHost.WaitFor(() => session.Host.App.MainPage is LoginPage);
            Assert.Null(await Xamarin.Essentials.SecureStorage.GetAsync("refresh_token"));
            Assert.Null(await Xamarin.Essentials.SecureStorage.GetAsync("access_token"));
        });
    }
}
