/*
 * Code-behind for a page that creates or edits a PCSAction through the ActionFormVM taken from its
 * XAML binding context. The constructor sets the item templates, hands the confirm command to the
 * view model, picks create or edit mode and then calls Init. Expander headers act as an accordion:
 * opening one collapses the other, the open one is tracked in OpenedExpanderWithIcon, and the
 * scroll view is animated toward it. The other handlers copy entry text into ActionForm, open a
 * choice popup, run speech input with a mic animation, publish, or close after executing
 * DeleteMediaCommand.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using RenveTec.Helpers;
using RenveTec.ViewModels.Actions;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views.ListChoice;
using RenveTec.Models;
using Plugin.LatestVersion;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionFormView : ContentPage
    {
        /// <summary>
        /// A null actionToEdit means create mode; otherwise the page edits that action.
        /// </summary>
        public ActionFormView(ICommand formConfirmCommand, PCSAction actionToEdit = null)
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(domainLayout, CreateIconItemTemplate());
            BindableLayout.SetItemTemplate(mediaLayout, CreateMediaItemTemplate());
            BindableLayout.SetItemTemplate(linkedDocumentLayout, CreateLinkedDocumentTemplate());
            BindableLayout.SetItemTemplate(pinnedAreaLayout, CreatePinnedAreaItemTemplate());
            // BindingContext must already hold an ActionFormVM set by the XAML, or the cast gives
            // null and the next line fails.
            CurrBindingContext = BindingContext as ActionFormVM;
            CurrBindingContext.FormCallbackCommand = formConfirmCommand;
            // SIDEEFFECT of the command is expand the required items header, that is the last one, hence the click is done at the end of initialization
            if(actionToEdit == null) {
                CurrBindingContext.TreatmentType = Logic.Enum.TreatmentType.Create;
                // Toggling first, while the expander is still collapsed, records it as the open
                // section and scrolls to it; IsExpanded is set afterwards because the helper only
                // rotates the chevron and scrolls.
                CurrBindingContext.InitDoneCallbackCommand = new Command(() => {                    
                    ToggleExpanderAnimated(requiredExpander);
                    requiredExpander.IsExpanded = true;
                });                
            } else {
                CurrBindingContext.TreatmentType = Logic.Enum.TreatmentType.Edit;
            }
            // Called last so the mode and callback commands are already on the view model.
            CurrBindingContext.Init(documentExpander, actionToEdit);
        }

        #region [BINDING_CONTEXT_MANAGEMENT]

        private ActionFormVM CurrBindingContext;

        #endregion

        #region[EXPANDER_LOGIC]
        /// <summary>
        /// Item1 is the open expander and Item2 its chevron label; null when no section is open.
        /// </summary>
        private Tuple<Expander, Label> OpenedExpanderWithIcon;

        /// <summary>
        /// Tap handler on a header FlexLayout; the Expander is expected two parents above the
        /// header.
        /// </summary>
        public void ToggleExpander(object sender, EventArgs args)
        {
            ToggleExpanderAnimated((sender as FlexLayout).Parent.Parent as Expander);
        }

        private void ToggleExpanderAnimated(Expander expander)
        {
            // The header must be a FlexLayout whose second child is the chevron Label.
            Label icon = (expander.Header as FlexLayout).Children[1] as Label;
            // Apply rotation animation to chevron icon
            int nextRotation = icon.Rotation == 0.0 ? 180 : 0;
            icon.RotateTo(nextRotation, 200);
            // Only one can be expanded, so the opened one is collapsed first
            double otherExpanderPastH = 0;
            double otherExpanderPastY = 0;
            if (OpenedExpanderWithIcon != null && OpenedExpanderWithIcon.Item1 != expander)
            {
                Expander other = OpenedExpanderWithIcon.Item1;
                otherExpanderPastH = other.Content.Height;
                other.IsExpanded = false;
                otherExpanderPastY = other.Y;
                OpenedExpanderWithIcon.Item2.RotateTo(0, 200);
                OpenedExpanderWithIcon = null;
            }
            // Inch the scrollview towards the opened expander
            if (!expander.IsExpanded)
            {
                double targetScrollY = expander.Y;
                // Collapsing a section above this one pulls it up by that content height. For
                // example, another section at Y 100 with content 300 high and this one at Y 600
                // gives a target of 300.
                if (expander.Y > otherExpanderPastY)
                {
                    targetScrollY = expander.Y - otherExpanderPastH;
                }
                // Interpolates from the current ScrollY to the target, scrolling without
                // ScrollToAsync's own animation at each step; Commit runs it every 16 ms for 700
                // ms.
                Animation scrollAnimation = new Animation((y) =>
                {
                    scrollView.ScrollToAsync(0, y, false);
                }, scrollView.ScrollY, targetScrollY);
                scrollAnimation.Commit(this, "Scroll", 16, 700, Easing.SinIn);
                OpenedExpanderWithIcon = Tuple.Create(expander, icon);
            }
            else
            {
                OpenedExpanderWithIcon = null;
            }
        }

        #endregion


        #region[INPUT_HANDLERS]

        public void CreatorChange(object sender, TextChangedEventArgs args)
        {
            string newTextValue = args.NewTextValue;
            // Text-changed events can fire during InitializeComponent, before CurrBindingContext
            // is assigned.
            if(CurrBindingContext != null)
            {
                CurrBindingContext.ActionForm.Creator = newTextValue;
            }
        }

        public void ProblemDescriptionChange(object sender, TextChangedEventArgs args)
        {
            string newTextValue = args.NewTextValue;
            if (CurrBindingContext != null)
            {
                CurrBindingContext.ActionForm.ProblemDescription = newTextValue;
            }
        }

        public void ActionDescriptionChange(object sender, TextChangedEventArgs args)
        {
            string newTextValue = args.NewTextValue;
            if (CurrBindingContext != null)
            {
                CurrBindingContext.ActionForm.ActionDescription = newTextValue;
            }
        }

        public void CommentChange(object sender, TextChangedEventArgs args)
        {
            string newTextValue = args.NewTextValue;
            if (CurrBindingContext != null)
            {
                CurrBindingContext.ActionForm.Comment = newTextValue;
            }
        }

        #endregion

        #region[SELECT_CHOICE_FROM_LIST]        

        public void OpenListChoice(object sender, EventArgs args)
        {
            // The tap parameter is a control id; the view model switches CurrentChoiceList first
            // so the popup shows that control's list.
            string controlId = (string) (args as TappedEventArgs).Parameter;
            CurrBindingContext.ChoiceListChange(controlId);
            Constants.OpenPopup(new ListChoicePopup(CurrBindingContext.CurrentChoiceList, false, true));
        }

        #endregion

        #region[SPEECH_TO_TEXT]

        /// <summary>
        /// Stops a second scale animation from starting while one runs; the runner's completion
        /// callback clears it.
        /// </summary>
        bool SpeechAnimationRunning;

        public async void SpeechToggled(object sender, EventArgs args)
        {
            Label micIcon = sender as Label;
            string fieldKeyArg = (string)(args as TappedEventArgs).Parameter;
            // The predicate given to RunScaleAnimation reads this flag, so the view model controls
            // how long the mic animation lasts.
            CurrBindingContext.SpeechToggleRunning = true;
            if(!SpeechAnimationRunning)
            {
                SpeechAnimationRunning = true;
                AnimationRunner runner = new AnimationRunner(micIcon, () =>
                {
                    SpeechAnimationRunning = false;
                });
                runner.RunScaleAnimation(() => { 
                    return CurrBindingContext.SpeechToggleRunning; 
                });
            }
            await CurrBindingContext.SpeechToggledAsync(fieldKeyArg);            
        }

        #endregion

        #region [PUBLISH_ACTION]

        /// <summary>
        /// The page is popped and the treatment queue popup shown before Publish runs.
        /// </summary>
        public void PublishAction(object sender, EventArgs args)
        {
            Navigation.PopAsync();
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
            CurrBindingContext.Publish();
        }

        #endregion


        #region[CLOSE_FORM]

        /// <summary>
        /// Media is deleted on both the close button and the hardware back button.
        /// </summary>
        public void Close(object sender, EventArgs args)
        {
            CurrBindingContext.DeleteMediaCommand.Execute(null);
            Navigation.PopAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            CurrBindingContext.DeleteMediaCommand.Execute(null);
            return base.OnBackButtonPressed();
        }

        #endregion
    }
}
