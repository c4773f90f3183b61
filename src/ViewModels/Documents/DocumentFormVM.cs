/*
 * Backs a document-creation form. Init builds a fresh DocumentForm for the target folder and fills
 * its folder picker, grouped by area, from the document service. The media, folder and link
 * commands append entries to DocumentForm.MediaInfoList, recompute storage use from the whole list
 * and re-run CanCreateCallback so the form can update whether creation is allowed. Publish then
 * queues one upload treatment per entry and hands each the owner-assigned CreateCallbackCommand.
 */
using RenveTec.Logic;
using RenveTec.Logic.EntityCreation;
using RenveTec.Logic.Grouping;
using RenveTec.Logic.Services;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Media.Helpers;
using RenveTec.Models;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Documents
{
    public class DocumentFormVM : BaseVM
    {
        #region Private
        DocumentService DocumentService = new DocumentService();
        DocumentForm            _documentForm;
        bool                    _isMediaLoading;
        #endregion Private
        #region Public
        public ICommand                   CreateCallbackCommand    { get; set; }
        public DocumentForm DocumentForm
        {
            get => _documentForm;
            set => Set(ref _documentForm, value);
        }
        #endregion Public

        #region Commands
        public ICommand                   TakeMediaCommand         { get; private set; }
        public ICommand                   AddFolderCommand         { get; private set; }
        public ICommand                   AddLinkCommand           { get; private set; }
        public ICommand                   ShowMediaCommand         { get; private set; }
        public ICommand                   DeleteMediaCommand       { get; private set; }
        public ICommand                   SetFileNameEditEnable    { get; private set; }
        public ICommand                   CancelFileNameEditEnable { get; private set; }
        #endregion Commands
        public bool IsMediaLoading
        {
            get => _isMediaLoading;
            set
            {
                Set(ref _isMediaLoading, value);
            }
        }
        public string Title => TranslateManager.GetString("CreateDocument");
        public DocumentFormVM()
        {
            TakeMediaCommand = new Command(() => TakeMedia());
            AddFolderCommand = new Command(() => AddFolder());
            AddLinkCommand = new Command(() => AddLink());
            ShowMediaCommand = new Command<MediaInfo>((mediaInfo) => MediaBrowse.Open(mediaInfo, null));
            // Ignores a missing form or item; otherwise removes the entry by ID and re-evaluates
            // whether the form can be created.
            DeleteMediaCommand = new Command<MediaInfo>((mediaInfo) => { if (DocumentForm != null && mediaInfo != null) { DocumentForm.RemoveAndDeleteMediaFile(mediaInfo.ID); DocumentForm.CanCreateCallback?.Invoke(); } });
            // Toggles the item's edit state each time it is invoked.
            SetFileNameEditEnable = new Command<MediaInfo>((mediaInfo) => { mediaInfo.SetFileNameEditable(!mediaInfo.NameEditEnable); });
            CancelFileNameEditEnable = new Command<MediaInfo>((mediaInfo) => { mediaInfo.CancelFileNameEditable(); });
        }
        
        /// <summary>
        /// Replaces DocumentForm outright, so anything attached to a previous form is dropped;
        /// IsLoading covers the whole fetch.
        /// </summary>
        public async void Init(int folderID)
        {
            IsLoading = true;
            DocumentForm = new DocumentForm(folderID);

            var folders = await DocumentService.GetFolderTree(Area);

            // Groups are created on the first folder of each area, in order of first appearance,
            // which keeps AreaName unique and lets Single below find exactly one; areas A, B, A
            // give group A with two items and group B with one.
            foreach (MobileDocumentPinVM folder in folders)
            {
                string nameOfGroup = folder.AreaName;
                if (!DocumentForm.FolderByAreaGroup.Any(f => f.AreaName == nameOfGroup))
                {
                    DocumentForm.FolderByAreaGroup.Add(new FolderByAreaGroup(nameOfGroup));
                }

                // A null translation falls back to the folder's own name.
                folder.Name = TranslateManager.GetString(folder.Name) is null ? folder.Name : TranslateManager.GetString(folder.Name);
                var selectedItem = new SelectedItemObject<MobileDocumentPinVM>(folder, Color.Black, Color.White, null);
                DocumentForm.FolderByAreaGroup.Single(f => f.AreaName == nameOfGroup).Add(selectedItem);
            }

            IsLoading = false;
        }
        
        /// <summary>
        /// If the picker returns null, nothing is added, but the creation callback still runs and
        /// the loading flag is cleared.
        /// </summary>
        async void TakeMedia()
        {
            IsMediaLoading = true;
            var attachedMedias = await MediaBrowse.StartProcess();
            if (attachedMedias != null)
            {
                foreach (MediaInfo media in attachedMedias)
                {
                    DocumentForm.MediaInfoList.Add(media);
                }
                // Storage is recomputed from a new collection built from the full list after all
                // additions.
                DocumentForm.StorageChecking.UpdateStorage(new(DocumentForm.MediaInfoList));
            }
            DocumentForm.CanCreateCallback?.Invoke();
            IsMediaLoading = false;
        }

        public void AddFolder()
        {
            // Folder and link entries are created without a source media.
            MediaInfo media = new(MobileFileType.Folder, MediaFrom.None);
            DocumentForm.MediaInfoList.Add(media);
            DocumentForm.StorageChecking.UpdateStorage(new(DocumentForm.MediaInfoList));
            DocumentForm.CanCreateCallback?.Invoke();
        }
        public void AddLink()
        {
            MediaInfo media = new(MobileFileType.Link, MediaFrom.None);
            DocumentForm.MediaInfoList.Add(media);
            DocumentForm.StorageChecking.UpdateStorage(new(DocumentForm.MediaInfoList));
            DocumentForm.CanCreateCallback?.Invoke();
        }

        /// <summary>
        /// Keeps the current target folder and rebuilds the form and folder list from scratch.
        /// </summary>
        public void ResetCreation()
        {
            int folderID = DocumentForm.FolderID;
            Init(folderID);
        }

        public void Publish()
        {
            // Nothing is queued while the form reports it cannot be created.
            if (DocumentForm.CanCreate)
            {
                foreach (MediaInfo media in DocumentForm.MediaInfoList)
                {
                    // The label is the translated "Upload" word, the entry name and the file
                    // extension; a name "report" with file "x.pdf" gives "… report.pdf", and a
                    // null Media adds no extension.
                    DocumentUploadTreatment treatment = new(TranslateManager.GetString("Upload") + " " + media.Name + Path.GetExtension(media.Media?.FileName), Area, media, DocumentForm.FolderID, DocumentForm.GetPinnedFolders(), CreateCallbackCommand);
                    // Each treatment is marked ready before it enters the queue.
                    treatment.Logic.Ready();
                    TreatmentQueueVM.AddTreatment(treatment);
                }
            }
        }
    }
}
