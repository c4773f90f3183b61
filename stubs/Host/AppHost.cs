// Stands in for the phone host: starts the app, drives the page lifecycle, answers dialogs and delivers taps.
using System.Runtime.CompilerServices;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveTec.Host
{
    public class AppHost
    {
        private static readonly ConditionalWeakTable<Element, object> hooked = new();
        private static HeadlessPlatformServices services;
        private static readonly object dialogs = new();
        private static AppHost current;

        public App App { get; private set; }
        /// <summary>Pages shown and dialogs answered, in order.</summary>
        public List<string> Log { get; } = new();
        /// <summary>Answers for the next dialogs: a bool for an alert, a string for an action sheet; a dialog takes the
        /// first answer only when it is of its kind.</summary>
        public Queue<object> Answers { get; } = new();
        public Action<string> Print { get; set; }

        /// <summary>
        /// Points the app at the API server, creates it and starts it as a phone would. Call on the loop.
        /// </summary>
        public static AppHost Start(string apiBase, Action<string> print = null)
        {
            if (services == null)
            {
                services = new HeadlessPlatformServices();
                Device.PlatformServices = services;
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResources>();
                DependencyService.RegisterSingleton<Helpers.ISpeechToText>(new HeadlessSpeechToText());
                Xamarin.Essentials.Launcher.Opened.CollectionChanged += (s, e) => current.Write($"opened: {e.NewItems[0]}");
                Xamarin.Essentials.Browser.Opened.CollectionChanged += (s, e) => current.Write($"opened: {e.NewItems[0]}");
                Plugin.LatestVersion.CrossLatestVersion.StoreOpened += () => current.Write("store: opened");
            }
            services.Loop = (MainLoop)SynchronizationContext.Current;
            Logic.API.BaseAPICaller.ApiBaseOverride = new Uri(apiBase);
            PopupNavigation.Instance.PopAllAsync();
            var host = current = new AppHost { Print = print };
            MessagingCenter.Unsubscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(dialogs, Page.AlertSignalName, (page, args) =>
            {
                bool answer = host.Answers.TryPeek(out object next) && next is bool ? (bool)host.Answers.Dequeue() : args.Accept != null;
                host.Write($"alert: {args.Title} | {args.Message} -> {(answer ? args.Accept : args.Cancel)}");
                args.SetResult(answer);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(dialogs, Page.ActionSheetSignalName, (page, args) =>
            {
                string answer = host.Answers.TryPeek(out object next) && next is string ? (string)host.Answers.Dequeue() : args.Buttons.FirstOrDefault() ?? args.Cancel;
                host.Write($"sheet: {args.Title} | {string.Join(", ", args.Buttons)} -> {answer}");
                args.SetResult(answer);
            });
            Xamarin.Essentials.VersionTracking.Track();
            host.App = new App();
            host.App.PageAppearing += (s, page) => host.Write($"page: {page.GetType().Name} {page.Title}".TrimEnd());
            host.App.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) host.App.MainPage?.SendDisappearing(); };
            host.App.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(host.App.MainPage); };
            host.App.DescendantAdded += (s, e) => EnablePlatform(e.Element);
            host.App.SendStart();
            Show(host.App.MainPage);
            return host;
        }

        private void Write(string line)
        {
            Log.Add(line);
            Print?.Invoke(line);
        }

        /// <summary>
        /// What a renderer does when a page is shown.
        /// </summary>
        public static void Show(Page page)
        {
            EnablePlatform(page);
            page.SendAppearing();
        }

        /// <summary>
        /// Lets the pages of the tree show dialogs, and sends Appearing and Disappearing on push, pop and tab change.
        /// </summary>
        public static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual) visual.IsPlatformEnabled = true;
            if (!hooked.TryGetValue(element, out _))
            {
                hooked.Add(element, null);
                if (element is NavigationPage navigation)
                {
                    // The pages of a tab that is not shown appear when the tab is shown.
                    Func<bool> shown = () => navigation.Parent is not MultiPage<Page> owner || owner.CurrentPage == navigation;
                    navigation.Pushed += (s, e) =>
                    {
                        var stack = navigation.Navigation.NavigationStack;
                        if (stack.Count > 1) stack[stack.Count - 2].SendDisappearing();
                        EnablePlatform(e.Page);
                        if (shown()) e.Page.SendAppearing();
                    };
                    navigation.Popped += (s, e) => { e.Page.SendDisappearing(); if (shown()) navigation.CurrentPage.SendAppearing(); };
                    navigation.PoppedToRoot += (s, e) =>
                    {
                        foreach (Page page in ((PoppedToRootEventArgs)e).PoppedPages) page.SendDisappearing();
                        if (shown()) navigation.CurrentPage.SendAppearing();
                    };
                }
                if (element is MultiPage<Page> tabs)
                {
                    tabs.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(tabs.CurrentPage)) tabs.CurrentPage?.SendDisappearing(); };
                    tabs.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(tabs.CurrentPage)) Show(tabs.CurrentPage); };
                }
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList()) EnablePlatform(child);
        }

        /// <summary>
        /// The page on top: the last popup, else the current page of the current tab.
        /// </summary>
        public Page TopPage
        {
            get
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0) return PopupNavigation.Instance.PopupStack.Last();
                Page page = App.MainPage;
                while (page is IPageContainer<Page> container && container.CurrentPage != null) page = container.CurrentPage;
                return page;
            }
        }

        public static IEnumerable<Element> Descendants(Element element)
        {
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (Element grandChild in Descendants(child)) yield return grandChild;
            }
        }

        /// <summary>
        /// What the user sees of the top page, in order: its title bar, the page, then the items of its collection
        /// views. Views that are not visible are left out.
        /// </summary>
        public IEnumerable<View> Views()
        {
            Page page = TopPage;
            View titleView = NavigationPage.GetTitleView(page);
            var views = (titleView == null ? new List<View>() : new[] { titleView }.Concat(Descendants(titleView).OfType<View>()).ToList())
                .Concat(Descendants(page).OfType<View>()).ToList();
            return views.Concat(views.OfType<ItemsView>().SelectMany(Realize).SelectMany(item => new[] { item }.Concat(Descendants(item).OfType<View>())))
                .Where(view => !Ancestors(view).OfType<VisualElement>().Any(element => !element.IsVisible));
        }

        private static IEnumerable<Element> Ancestors(Element element)
        {
            for (; element != null; element = element.Parent) yield return element;
        }

        /// <summary>
        /// The first view of the top page, in the order of Views, whose text or x:Name is the given one; with "#N" at
        /// the end, the Nth of them.
        /// </summary>
        public View Find(string textOrName)
        {
            var numbered = System.Text.RegularExpressions.Regex.Match(textOrName, @"^(.*)#(\d+)$");
            string target = numbered.Success ? numbered.Groups[1].Value : textOrName;
            int skip = numbered.Success ? int.Parse(numbered.Groups[2].Value) - 1 : 0;
            return Views().Where(v => v.StyleId == target || (v as Label)?.Text == target || (v as Button)?.Text == target
                || (v as Label)?.FormattedText?.Spans.Any(span => span.Text == target) == true).Skip(skip).FirstOrDefault();
        }

        /// <summary>
        /// A finger tap: the button's click, the tap recognizers in their order and the touch effect's command, on the
        /// view or, when it has none, on the nearest parent that has one.
        /// </summary>
        public static void Tap(View view)
        {
            while (!(view is Button) && !view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && TouchEffect.GetCommand(view) == null && view.Parent is View parent) view = parent;
            if (!view.IsEnabled) return;
            if (view is Button button) ((IButtonController)button).SendClicked();
            foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) recognizer.SendTapped(view);
            TouchEffect.SendTap(view);
        }

        /// <summary>
        /// A finger held down: the touch effect's long-press command, on the view or its nearest parent that has one.
        /// </summary>
        public static void LongPress(View view)
        {
            while (TouchEffect.GetLongPressCommand(view) == null && view.Parent is View parent) view = parent;
            TouchEffect.SendLongPress(view);
        }

        /// <summary>
        /// The phone's back button: the popup on top closes unless it handles the press; with no popup, the pages
        /// handle it, and a navigation page pops its top page.
        /// </summary>
        public void Back()
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0) App.MainPage.SendBackButtonPressed();
            else if (!PopupNavigation.Instance.PopupStack.Last().SendBackButtonPressed()) PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// The item views a renderer would create for the items of a collection view.
        /// </summary>
        public static List<View> Realize(ItemsView view)
        {
            var items = view.ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>();
            if (view is GroupableItemsView grouped && grouped.IsGrouped) items = items.SelectMany(group => ((System.Collections.IEnumerable)group).Cast<object>());
            return items.Select(item =>
            {
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var content = (View)template.CreateContent();
                content.BindingContext = item;
                content.Parent = view;
                return content;
            }).ToList();
        }

        /// <summary>
        /// Waits on the loop until the condition holds.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition, int timeoutMs = 20000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("Condition not met in time.");
                await Task.Delay(20);
            }
        }
    }
}
