/*
 * Code-behind for a Xamarin.Forms page that creates or edits a comment through the CommentFormVM
 * supplied by its XAML binding context. The constructor gives the view model a callback command
 * and sets create or edit mode, loading the existing comment only when editing. The handlers
 * publish the comment, toggle speech input with a label animation, or close the page. Close and
 * the hardware back button both delete the form's media files before leaving.
 */
using RenveTec.Helpers;
using RenveTec.Logic.Enum;
using RenveTec.Models;
using RenveTec.ViewModels;
using RenveTec.ViewModels.Comments;
using RenveTec.ViewModels.GlobalUser;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentFormView : ContentPage
    {

        #region Private-Propert
        /// <summary>
        /// Taken from BindingContext, so the XAML must set a CommentFormVM; otherwise the cast
        /// yields null and the constructor throws.
        /// </summary>
        private CommentFormVM CurrBindingContext;
        /// <summary>
        /// Stops a second scale animation from starting while one is still running; the runner's
        /// completion callback clears it.
        /// </summary>
        private bool SpeechAnimationRunning;
        #endregion

        #region CTOR
        public CommentFormView(ICommand formConfirmCommand, Comment commentToEdit = null)
        {
            InitializeComponent();

            CurrBindingContext = BindingContext as CommentFormVM;
            CurrBindingContext.FormCallbackCommand = formConfirmCommand;


            if (commentToEdit == null)
            {
                CurrBindingContext.TreatmentType = TreatmentType.Create;
            }
            else
            {
                CurrBindingContext.TreatmentType = TreatmentType.Edit;
                CurrBindingContext.Init(commentToEdit);
            }
        }
        #endregion

        #region Command
        public void PublishComment(object sender, EventArgs args)
        {
            // PopAsync is not awaited, so the page starts leaving, the queue popup opens and
            // Publish runs without waiting for navigation.
            Navigation.PopAsync();
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
            CurrBindingContext.Publish();
        }

        public async void SpeechToggled(object sender, EventArgs args)
        {

            // Set before the animation starts, so the condition lambda reads true and the scaling
            // repeats until the view model clears this flag.
            CurrBindingContext.SpeechToggleRunning = true;

            var runnerLabel = (sender as Label);

            if (!SpeechAnimationRunning)
            {

                SpeechAnimationRunning = true;

                var animationRunner = new AnimationRunner(runnerLabel, () =>
                {
                    SpeechAnimationRunning = false;
                });

                animationRunner.RunScaleAnimation(() => { return CurrBindingContext.SpeechToggleRunning; });
            }

            await CurrBindingContext.SpeechToggledAsync();
        }

        public void Close(object sender, EventArgs args)
        {
            CurrBindingContext.CommentForm.RemoveAndDeleteAllMediaFiles();
            Navigation.PopAsync();
        }
        #endregion

        #region Override
        protected override bool OnBackButtonPressed()
        {
            // Deletes the media files just as Close does, so leaving with the back button discards
            // attachments too.
            CurrBindingContext.CommentForm.RemoveAndDeleteAllMediaFiles();

            return base.OnBackButtonPressed();
        }
        #endregion

        #region Preview gesture
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
