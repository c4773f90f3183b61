/*
 * Popup page offering download, redirect and delete actions for a single document, driven by the
 * DocumentToolsVM that the XAML sets as its binding context. The constructor installs the redirect
 * and delete commands on that view model, hands it the caller's completion commands, and assigns
 * the document. Redirect shows the document's file path in an alert and opens it if the user
 * confirms. Delete shows an action sheet whose options depend on the file type, then maps the
 * chosen localized label back to a delete mode.
 */
using System;
using RenveTec.Media.Helpers;
using RenveTec.Models;
using RenveTec.ViewModels.Documents;
using RenveTecCommon.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using RenveTec.ViewModels.GlobalUser;
using System.Windows.Input;
using System.Resources;

namespace RenveTec.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentToolsPopup : PopupPage
    {
        /// <summary>
        /// Resource lookups go through this manager by resource name, and the delete choice is
        /// later identified by comparing against these same localized strings.
        /// </summary>
        ResourceManager TranslateManager = new ResourceManager(typeof(Translate.Lang));
        DocumentToolsVM CurrBindingContext;

        public DocumentToolsPopup(Document document, ICommand subscribeDoneCommand, ICommand deleteDoneCommand)
        {
            InitializeComponent();

            // BindingContext is set by the XAML during InitializeComponent, so this cast must come
            // after it; if the XAML context were not a DocumentToolsVM, the cast yields null and
            // the following assignments throw.
            CurrBindingContext = BindingContext as DocumentToolsVM;
            CurrBindingContext.RedirectCommand = new Command(() => { PromptRedirect(); });
            CurrBindingContext.DeleteCommand = new Command(() => { PromptDeleteChoices(); });

            // The caller's completion commands are passed to the view model as given; this page
            // never invokes them itself.
            CurrBindingContext.SubscribeDoneCommand = subscribeDoneCommand;
            CurrBindingContext.DeleteDoneCommand = deleteDoneCommand;

            CurrBindingContext.Document = document;
        }

        public void DownloadDocument(object sender, EventArgs args)
        {
            // Open the download popup animation
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);

            // The treatment queue popup is opened first, so it is already showing while the view
            // model's download runs.
            CurrBindingContext.DownloadDocument();
        }

        async void PromptRedirect()
        {
            string cancelButtonText = 
                TranslateManager.GetString(nameof(Translate.Lang.Cancel));
            string phrase =
                TranslateManager.GetString(nameof(Translate.Lang.Redirect));
            string url = 
                CurrBindingContext.Document.VM.FilePath;

            // DisplayAlert returns true only for the "Go" button, and the file path serves as both
            // the shown message and the target that MediaBrowse.Open receives.
            if (await DisplayAlert(phrase, url, "Go", cancelButtonText))
            {
                MediaBrowse.Open(null, url);
            }
        }

        async void PromptDeleteChoices()
        {
            string cancelButtonText = 
                TranslateManager.GetString(nameof(Translate.Lang.Cancel));
            string title =
                TranslateManager.GetString(nameof(Translate.Lang.ConfirmDeletion));
            // Stays null if the sheet is dismissed without a button, which the check below treats
            // as no choice.
            string userChoiceString = null;

            string remove =
                TranslateManager.GetString(nameof(Translate.Lang.Remove));
            string removeFromAllFolders =
                TranslateManager.GetString(nameof(Translate.Lang.RemoveFromAllFolders));
            string removePCS = 
                TranslateManager.GetString(nameof(Translate.Lang.RemoveFromPCS));

            // Request only to remove for DynamicView
            if (
                CurrBindingContext.Document.VM.FileType == MobileFileType.TableBinder
                ||
                CurrBindingContext.Document.VM.FileType == MobileFileType.library
            )
            {
                // Prompt action
                userChoiceString = await Application.Current.MainPage.DisplayActionSheet(
                    title,
                    cancelButtonText,
                    null,
                    new string[] { 
                        remove
                    }
                );
            }
            else
            {
                // Prompt actions
                userChoiceString = await Application.Current.MainPage.DisplayActionSheet(
                    title,
                    cancelButtonText,
                    null,
                    new string[] {
                        remove,
                        removeFromAllFolders,
                        removePCS
                    }
                );
            }

            // Handle user choice
            if (userChoiceString != null && userChoiceString != TranslateManager.GetString(nameof(Translate.Lang.Cancel)))
            {
                // The action sheet returns the pressed button's text, so each branch compares it
                // with a fresh lookup of the same label. For example, pressing the
                // RemoveFromAllFolders label selects MobileDeleteMode.AllFolders. Cancel text or
                // null deletes nothing, and if two labels translated to identical text, the
                // earlier branch would win.
                if (userChoiceString == TranslateManager.GetString(nameof(Translate.Lang.Remove)))
                {
                    // Delete document
                    CurrBindingContext.Delete(MobileDeleteMode.OnlyView);
                }
                else if (userChoiceString == TranslateManager.GetString(nameof(Translate.Lang.RemoveFromAllFolders)))
                {
                    // Delete document
                    CurrBindingContext.Delete(MobileDeleteMode.AllFolders);
                }
                else if (userChoiceString == TranslateManager.GetString(nameof(Translate.Lang.RemoveFromPCS)))
                {
                    // Delete document
                    CurrBindingContext.Delete(MobileDeleteMode.PCS);
                }
            }
        }

        public void ClosePopupSlide() 
        {
            // Closing goes through the shared Constants helper rather than through this page
            // instance.
            Constants.ClosePopup();
        }
    }
}
