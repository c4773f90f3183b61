/*
 * Shows one level of a document tree: the current area's top level when no folder is given,
 * otherwise one folder's contents. Opening a folder pushes a new instance of this page, which
 * copies the parent's breadcrumb list and appends its own crumb; that crumb's command unwinds the
 * navigation stack back to the page. A list of documents can be handed down to open a path
 * automatically, with each page consuming the list's first entry. Each page also listens for area
 * changes: it renames and reloads the root page, or drops subfolder pages, and it can follow a
 * notification down to a document.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using RenveTec.ViewModels.Documents;
using RenveTec.Models;
using System.Collections.Generic;
using RenveTec.Logic.Services;
using RenveTec.Logic.Enum;
using System.Linq;
using RenveTec.ViewModels.GlobalUser;

namespace RenveTec.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Documents : ContentPage
    {
        /// <summary>
        /// Taken from the BindingContext set by the XAML and assigned in CommonConstruct before its
        /// first await, so the constructors can use it right after calling it.
        /// </summary>
        DocumentsVM CurrBindingContext;

        public ICommand NavigateToFolderCommand { get; set; }
        public ICommand OpenDocumentToolsCommand { get; set; }

        /// <summary>
        /// Root page: no folder, the crumb is named after the current area, and depth 0 makes its
        /// crumb return to the first page of the stack.
        /// </summary>
        public Documents()
        {
            InitializeComponent();

            var areaName = GlobalUserVM.Instance.CurrentArea.VM.Name;
            var documentNavigationList = new List<DocumentNavigation>();
            CommonConstruct(null, areaName, documentNavigationList, 0);
        }

        /// <summary>
        /// The parent's crumb count becomes this page's depth; the root has one crumb, so its first
        /// subfolder gets depth 1, matching its stack index.
        /// </summary>
        public Documents(Document document, ICommand updateParentFolder, List<DocumentNavigation> documentNavigationList, List<Document> autoNavigationList = null)
        {
            InitializeComponent();

            CommonConstruct(document, document.VM.Name, documentNavigationList, documentNavigationList.Count, autoNavigationList);

            CurrBindingContext.UpdateParentFolderFromParent = updateParentFolder;
        }


        /// <summary>
        /// Being async void, this returns to the constructor at the first await; crumbs, commands,
        /// auto-navigation and the subscription are set up only after the documents load.
        /// </summary>
        public async void CommonConstruct(Document document, string folderName, List<DocumentNavigation> documentNavigationList, int depth, List<Document> autoNavigationList = null)
        {
            CurrBindingContext = (BindingContext as DocumentsVM);

            CurrBindingContext.Folder = document; // null at the beginning (folder choosing) 
            viewHeader.BindingContext = GlobalUserVM.Instance;

            await CurrBindingContext.LoadDocuments();

            // Copied so that adding this page's crumb leaves the parent's list unchanged.
            var docNavigationList = new List<DocumentNavigation>(documentNavigationList);
            var pageMovingCommand = new Command(() =>
            {
                // Tapping a breadcrumb returns to this page, at stack index depth: the pages between
                // it and the top are removed, then the top page is popped.
                for (var i = Navigation.NavigationStack.Count - 2; i > depth; i--)
                    Navigation.RemovePage(Navigation.NavigationStack[i]);
                // Example: depth 1 with four pages stacked removes index 2, then pops the top
                // page, leaving index 1 on top. Tapping the crumb of the page already on top pops
                // nothing.
                if (Navigation.NavigationStack.Count > depth + 1)
                    Navigation.PopAsync();
            });
            docNavigationList.Add(new DocumentNavigation(folderName, pageMovingCommand));

            CurrBindingContext.DocumentNavigationList = docNavigationList;

            NavigateToFolderCommand = new Command<Document>(
                                                           (document) => NavigateToFolder(document));

            OpenDocumentToolsCommand = new Command<Document>(
                                                           (document) => OpenDocumentTools(document));

            // The first entry is matched by ID and removed, and the rest of the same list object
            // goes to the next page, which repeats this. If no document matches, the walk stops
            // here.
            if (autoNavigationList != null && autoNavigationList.Count > 0)
            {
                var foundDoc = CurrBindingContext.Documents.Where(d => d.VM.ID == autoNavigationList[0].VM.ID).FirstOrDefault();
                autoNavigationList.RemoveAt(0);
                if (foundDoc != null)
                {
                    NavigateToFolder(foundDoc, autoNavigationList);
                }
            }

            // Only the root page, with no folder, stays and reloads for the new area; subfolder
            // pages unsubscribe and pop themselves so the stack falls back to the root. A page
            // already gone from the stack (back button, breadcrumb) only unsubscribes.
            MessagingCenter.Subscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged", async (sender, notifInfo) =>
            {
                // A page already off the stack no longer needs the message.
                if (!Navigation.NavigationStack.Contains(this))
                {
                    MessagingCenter.Unsubscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged");
                    return;
                }
                if (CurrBindingContext.Folder == null)
                {
                    folderName = GlobalUserVM.Instance.CurrentArea.VM.Name;
                    // The root page's crumb is always the first entry in its list, so it is
                    // renamed in place.
                    CurrBindingContext.DocumentNavigationList[0].Name = folderName;
                }
                else
                {
                    MessagingCenter.Unsubscribe<GlobalUserVM, NavigateToScopeInfo>(this, "areaChanged");
                    await Navigation.PopAsync();
                }

                // This reload also runs on a subfolder page after it has been popped.
                await CurrBindingContext.LoadDocuments();

                // Only the root page follows a notification, and only when that notification comes
                // from a document.
                if (CurrBindingContext.Folder == null && notifInfo?.Origin == RenveTecCommon.Enum.MobileNotificationOrigin.Document)
                {
                    var docService = new DocumentService();
                    var autoNavigationList = await docService.GetDocumentPathFromRoot(GlobalUserVM.Instance.CurrentArea, notifInfo.EntityID);
                    if (notifInfo.IsInCommentFolder)
                    {
                        // The comment folder is put first so the walk enters it before following
                        // the returned path; the action folder case below does the same.
                        autoNavigationList.Insert(0, CurrBindingContext.Documents.Where(d => d.IsCommentFolder).FirstOrDefault());
                    }
                    else if (notifInfo.IsInActionFolder)
                    {
                        autoNavigationList.Insert(0, CurrBindingContext.Documents.Where(d => d.IsActionFolder).FirstOrDefault());
                    }

                    if (autoNavigationList != null)
                    {
                        // The first entry is consumed in the same way as in the constructor.
                        var foundDoc = CurrBindingContext.Documents.Where(d => d.VM.ID == autoNavigationList[0].VM.ID).FirstOrDefault();
                        autoNavigationList.RemoveAt(0);
                        if (foundDoc != null)
                        {
                            NavigateToFolder(foundDoc, autoNavigationList);
                        }
                    }
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            GlobalUserVM.Instance.CurrentTab = TabAvailable.Documents;

            // Scrolls the breadcrumb bar to the last crumb; Math.Max keeps the index at 0 when the
            // list is empty.
            this.DocumentNavigationCollection.ScrollTo(Math.Max(0, CurrBindingContext.DocumentNavigationList.Count - 1), position: ScrollToPosition.End);
        }

        void OpenAreaNavigation(object sender, EventArgs args)
        {
            // The header buttons open shared popups held by the global user view model.
            Constants.OpenPopup(GlobalUserVM.Instance.AreaNavigationPopup);
        }

        void OpenTreatments(object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.TreatmentQueuePopup);
        }
        void OpenNotifications(object sender, EventArgs args)
        {
            Constants.OpenPopup(GlobalUserVM.Instance.NotificationsPopup);
        }

        void Logout(object sender, EventArgs args)
        {
            App.Logout();
        }

        public void NavigateToFolder(Document document, List<Document> autoNavigationList = null)
        {
            // A folder gets its own page, passing along this page's crumbs and the parent update
            // command; any other file opens the tools popup instead.
            if (document.VM.FileType == RenveTecCommon.Enum.MobileFileType.Folder)
            {
                Navigation.PushAsync(new Documents(document, CurrBindingContext.UpdateParentFolder, CurrBindingContext.DocumentNavigationList, autoNavigationList));
            }
            else
            {
                OpenDocumentTools(document);
            }
        }

        public void OpenDocumentTools(Document document)
        {
            // The popup receives the view model's commands so that subscribing or deleting can
            // update this page.
            Constants.OpenPopup(new DocumentToolsPopup(document, CurrBindingContext.SubscribeDoneCommand, CurrBindingContext.DeleteDoneCommand));
        }

        public void OpenDocumentCreation(object sender, EventArgs args)
        {
            // The form receives the creation command and the current folder's ID, so a new
            // document is created inside this folder.
            Navigation.PushAsync(new DocumentFormView(CurrBindingContext.CreateConfirmCommand, CurrBindingContext.Folder.VM.ID));
        }
    }
}
