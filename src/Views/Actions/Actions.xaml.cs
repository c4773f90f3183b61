/*
 * Code-behind for the actions page. It takes the view model from the page's binding context, hands
 * it the page's action list control, and points the header at the shared global user model. Tap
 * handlers open popups held by either model, log out, or push a form page that creates or edits an
 * action.
 */
using System;
using RenveTec.Logic.Enum;
using RenveTec.Models;
using RenveTec.Translate;
using RenveTec.ViewModels.Actions;
using RenveTec.ViewModels.GlobalUser;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Actions : ContentPage
    {
        private ActionsVM CurrBindingContext;
        protected System.Resources.ResourceManager TranslateManager = new System.Resources.ResourceManager(typeof(RenveTec.Translate.Lang));

        public Actions()
        {
            // Must run first, because the binding context and the named ActionCollection and
            // viewHeader elements are read right after it.
            InitializeComponent(); 

            this.CurrBindingContext = this.BindingContext as ActionsVM;
            // Gives the view model the list control itself, not just a binding to it.
            this.CurrBindingContext.ActionCollection = this.ActionCollection;

            this.viewHeader.BindingContext = GlobalUserVM.Instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs each time the page is shown, so the shared current tab is set again whenever
            // the user returns here.
            GlobalUserVM.Instance.CurrentTab = TabAvailable.Actions;
        }

        private void OpenAreaNavigation(object sender, EventArgs args)
        {
            RenveTec.Constants.OpenPopup(GlobalUserVM.Instance.AreaNavigationPopup);
        }

        private void OpenTreatments(object sender, EventArgs args)
        {
            RenveTec.Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
        }

        private void OpenNotifications(object sender, EventArgs args)
        {
            RenveTec.Constants.OpenPopup(GlobalUserVM.Instance.NotificationsPopup);
        }

        private void Logout(object sender, EventArgs args)
        {
            App.Logout();
        }

        public void OpenFilters(object sender, EventArgs args)
        {
            RenveTec.Constants.OpenPopup(this.CurrBindingContext.FiltersPopup);
        }

        public async void OpenActionChat(object sender, EventArgs args)
        {
            // The tapped item's action comes in as the tap's command parameter.
            await RenveTec.Constants.OpenPopup(new ActionChatPopup((args as TappedEventArgs).Parameter as PCSAction));
        }

        public void OpenActionCreation(object sender, EventArgs args)
        {
            // Passing null in place of an action puts the form in creation mode, with the create
            // command confirming it.
            this.Navigation.PushAsync
            (
                new ActionFormView(this.CurrBindingContext.CreateConfirmCommand, null)
            );
        }

        public void OpenActionEdit(object sender, EventArgs args)
        {
            // A tap parameter that is not a PCSAction makes action null, and the CanEdit
            // check throws.
            PCSAction action = (args as TappedEventArgs).Parameter as PCSAction;
            // When the action cannot be edited, the tap does nothing.
            if(action.VM.CanEdit)
            {
                this.Navigation.PushAsync
                (
                    new ActionFormView(this.CurrBindingContext.EditConfirmCommand, action)
                );
            }
        }
    }
}
