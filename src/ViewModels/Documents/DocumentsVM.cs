/*
 * Lists the contents of one folder. At the root (Folder null) two pseudo-folders for actions and
 * comments, with IDs -1 and -2, come before the service's listing; inside a folder its ID and
 * pseudo-folder flags select what the service returns. Commands handed to child views report
 * created, subscribed, deleted or updated documents, which are patched into Documents, and after a
 * create or delete the parent folder is fetched again and passed upward through
 * UpdateParentFolderFromParent so the enclosing page shows it current. DocumentNavigation pairs a
 * display name with a command.
 */
using RenveTec.Logic.Services;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using RenveTecCommon.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Documents
{
    public class DocumentsVM : BaseVM
    {
        #region Private
        DocumentService DocumentService = new();
        Document       _folder;
        List<DocumentNavigation> _documentNavigationList = new List<DocumentNavigation>();
        ObservableCollection<Document> _documents = new();
        #endregion Private

        #region Public
        #endregion Public

        #region Commands
        public ICommand RefreshCommand { get; private set; }
        public ICommand CreateConfirmCommand { get; protected set; }
        public ICommand SubscribeDoneCommand { get; private set; }
        public ICommand DeleteDoneCommand { get; private set; }
        public ICommand UpdateParentFolder { get; private set; }
        public ICommand UpdateParentFolderFromParent { get; set; }
        #endregion Commands

        public Document Folder
        {
            get => _folder;
            set
            {
                Set(ref _folder, value);
                // CanCreateDocumentHere depends on Folder, so bindings must be told it changed
                // too.
                OnPropertyChanged(nameof(CanCreateDocumentHere));
            }
        }

        public List<DocumentNavigation> DocumentNavigationList
        {
            get => _documentNavigationList;
            set
            {
                Set(ref _documentNavigationList, value);
            }
        }

        /// <summary>
        /// False at the root and inside either pseudo-folder.
        /// </summary>
        public bool CanCreateDocumentHere => (Folder != null && !Folder.IsActionFolder && !Folder.IsCommentFolder);

        public ObservableCollection<Document> Documents
        {
            get => _documents;
            set
            {
                Set(ref _documents, value);
            }
        }

        public DocumentsVM()
        {
            RefreshCommand = new Command(() => Refresh());
            CreateConfirmCommand = new Command<Document>((documentCreated) =>AddDocumentToList(documentCreated));
            SubscribeDoneCommand = new Command<Document>((documentSubscribed) => SetDocumentSubscribe(documentSubscribed));
            DeleteDoneCommand = new Command<Document>((documentDeleted) => RemoveDocument(documentDeleted));
            UpdateParentFolder = new Command<Document>((document) => SetDocument(document));
        }

        /// <summary>
        /// Uses IsRefreshing for pull-to-refresh; LoadDocuments itself also toggles IsLoading.
        /// </summary>
        public async void Refresh()
        {
            IsRefreshing = true;
            await LoadDocuments();
            IsRefreshing = false;
        }

        public async Task LoadDocuments()
        {
            IsLoading = true;
            var documents = new List<Document>();
            // -1 is the folder ID sent for the root listing.
            int folderID = -1; 
            bool isActionFolder = false;
            bool isCommentFolder = false;
            if(Folder == null)
            {
                var actionsFolder = new Document(id: -1, isActionFolder: true, isCommentFolder: false);
                var commentsFolder = new Document(id: -2, isActionFolder: false, isCommentFolder: true);
                documents.Add(actionsFolder);
                documents.Add(commentsFolder);
            }
            else
            {
                folderID = Folder.VM.ID;
                isActionFolder = Folder.IsActionFolder;
                isCommentFolder = Folder.IsCommentFolder;
            }
            // The service returns the full list in one call.
            var docsFromWS = await DocumentService.GetDocumentsOf(Area, folderID, isActionsFolder: isActionFolder, isCommentsFolder: isCommentFolder);
            // A null result leaves only the pseudo-folders at the root, or an empty list inside a
            // folder.
            if(docsFromWS is not null)
            {
                documents.AddRange(docsFromWS);
            }
            // A new collection replaces the old one, so bindings pick up the whole list at once.
            Documents = new(documents);
            IsLoading = false;
        }

        async void AddDocumentToList(Document documentCreated)
        {
            if (documentCreated == null)
                return;
            var documentList = new List<Document>(Documents);
            documentList.Add(documentCreated);
            // The sort is stable with folders keyed 0 and other items 1, so [FileA, FolderB] plus
            // a new FolderC becomes [FolderB, FolderC, FileA].
            documentList = documentList.OrderBy(d => d.VM.FileType != MobileFileType.Folder ? 1 : 0).ToList();
            Documents = new(documentList);

            // Fetches the folder named by the new document's FolderID so the parent page can
            // refresh its entry.
            var documentFolder = await DocumentService.GetDocument(Area, documentCreated.VM.FolderID);

            if (UpdateParentFolderFromParent.CanExecute(documentFolder))
                UpdateParentFolderFromParent.Execute(documentFolder);
        }

        void SetDocument(Document document)
        {
            if (document == null)
                return;
            
            // Matches by VM.ID, first hit; assigning through the indexer swaps the item in place
            // instead of rebuilding the list.
            var docFromList = Documents.Where(d => d.VM.ID == document.VM.ID).FirstOrDefault();
            var index = Documents.ToList().IndexOf(docFromList);
            Documents[index] = document;
        }

        void SetDocumentSubscribe(Document documentSubscribed)
        {
            // Same in-place replacement by ID as SetDocument.
            var docFromList = Documents.Where(d => d.VM.ID == documentSubscribed.VM.ID).FirstOrDefault();
            var index = Documents.ToList().IndexOf(docFromList);
            Documents[index] = documentSubscribed;
        }

        async void RemoveDocument(Document documentDeleted)
        {
            // The stored instance is removed because the incoming object may be another instance
            // with the same ID.
            var docFromList = Documents.Where(d => d.VM.ID == documentDeleted.VM.ID).FirstOrDefault();

            Documents.Remove(docFromList);
            // Pseudo-folders have no parent entry to refresh, nor has the root page a parent listing.
            if(documentDeleted.IsInCommentFolder || documentDeleted.IsInActionFolder || UpdateParentFolderFromParent == null)
                return;
            
            // This page's folder, which is the item's own folder or one it is pinned into.
            var parentFolder = await DocumentService.GetDocument(Area, Folder.VM.ID);

            if (UpdateParentFolderFromParent.CanExecute(parentFolder))
                UpdateParentFolderFromParent.Execute(parentFolder);
        }
    }

    /// <summary>
    /// One entry in the folder navigation trail; Name notifies on change so a displayed label
    /// updates.
    /// </summary>
    public class DocumentNavigation : Logic.BaseNotifyPropertyChanged
    {
        string _name;
        public string Name
        {
            get => _name;
            set
            {
                Set(ref _name, value);
            }
        }
        public ICommand CallbackCommand { get; set; }

        public DocumentNavigation(string name, ICommand callback)
        {
            Name = name;
            CallbackCommand = callback;
        }
    }
}
