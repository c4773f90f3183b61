/*
 * These tests drive the Dashboard tab through a headless AppSession. Open signs in and waits for
 * the DashboardVM's first filled load, and the helpers find views by type, text, binding context
 * or x:Name, tap them and wait until IsLoading is false again. Expected values are recomputed from
 * the fake server's stored values with the aggregation and two-decimal rounding the cards use, so
 * most assertions do not hard-code numbers. Colours are read from each value's HexColor, and
 * values are staged with AddValue before Open so the first load already includes them.
 */
using RenveTec.Host;
using RenveTec.Models;
using RenveTec.ViewModels.Dashboard;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views;
using RenveTec.Views.Dashboard;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Dash = RenveTec.Views.Dashboard.Dashboard;

namespace RenveTec.Tests
{
    /// <summary>
    /// The Dashboard tab: indicator cards, day navigation, cumul, visualizer and zoom, value picker, header.
    /// </summary>
    public class DashboardTests
    {
        /// <summary>
        /// Colours are compared as #AARRGGBB strings, as HexColor returns them; NoValue marks a
        /// poste without a value.
        /// </summary>
        const string Good = "#FF73C27C", Average = "#FFFFC107", Bad = "#FFCC7676", NoValue = "#FFD3D3D3";
        static readonly DateTime Today = DateTime.Today;
        /// <summary>
        /// The poste order matches the order of values on a card, so index 0 of Shown, Colours and
        /// OnDay is the morning poste.
        /// </summary>
        static readonly MobilePoste[] Postes = { MobilePoste.Morning, MobilePoste.Afternoon, MobilePoste.Night };

        /// <summary>
        /// The dashboard is the root of the first tab's NavigationPage.
        /// </summary>
        static Dash Page(MainTabPage tabs) => (Dash)((NavigationPage)tabs.Children[0]).RootPage;

        // Signs in and waits for the dashboard's load: of the loads the sign-in starts, only the last one shows.
        static async Task<(Dash, DashboardVM)> Open(AppSession session)
        {
            // Waiting for a non-empty grouping as well as for no loading means the load that
            // finally shows has completed.
            Dash page = Page(await session.SignIn());
            var vm = (DashboardVM)page.BindingContext;
            await AppHost.WaitFor(() => !vm.IsLoading && vm.IndicatorByDomainGroup.Count > 0);
            return (page, vm);
        }

        /// <summary>
        /// A null match keeps every descendant of type T.
        /// </summary>
        static IEnumerable<T> Views<T>(Element root, Func<T, bool> match = null) where T : Element =>
            AppHost.Descendants(root).OfType<T>().Where(v => match == null || match(v));

        /// <summary>
        /// Returns the first label with exactly this text; First throws if there is none.
        /// </summary>
        static Label Text(Element root, string text) => Views<Label>(root, l => l.Text == text).First();

        /// <summary>
        /// Runs the action, then waits for loading to stop. An action that starts no load returns
        /// as soon as IsLoading is false.
        /// </summary>
        static async Task Loaded(DashboardVM vm, Action act)
        {
            act();
            await AppHost.WaitFor(() => !vm.IsLoading);
        }

        // The card of an indicator on the page, and the value texts it shows per poste.
        static Grid Card(Dash page, string name) => Views<Grid>(page, g => (g.BindingContext as Indicator)?.VM.Name == name && g.Parent is FlexLayout).Single();
        /// <summary>
        /// Value texts are the white labels bound to an IndicatorValue, which excludes the black
        /// footer label.
        /// </summary>
        static string[] Shown(Grid card) => Views<Label>(card, l => l.BindingContext is IndicatorValue && l.TextColor == Color.White).Select(l => l.Text).ToArray();
        /// <summary>
        /// Colours come from the card's model values rather than the rendered views.
        /// </summary>
        static string[] Colours(Grid card) => ((Indicator)card.BindingContext).Values.Select(v => v.HexColor).ToArray();

        /// <summary>
        /// Dates are compared by day, inclusive at both ends.
        /// </summary>
        static List<MobileIndicatorValueVM> Stored(AppSession session, int indicatorID, MobilePoste poste, DateTime from, DateTime to) =>
            session.Server.Store.Values.Where(v => v.IndicatorID == indicatorID && v.Poste == poste && v.RecordDateTime.Date >= from && v.RecordDateTime.Date <= to).ToList();

        // What a card shows for a poste: the aggregate of the stored values of the days, or ?? without any.
        static string Expected(AppSession session, int indicatorID, MobilePoste poste, DateTime from, DateTime to, Func<IEnumerable<double>, double> aggregate)
        {
            // Null values are skipped and no values give "??". Otherwise the result is rounded to
            // two decimals away from zero and printed in the current culture: for example, 5.02
            // and 4 averaged give 4.51.
            var values = Stored(session, indicatorID, poste, from, to).Where(v => v.Value != null).Select(v => v.Value.Value).ToList();
            return values.Count == 0 ? "??" : Math.Round(aggregate(values), 2, MidpointRounding.AwayFromZero).ToString();
        }

        /// <summary>
        /// Single throws if a day holds more than one value for a poste, so this helper suits only
        /// single-value indicators.
        /// </summary>
        static string[] OnDay(AppSession session, int indicatorID, int daysAgo) =>
            Postes.Select(p => Expected(session, indicatorID, p, Today.AddDays(-daysAgo), Today.AddDays(-daysAgo), v => v.Single())).ToArray();

        /// <summary>
        /// Returns the badge texts of the domain at this index in DomainsLayout; the index follows
        /// the grouping order, so 0 is Quality and 1 is Delivery.
        /// </summary>
        static string[] Badges(Dash page, int domain) => Views<Frame>(page.FindByName<StackLayout>("DomainsLayout").Children[domain]).Select(f => ((Label)f.Content).Text).ToArray();

        /// <summary>
        /// The DayPicker's first label steps to the previous day, and the wait covers the reload
        /// this starts.
        /// </summary>
        static Task Yesterday(Dash page, DashboardVM vm) => Loaded(vm, () => AppHost.Tap(Views<Label>(Views<DayPicker>(page).Single()).First()));

        // Opens the value picker on the first poste of the indicator, through the viewer.
        static async Task<ValuePickerPopup> Picker(AppSession session, Dash page, string name)
        {
            // Tapping the card opens the viewer, and tapping the viewer's first value opens the
            // picker for the first poste. The picker's own load must end before it is used.
            AppHost.Tap(Card(page, name));
            AppHost.Tap(page.FindByName<FlexLayout>("VisualizedValuesLayout").Children[0]);
            var picker = (ValuePickerPopup)session.Host.TopPage;
            await AppHost.WaitFor(() => !((ValuePickerVM)picker.BindingContext).IsLoading);
            return picker;
        }

        /// <summary>
        /// Takes the store's next free ID and dates the value today at 10:00.
        /// </summary>
        static void AddValue(AppSession session, int indicatorID, MobilePoste poste, double value) =>
            session.Server.Store.Values.Add(new MobileIndicatorValueVM(ApiServer.Store.Next(session.Server.Store.Values, v => v.ID), indicatorID, value, poste, null, false, Today.AddHours(10)));

        /// <summary>
        /// For Output, 1100, 960 and 400 come out Good, Average and Bad, and Downtime shows ?? with
        /// no value today. Turning off the last switch puts all seven cards into a single All
        /// group.
        /// </summary>
        [Fact]
        public void CardsShowTheDaysValuesPerPosteInTheirStateColourGroupedByDomainOrAll() => AppSession.Run(async session =>
        {
            AddValue(session, 2, MobilePoste.Morning, 1100);
            AddValue(session, 2, MobilePoste.Afternoon, 960);
            AddValue(session, 2, MobilePoste.Night, 400);
            var (page, vm) = await Open(session);

            Assert.Equal(new[] { "Quality", "Delivery", "Cost", "Safety", "People" }, vm.IndicatorByDomainGroup.Keys);
            Assert.Equal(new[] { "Scrap rate", "Furnace temperature", "Total scrap" }, vm.IndicatorByDomainGroup["Quality"].AssociatedIndicators.Select(i => i.VM.Name));
            Grid output = Card(page, "Output");
            Assert.Equal(new[] { "1100", "960", "400" }, Shown(output));
            Assert.Equal(new[] { Good, Average, Bad }, Colours(output));
            Assert.Equal(new[] { "1", "1", "1" }, Badges(page, 1));
            Assert.Equal(new[] { "??", "??", "??" }, Shown(Card(page, "Downtime")));

            Views<Switch>(page).Last().IsToggled = false;
            Assert.Equal("All", vm.IndicatorByDomainGroup.Single().Key);
            Assert.Equal(7, Views<Grid>(page, g => g.BindingContext is Indicator && g.Parent is FlexLayout).Count());
        });

        /// <summary>
        /// Steps back a day, picks a date three days back, then steps forward, checking each day's
        /// values. A step or pick into the future leaves EndDate at today and keeps the same
        /// grouping instance, so nothing reloads.
        /// </summary>
        [Fact]
        public void DayArrowsAndThePickerReloadTheValuesAndAFutureDayIsRefused() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            var dayPicker = Views<DayPicker>(page).Single();
            Label next = Views<Label>(dayPicker).Last();
            DatePicker picker = Views<DatePicker>(dayPicker).Single();

            await Yesterday(page, vm);
            Assert.Equal(Today.AddDays(-1), vm.EndDate);
            Assert.Equal(OnDay(session, 2, 1), Shown(Card(page, "Output")));

            await Loaded(vm, () => picker.Date = Today.AddDays(-3));
            Assert.Equal(OnDay(session, 2, 3), Shown(Card(page, "Output")));
            await Loaded(vm, () => AppHost.Tap(next));
            Assert.Equal(OnDay(session, 2, 2), Shown(Card(page, "Output")));

            await Loaded(vm, () => picker.Date = Today);
            var shown = vm.IndicatorByDomainGroup;
            AppHost.Tap(next);
            picker.Date = Today.AddDays(1);
            Assert.Equal(Today, vm.EndDate);
            Assert.Same(shown, vm.IndicatorByDomainGroup);

            // A pull reloads once and stops the spinner.
            var pull = Views<RefreshView>(page).Single();
            // A pull builds a new grouping instance and turns its own spinner off.
            await Loaded(vm, () => pull.IsRefreshing = true);
            Assert.False(pull.IsRefreshing);
            Assert.NotSame(shown, vm.IndicatorByDomainGroup);
        });

        [Fact]
        public void WithoutTheIndicatorListALoadAndAPeriodChangeEndAndKeepTheSettings() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            // An indicator the server cannot read makes it fail the list; each retry question is answered No.
            session.Server.Store.Indicators.Add(new ApiServer.SInd { ID = 99, AreaID = 10, Watchers = null });
            // The queued false declines the retry of the failing load, which leaves the groups
            // empty.
            session.Host.Answers.Enqueue(false);
            await Yesterday(page, vm);
            Assert.Empty(vm.IndicatorByDomainGroup);

            session.Host.Answers.Enqueue(false);
            // Opening the cumul settings and confirming Monthly starts a second failing load, so
            // two network alerts are awaited in total.
            AppHost.Tap(Text(page, "\uf013"));
            foreach (string choice in new[] { "Monthly", "\uF00C" })
                AppHost.Tap(session.Host.Find(choice));
            await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 && !vm.IsLoading && session.Host.Log.Count(l => l.StartsWith("alert: Network error")) == 2);
            // The period stays Weekly because the change did not complete.
            Assert.Equal(MobileAggregationScale.Weekly, vm.CurrentAggregateSettings.AggregatePeriod);
        });

        [Fact]
        public void CumulAndItsSettingsShowTheAggregatedValuesInTheirColours() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            // monday goes back (DayOfWeek + 6) % 7 days, so 6 on a Sunday and 2 on a Wednesday.
            // monthAgo is one month back plus one day, for example the 16th of last month when
            // today is the 15th.
            DateTime monday = Today.AddDays(-(((int)Today.DayOfWeek + 6) % 7)), monthAgo = Today.AddMonths(-1).AddDays(1);

            // The first switch turns cumul on; by default it sums each poste from Monday to today.
            Views<Switch>(page).First().IsToggled = true;
            var sums = Postes.Select(p => Expected(session, 2, p, monday, Today, v => v.Sum())).ToArray();
            Assert.Equal(sums, Shown(Card(page, "Output")));
            // Sums are judged against the weekly target, which the card then shows.
            Assert.Equal(sums.Select(a => a == "??" ? NoValue : double.Parse(a) >= 5000 ? Good : Bad), Colours(Card(page, "Output")));
            // The weekly target 5000 is shown on the card.
            Assert.NotNull(Text(Card(page, "Output"), "5000"));

            AppHost.Tap(Text(page, "\uf013"));
            Assert.IsType<CumulSettings>(session.Host.TopPage);
            // An average over a sliding month is exactly the range monthAgo to today that Expected
            // uses below.
            foreach (string choice in new[] { "Average", "Monthly", "Sliding", "\uF00C" })
                AppHost.Tap(session.Host.Find(choice));
            await AppHost.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0 && !vm.IsLoading);

            var averages = Postes.Select(p => Expected(session, 2, p, monthAgo, Today, v => v.Average())).ToArray();
            Assert.Equal(averages, Shown(Card(page, "Output")));
            Assert.Equal(averages.Select(a => double.Parse(a) >= 1000 ? Good : Bad), Colours(Card(page, "Output")));
            // The first Delivery badge equals the number of postes whose average reaches 1000.
            Assert.Equal(averages.Count(a => double.Parse(a) >= 1000).ToString(), Badges(page, 1)[0]);
            // Downtime cannot be averaged: it keeps the day's values under the ban sign.
            Assert.True(Text(Card(page, "Downtime"), "\uF05E").IsVisible);
            // The ban sign is visible and the card keeps ?? for every poste.
            Assert.Equal(new[] { "??", "??", "??" }, Shown(Card(page, "Downtime")));

            Views<Switch>(page).First().IsToggled = false;
            // With cumul off, Output shows today's values again, which the store lacks, so every
            // badge is 0 and the ban sign is hidden.
            Assert.Equal(new[] { "??", "??", "??" }, Shown(Card(page, "Output")));
            Assert.Equal(new[] { "0", "0", "0" }, Badges(page, 1));
            Assert.False(Text(Card(page, "Downtime"), "\uF05E").IsVisible);
        });

        [Fact]
        public void AVisualizedIndicatorStepsThroughTheWatchedOnesAndTheCardsZoom() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            var viewer = (StackLayout)page.FindByName<FlexLayout>("VisualizedValuesLayout").Parent;
            // The viewer's title is its second label.
            string Title() => Views<Label>(viewer).ElementAt(1).Text;

            AppHost.Tap(Card(page, "Output"));
            Assert.True(viewer.IsVisible);
            Assert.Equal("Output (pcs)", Title());
            // The viewer shows one value per poste, three in all.
            Assert.Equal(3, page.FindByName<FlexLayout>("VisualizedValuesLayout").Children.Count);
            // One step forward from Output reaches Downtime, and two steps back reach Total scrap.
            AppHost.Tap(Text(viewer, "\uF138"));
            Assert.Equal("Downtime (h)", Title());
            AppHost.Tap(Text(viewer, "\uF137"));
            AppHost.Tap(Text(viewer, "\uF137"));
            Assert.Equal("Total scrap (pcs)", Title());
            AppHost.Tap(Text(viewer, "\uf00d"));
            Assert.False(viewer.IsVisible);

            // At zoom 150 a card measures 240 by 180 and its name has font size 5.
            page.FindByName<Slider>("zoomRatioSlider").Value = 150;
            Grid card = Card(page, "Output");
            Assert.Equal((240, 180), (card.WidthRequest, card.HeightRequest));
            Assert.Equal(5, Text(card, "Output").FontSize);
        });

        /// <summary>
        /// The picker flags a value above its maximum. For 3.5 it then requires a comment, and
        /// CanSend turns true only after a team leader and a spoken comment are set.
        /// </summary>
        [Fact]
        public void TheValuePickerChecksSendsAndDeletesAValue() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            ValuePickerPopup picker = await Picker(session, page, "Scrap rate");
            var pick = (ValuePickerVM)picker.BindingContext;

            Entry value = Views<Entry>(picker).Single();
            value.Text = "150";
            Assert.True(Text(picker, "The value must not be above").IsVisible);
            value.Text = "3.5";
            Assert.Equal("Required", pick.CommentAlertMessage);
            Assert.False(pick.CanSend);

            AppHost.Tap(Views<FlexLayout>(picker, f => f.GestureRecognizers.Any()).Single());
            AppHost.Tap(session.Host.Find("Paul Martin"));
            AppHost.Tap(Views<Label>(session.Host.TopPage, l => l.Text == "\uF00C").Last());
            Assert.Equal("Paul Martin", pick.TeamLeaderSelection.Selected.ObjectItem.Name);

            HeadlessSpeechToText.Pending.Enqueue("Burner restarted");
            AppHost.Tap(Text(picker, "\uf130"));
            await AppHost.WaitFor(() => Views<Editor>(picker).Single().Text == "Burner restarted");
            Assert.True(pick.CanSend);

            AppHost.Tap(Text(picker, "\uf00c"));
            Assert.Same(GlobalUserVM.Instance.TreatmentQueuePopup, session.Host.TopPage);
            // Sending opens the queue popup, and the card shows 3.5 once the queued save finishes.
            await AppHost.WaitFor(() => Shown(Card(page, "Scrap rate"))[0] == "3.5", 30000);
            var stored = Stored(session, 1, MobilePoste.Morning, Today, Today).Single();
            // The stored value keeps the comment and the chosen team leader's ID, 1.
            Assert.Equal((3.5, "Burner restarted", 1), (stored.Value, stored.Comment, stored.TeamLeaderID));

            await PopupNavigation.Instance.PopAllAsync();
            // The picker's delete glyph asks for confirmation, answered Delete according to the
            // log, and the card goes back to ??.
            AppHost.Tap(Text(await Picker(session, page, "Scrap rate"), "\uf1f8"));
            await AppHost.WaitFor(() => Shown(Card(page, "Scrap rate"))[0] == "??", 30000);
            Assert.Contains("alert: Do you really want to delete this value? |  -> Delete", session.Host.Log);
            Assert.Empty(Stored(session, 1, MobilePoste.Morning, Today, Today));
        });

        [Fact]
        public void TheHeaderOpensTheAreasTheJobsTheNotificationsAndLogout() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            var header = page.FindByName<FlexLayout>("viewHeader");
            Assert.Equal("Lyon plant", page.FindByName<Label>("AreaName").Text);
            var buttons = Views<Button>(header).ToList();
            var user = GlobalUserVM.Instance;
            Page[] popups = { user.AreaNavigationPopup, user.TreatmentQueuePopup, user.NotificationsPopup };
            // The first three header buttons open the area navigation, the treatment queue and the
            // notifications popups in this order.
            for (int i = 0; i < 3; i++)
            {
                AppHost.Tap(buttons[i]);
                Assert.Same(popups[i], session.Host.TopPage);
                await PopupNavigation.Instance.PopAllAsync();
            }
            // Answering No to the logout question keeps the main tab page.
            session.Host.Answers.Enqueue(false);
            AppHost.Tap(buttons[3]);
            await AppHost.WaitFor(() => session.Host.Log.Last().StartsWith("alert: Log out?"));
            Assert.IsType<MainTabPage>(session.Host.App.MainPage);
        });

        [Fact]
        public void ColoursFollowEachIndicatorsRuleAndTheFootersSkipMissingShifts() => AppSession.Run(async session =>
        {
            // Indicators 4, 1, 6 and 3 each get values that fall on either side of their own
            // colour rule.
            foreach (var (id, poste, value) in new[] { (4, MobilePoste.Morning, 1470), (4, MobilePoste.Afternoon, 1520), (4, MobilePoste.Night, 1800),
                (1, MobilePoste.Morning, 5.02), (1, MobilePoste.Night, 4), (6, MobilePoste.Morning, 3), (3, MobilePoste.Morning, 1.5) })
                AddValue(session, id, poste, value);
            var (page, vm) = await Open(session);
            // The footer is the only black label on a card.
            string Footer(string name) => Views<Label>(Card(page, name), l => l.TextColor == Color.Black).Single().Text;

            Assert.Equal(new[] { Average, Good, Bad }, Colours(Card(page, "Furnace temperature")));
            Assert.Equal(new[] { Average, NoValue, Good }, Colours(Card(page, "Scrap rate")));
            Assert.Equal(NoValue, Colours(Card(page, "Absenteeism"))[0]);
            // The Quality badges count 2, 2 and 1.
            Assert.Equal(new[] { "2", "2", "1" }, Badges(page, 0));
            // The Scrap rate footer averages 5.02 and 4 into 4.51 and skips the afternoon, which
            // has no value; Downtime has a single value, 1.5.
            Assert.Equal("4.51", Footer("Scrap rate"));
            Assert.Equal("1.5", Footer("Downtime"));
        });

        [Fact]
        public void WithoutDomainsTheViewerStepsAndADayChangeKeepsOneGroup() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            // With domains off, one step forward from Output visualizes Downtime.
            Views<Switch>(page).Last().IsToggled = false;
            AppHost.Tap(Card(page, "Output"));
            AppHost.Tap(Text(page.FindByName<FlexLayout>("VisualizedValuesLayout").Parent, "\uF138"));
            Assert.Equal("Downtime", vm.VisualizedIndicator.VM.Name);

            await Yesterday(page, vm);
            Assert.Equal("All", vm.IndicatorByDomainGroup.Single().Key);
            // After the day change there is still one All group, and the visualized indicator
            // holds yesterday's values.
            Assert.Equal(OnDay(session, 3, 1), vm.VisualizedIndicator.Values.Select(v => v.DisplayedValueString));
        });

        [Fact]
        public void AMultiValueRecordOfAPastDayKeepsItsDayWhenItsTimeIsSet() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            DateTime yesterday = Today.AddDays(-1);
            await Yesterday(page, vm);
            ValuePickerPopup picker = await Picker(session, page, "Downtime");
            // Setting 14:30 on a record of yesterday must store yesterday plus 14.5 hours, not
            // today.
            Views<TimePicker>(picker).Single().Time = new TimeSpan(14, 30, 0);
            AppHost.Tap(Text(picker, "\uf00c"));
            await AppHost.WaitFor(() => Stored(session, 3, MobilePoste.Morning, yesterday, yesterday).Any(v => v.RecordDateTime == yesterday.AddHours(14.5)));
        });

        [Fact]
        public void AComputedIndicatorIsEditedThroughItsOriginsAndShowsTheirNewSum() => AppSession.Run(async session =>
        {
            var (page, vm) = await Open(session);
            await Yesterday(page, vm);
            ValuePickerPopup picker = await Picker(session, page, "Total scrap");
            // The computed indicator's picker lists one entry per origin indicator.
            Assert.Equal(new[] { "Scrap line A (pcs)", "Scrap line B (pcs)" }, Views<Label>(picker, l => l.Text?.StartsWith("Scrap line") == true).Select(l => l.Text));
            var entries = Views<Entry>(picker).ToList();
            entries[0].Text = "12";
            entries[1].Text = "30";
            AppHost.Tap(Text(picker, "\uf00c"));
            // The card shows the new sum of the origins, 12 + 30 = 42.
            await AppHost.WaitFor(() => Shown(Card(page, "Total scrap"))[0] == "42", 30000);
        });
    }
}
