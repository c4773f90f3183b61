/*
 * Runs the actions offered for one Document the owner assigns: subscribe, download and delete.
 * Subscribe and Delete call the document service and, only on an OK response, report the result to
 * the owner through SubscribeDoneCommand or DeleteDoneCommand, which the owner sets together with
 * Document before any action runs. Download just queues a treatment.
 */
using RenveTec.Logic.EntityCreation;
using RenveTec.Logic.Services;
using RenveTec.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using System;
using System.Net;
using System.Text;
using System.Windows.Input;
using RenveTecCommon.Enum;

namespace RenveTec.ViewModels.Documents
{
    public class DocumentToolsVM : BaseVM
    {
        #region Private
        DocumentService DocumentService = new();
        ICommand        _redirectCommand;
        ICommand        _deleteCommand;
        Document        _document;
        #endregion Private
        #region Public
        #endregion Public
        #region Commands
        public ICommand SubscribeCommand { get; private set; }
        public ICommand SubscribeDoneCommand { get; set; }
        public ICommand RedirectCommand
        {
            get => _redirectCommand;
            set
            {
                Set(ref _redirectCommand, value);
            }
        }
        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                Set(ref _deleteCommand, value);
            }
        }
        public ICommand DeleteDoneCommand { get; set; }
        #endregion Commands

        public Document Document
        {
            get => _document;
            set => Set(ref _document, value);
        }

        public DocumentToolsVM()
        {
            SubscribeCommand = new Command(() => Subscribe());
        }

        public async void Subscribe()
        {
            // The response carries an optional document ID; when present, that document is
            // fetched, replaces Document and is passed to the owner. A non-OK status or an absent
            // ID leaves everything unchanged.
            var response = await DocumentService.SubscribeToDocument(Area, Document.VM.ID);
            if(response.Status == HttpStatusCode.OK)
            {
                if(response.DeserializedContent.HasValue)
                {
                    var id = response.DeserializedContent.Value;
                    var document = await DocumentService.GetDocument(Area, id);
                    Document = document;
                    if(SubscribeDoneCommand.CanExecute(document))
                    {
                        SubscribeDoneCommand.Execute(document);
                    }
                }
            }
        }
        
        public void DownloadDocument()
        {
            // The label is the translated "Downloading" word followed by the document name.
            DocumentDownloadTreatment treatment = new(TranslateManager.GetString("Downloading") + " " + Document.VM.Name, Area, Document);
            // Here the treatment is queued before it is marked ready.
            TreatmentQueueVM.AddTreatment(treatment);
            treatment.Logic.Ready();
        }

        public async void Delete(MobileDeleteMode deleteMode)
        {
            var response = await DocumentService.DeleteDocument(Area, Document.VM.ID, deleteMode);
            // Both an OK status and a true result from the service are needed; the owner is
            // notified first and the popup is closed after.
            if(response.Status == HttpStatusCode.OK && response.DeserializedContent)
            {
                if(DeleteDoneCommand.CanExecute(Document))
                {
                    DeleteDoneCommand.Execute(Document);
                }
                Constants.ClosePopup();
            }
        }
    }
}
