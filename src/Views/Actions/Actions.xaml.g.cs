#pragma warning disable 1591





namespace RenveTec.Views.Actions {
    
    
    public partial class Actions : global::Xamarin.Forms.ContentPage {

        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::RenveTec.Views.Actions.Actions));
            viewHeader = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.FlexLayout>(this, "viewHeader");
            AreaName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "AreaName");
            RootContext = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::RenveTec.ViewModels.Actions.ActionsVM>(this, "RootContext");
            searchBar = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.SearchBar>(this, "searchBar");
            ActionCollection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "ActionCollection");
        }
    }
}
