/*
 * Loads the page's markup at runtime, then fills each named field by looking the element up in the
 * page's name scope. The lookups have to come after the markup is loaded, because the named
 * elements exist only once that call has built the page's element tree.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard {
    public partial class Dashboard : global::Xamarin.Forms.ContentPage {
        
        private void __InitComponentRuntime() {
            // Builds this page's element tree from the markup tied to the Dashboard type.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::RenveTec.Views.Dashboard.Dashboard));
            viewHeader = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.FlexLayout>(this, "viewHeader");
            AreaName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AreaName");
            // The view model is found by name like the controls, so this field holds the instance
            // the markup created rather than a new one.
            RootContext = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RenveTec.ViewModels.Dashboard.DashboardVM>(this, "RootContext");
            zoomRatioSlider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Slider>(this, "zoomRatioSlider");
            DomainsLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "DomainsLayout");
            VisualizedValuesLayout = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.FlexLayout>(this, "VisualizedValuesLayout");
        }
    }
}
