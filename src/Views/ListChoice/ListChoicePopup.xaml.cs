/*
 * Shows a popup for picking items from a list, bound to whatever object the caller passes in, and
 * can hide the check-all and cancel controls. Dismissing it by the back button or a background tap
 * first runs the bound object's cancel command, when it has one, then lets the base popup handle
 * the dismissal.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.ListChoice
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListChoicePopup : PopupPage
    {
        public ListChoicePopup(object bindingContext, bool canCheckAll = true, bool isCancelable = true)
        {
            // InitializeComponent must run first, because it creates the named controls
            // checkUnCheckAll and cancelFunction that are set below.
            InitializeComponent();

            BindingContext = bindingContext;

            checkUnCheckAll.IsVisible = canCheckAll;
            cancelFunction.IsVisible = isCancelable;
        }

        /// <summary>
        /// Uses an event-handler signature so it can be wired to a control event, but ignores
        /// sender and args.
        /// </summary>
        public void ClosePopup(object sender, EventArgs args)
        {
            Constants.ClosePopup();
        }


        // Invoked when a hardware back button is pressed
        protected override bool OnBackButtonPressed()
        {
            CancelSelections();

            return base.OnBackButtonPressed();

        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            CancelSelections();

            return base.OnBackgroundClicked();

        }

        private void CancelSelections()
        {
            // Compares exact runtime types, so a subclass of either type matches neither branch,
            // and any other binding context leaves the selections untouched.
            if (BindingContext.GetType() == typeof(Logic.Filter.FilterComponent))
            {
                Logic.Filter.FilterComponent filter = BindingContext as Logic.Filter.FilterComponent;

                if (filter.CancelCommand != null && filter.CancelCommand.CanExecute(null))
                {
                    filter.CancelCommand.Execute(null);
                }
            } else if (BindingContext.GetType() == typeof(Logic.SelectionComponents.ObjectSelection<string>))
            {
                Logic.SelectionComponents.ObjectSelection<string> objectSelection = BindingContext as Logic.SelectionComponents.ObjectSelection<string>;

                if (objectSelection.CancelCommand != null && objectSelection.CancelCommand.CanExecute(null))
                {
                    objectSelection.CancelCommand.Execute(null);
                }
            }
        }
    }
}
