/*
 * Code-behind for the dashboard page. It takes its DashboardVM from the binding context the XAML
 * sets, assigns item templates to two bindable layouts, and turns taps into popups. The
 * cumulative-settings popup is built once in the constructor and reused on every tap. A
 * value-picker popup is built fresh on each tap, with a callback into the view model.
 */
using RenveTec.Logic.Enum;
using RenveTec.Models;
using RenveTec.ViewModels.Dashboard;
using RenveTec.ViewModels.GlobalUser;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Dashboard : ContentPage
    {
        DashboardVM CurrBindingContext;

        public Dashboard()
        {
            InitializeComponent();
            // If the XAML binding context is not a DashboardVM, the cast yields null and the next
            // line throws.
            CurrBindingContext = BindingContext as DashboardVM;
            cumulSettings = new CumulSettings(CurrBindingContext.UpdateAggregateCommand);
            BindableLayout.SetItemTemplate(DomainsLayout, new DataTemplate(CreateDomainTemplate));
            BindableLayout.SetItemTemplate(VisualizedValuesLayout, new DataTemplate(LoadKpiItemTemplate));
            // The header binds to the shared user view model, not to the dashboard's.
            viewHeader.BindingContext = GlobalUserVM.Instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every showing, so the current tab is reset whenever the page returns.
            GlobalUserVM.Instance.CurrentTab = TabAvailable.Dashboard;
        }

        private void OpenAreaNavigation(object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.AreaNavigationPopup);
        }

        private void OpenTreatments(object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
        }

        private void OpenNotifications(object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.NotificationsPopup);
        }

        private void Logout(object sender, EventArgs args)
        {
            App.Logout();
        }

        CumulSettings cumulSettings;
        public void CumulSettingsPop(object sender, EventArgs args)
        {
            Constants.OpenPopup(cumulSettings);
        }

        public void OpenValuePicker(object sender, EventArgs args)
        {
            // Value taps are ignored while cumulative mode is on.
            if (CurrBindingContext.IsCumulEnable)
                return;
            IndicatorValue currIndVal = (args as TappedEventArgs).Parameter as IndicatorValue;
            Indicator visIndicator = CurrBindingContext.VisualizedIndicator;
            List<Indicator> indicators = CurrBindingContext.AllIndicatorsOfArea;
            DateTime endDate = CurrBindingContext.EndDate;
            // Passes the view model's refresh to the popup as a callback, so the popup can reload
            // the indicator IDs it changes.
            Func<List<int>, Task<bool>> updateIndicatorsData = async (List<int> indicatorIDs) => await CurrBindingContext.UpdateSpecificIndicators(indicatorIDs);
            Constants.OpenPopup(new ValuePickerPopup(visIndicator, currIndVal, indicators, endDate, updateIndicatorsData));
        }

        public void PinchedIndicatorVisualized(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Any pinch update clears the visualized indicator.
            CurrBindingContext.VisualizedIndicator = null;
        }

        private void OnScrolled(object sender, ScrolledEventArgs e)
        {
            var view = sender as ScrollView;
            // When nothing can scroll, the tools stay visible.
            if(view.ContentSize.Height == view.Height)
                CurrBindingContext.IsToolsVisible = true;
            else
            {
                // Example: content 1200 and view 800 give 400, so tools show while ScrollY is
                // below 400 and hide at the bottom.
                double sizeDifference = view.ContentSize.Height - view.Height;
                CurrBindingContext.IsToolsVisible = sizeDifference > e.ScrollY;
            }
        }
    }
}
