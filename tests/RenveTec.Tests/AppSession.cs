using System.Reflection;
using ApiServer;
using RenveTec.ViewModels.GlobalUser;
using Xamarin.Forms;
using RenveTec.Host;
using RenveTec.Views;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenveTec.Tests
{
    /// <summary>
    /// One run of the app through the host, against a freshly seeded stand-in server, with its own device storage.
    /// </summary>
    public class AppSession
    {
        public RunningServer Server { get; private set; }
        public AppHost Host { get; private set; }
        /// <summary>How many times each listing tab loaded during the last sign-in: once or twice.</summary>
        private int signInLoads;

        public static void Run(Func<AppSession, Task> body)
        {
            var session = new AppSession();
            // Each run is a fresh launch of the app, as in a new process: no singleton or subscription of an earlier run.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(GlobalUserVM).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            string dataDir = Directory.CreateTempSubdirectory("renvetec-").FullName;
            Environment.SetEnvironmentVariable("RENVETEC_DATA_DIR", dataDir);
            session.Server = Task.Run(() => ApiServerHost.StartAsync()).GetAwaiter().GetResult();
            try
            {
                new MainLoop().Run(async () =>
                {
                    session.Host = AppHost.Start(session.Server.BaseAddress.ToString());
                    await body(session);
                });
            }
            finally
            {
                Task.Run(() => session.Server.DisposeAsync()).GetAwaiter().GetResult();
                Directory.Delete(dataDir, true);
            }
        }

        /// <summary>
        /// Signs in from the login page and waits for the main tabs, and for their loads of the user's area to end,
        /// as a user sees them before choosing anything. The sign-in ends with one "areaChanged", sent before or
        /// after the tabs are built.
        /// </summary>
        public async Task<MainTabPage> SignIn()
        {
            int areaChanges = 0;
            var token = new object();
            signInLoads = 1;
            MessagingCenter.Subscribe<GlobalUserVM, Models.NavigateToScopeInfo>(token, "areaChanged", (s, i) =>
            {
                areaChanges++;
                // A tab loads in its constructor, and again on an area change that comes after the tabs are built.
                if (Host.App.MainPage is MainTabPage) signInLoads = 2;
            });
            await AppHost.WaitFor(() => Host.Find("Log in") != null);
            AppHost.Tap(Host.Find("Log in"));
            await AppHost.WaitFor(() => Host.App.MainPage is MainTabPage);
            var tabs = (MainTabPage)Host.App.MainPage;
            var pages = tabs.Children.Select(t => (ViewModels.BaseVM)((NavigationPage)t).RootPage.BindingContext).ToList();
            // Two loads of one tab can overlap, and the first to end clears IsLoading: the idle state must last.
            DateTime idleSince = DateTime.MaxValue;
            await AppHost.WaitFor(() =>
            {
                bool idle = areaChanges > 0 && pages.All(vm => !vm.IsLoading);
                idleSince = !idle ? DateTime.MaxValue : idleSince == DateTime.MaxValue ? DateTime.UtcNow : idleSince;
                return idle && DateTime.UtcNow - idleSince > TimeSpan.FromMilliseconds(250);
            });
            MessagingCenter.Unsubscribe<GlobalUserVM, Models.NavigateToScopeInfo>(token, "areaChanged");
            return tabs;
        }

        /// <summary>
        /// Signs in while the server fails a tab's list: each load of the sign-in asks to retry and is answered No,
        /// and only then does the server list again (repair).
        /// </summary>
        public async Task<MainTabPage> SignInDecliningRetries(Action repair)
        {
            Host.Answers.Enqueue(false);
            Host.Answers.Enqueue(false);
            MainTabPage tabs = await SignIn();
            await AppHost.WaitFor(() => Host.Log.Count(l => l.StartsWith("alert: Network error")) == signInLoads);
            Host.Answers.Clear();
            repair();
            return tabs;
        }

        /// <summary>
        /// Opens the notifications popup and taps the notification.
        /// </summary>
        public static async Task ReadNotification(int id)
        {
            await Constants.OpenPopup(GlobalUserVM.Instance.NotificationsPopup);
            AppHost.Tap(AppHost.Realize(GlobalUserVM.Instance.NotificationsPopup.FindByName<CollectionView>("NotificationCollection")).Single(v => ((Models.Notification)v.BindingContext).VM.ID == id));
        }
    }
}
