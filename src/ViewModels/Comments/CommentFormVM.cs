/*
 * Backs the comment create and edit form. It holds the CommentForm with its attached media, the
 * documents linked to an edited comment, and speech-to-text input for the content. Publish queues
 * background treatments: one upload per media file, held back at first, and one treatment that
 * saves the comment. Once the comment's ID is known, that treatment readies the uploads with it
 * and passes the comment to FormCallbackCommand.
 */
using RenveTec.Logic.EntityCreation;
using RenveTec.Helpers;
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTec.Logic.Services;
using RenveTec.Media.Helpers;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Comments
{
    public class CommentFormVM : BaseVM
    {
        CommentForm _commentForm = new CommentForm();

        protected CommentService CommentService = new CommentService();
        protected DocumentService DocumentService = new DocumentService();
        /// <summary>
        /// Filled only by Init when editing an existing comment. Replacing the collection also
        /// raises HasLinkedDocument.
        /// </summary>
        private ObservableCollection<Document> _LinkedDocuments = new ObservableCollection<Document>();

        public ICommand FormCallbackCommand { get; set; }
        public ICommand TakeMediaCommand { get; private set; }
        public ICommand ShowMediaCommand { get; private set; }
        public ICommand DeleteMediaCommand { get; private set; }
        public ICommand SetFileNameEditEnable { get; private set; }
        public ICommand CancelFileNameEditEnable { get; private set; }
        private TreatmentType _treatmentType;

        public ICommand DownloadLinkedDocumentCommand { get; private set; }
        public ICommand ManageLinkedDocumentCommand { get; private set; }
        /// <summary>
        /// IsCreate and Title are derived from TreatmentType, so the setter raises their change notices by hand.
        /// </summary>
        public TreatmentType TreatmentType { get => _treatmentType; set { Set(ref _treatmentType, value); OnPropertyChanged(nameof(IsCreate)); OnPropertyChanged(nameof(Title)); } }
        public bool IsCreate => TreatmentType == TreatmentType.Create;
        public string Title => TreatmentType == TreatmentType.Create ? TranslateManager.GetString("CreateComment") : TranslateManager.GetString("EditComment");
        public CommentForm CommentForm { get => _commentForm; set => Set(ref _commentForm, value); }
        public ObservableCollection<Document> LinkedDocuments { get => _LinkedDocuments; set { Set(ref _LinkedDocuments, value); OnPropertyChanged(nameof(HasLinkedDocument)); } }
        public bool HasLinkedDocument => LinkedDocuments.Count > 0;

        private bool _speechToggleRunning;

        public bool SpeechToggleRunning { get => _speechToggleRunning; set => Set(ref _speechToggleRunning, value); }

        public CommentFormVM()
        {
            TakeMediaCommand = new Command(() => { TakeMedia(); });
            ShowMediaCommand = new Command<MediaInfo>((mediaInfo) => { MediaBrowse.Open(mediaInfo); });
            // Removes the media both from the form and from storage, through the form's own
            // method. Null form or null media is ignored.
            DeleteMediaCommand = new Command<MediaInfo>((mediaInfo) => { if (CommentForm != null && mediaInfo != null) { CommentForm.RemoveAndDeleteMediaFile(mediaInfo.ID); } });
            // The same command switches editing of a file name on and off.
            SetFileNameEditEnable = new Command<MediaInfo>((mediaInfo) => { mediaInfo.SetFileNameEditable(!mediaInfo.NameEditEnable); });
            CancelFileNameEditEnable = new Command<MediaInfo>((mediaInfo) => { mediaInfo.CancelFileNameEditable(); });
            // The download is queued first and then marked ready, so it appears in the queue
            // before it runs.
            DownloadLinkedDocumentCommand = new Command<Document>((document) =>
            {
                var downloadTreatment = new DocumentDownloadTreatment($"{TranslateManager.GetString("Downloading")} {document.VM.Name}", Area, document);
                TreatmentQueueVM.AddTreatment(downloadTreatment);
                downloadTreatment.Logic.Ready();
            });
            ManageLinkedDocumentCommand = new Command<Document>((document) =>
            {
                // The navigation info carries whether the document sits in a comment or action
                // folder, so the target scope can be resolved.
                var scopeInfo = new NavigateToScopeInfo(RenveTecCommon.Enum.MobileNotificationOrigin.Document, document.VM.AreaID, document.VM.ID, false, document.IsInCommentFolder, document.IsInActionFolder);
                GlobalUserVM.Instance.NavigateToScope(scopeInfo);
            });
        }

        /// <summary>
        /// Async void: the form values are set at once, and the linked documents arrive later. For
        /// a new comment (null) no documents are fetched.
        /// </summary>
        public async void Init(Comment commentToEdit)
        {
            CommentForm.SetValues(commentToEdit);
            if (commentToEdit != null)
            {
                var documents = await DocumentService.GetDocumentsOf(Area, -1, commentID: commentToEdit.VM.ID);
                LinkedDocuments = new ObservableCollection<Document>(documents);
            }
        }
        /// <summary>
        /// Only the form is replaced. LinkedDocuments and TreatmentType keep their current values.
        /// </summary>
        public void ResetCreation()
        {
            CommentForm = new CommentForm();
        }

        /// <summary>
        /// On Android the awaited result is the final text. On iOS text arrives through the "_part"
        /// and "_end" messages, and the awaited value is not used.
        /// </summary>
        public async Task SpeechToggledAsync()
        {

            string identifier = "comment";
            var contentWithSpeech = await WaitForSpeechToText(identifier);
            if (Device.RuntimePlatform == Device.Android)
            {
                // An empty transcription clears the content, so no placeholder passes for a comment.
                CommentForm.Content = string.IsNullOrEmpty(contentWithSpeech) ? "" : contentWithSpeech;
                SpeechToggleRunning = false;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // Each partial result replaces the content outright, so the latest part must carry
                // the full text so far. The previous toggle's handlers go first.
                MessagingCenter.Unsubscribe<RenveTec.Helpers.ISpeechToText, string>(this, identifier + "_part");
                MessagingCenter.Unsubscribe<RenveTec.Helpers.ISpeechToText>(this, identifier + "_end");
                MessagingCenter.Subscribe<RenveTec.Helpers.ISpeechToText, string>(this, identifier + "_part", (sender, args) => { CommentForm.Content = args; });
                MessagingCenter.Subscribe<RenveTec.Helpers.ISpeechToText>(this,identifier+ "_end", (sender) => { SpeechToggleRunning = false; });
            }
        }


        /// <summary>
        /// Resolves the platform speech service through DependencyService and forwards the
        /// identifier that names its messages.
        /// </summary>
        private async Task<string> WaitForSpeechToText(string identifier)
        {
            return await DependencyService.Get<RenveTec.Helpers.ISpeechToText>().SpeechToTextAsync(identifier);
        }

        /// <summary>
        /// A null result from the media picker adds nothing. IsLoading still resets.
        /// </summary>
        private async void TakeMedia()
        {
            IsLoading = true;

            var medias = await MediaBrowse.StartProcess();
            if (medias != null)
            {
                foreach (var mediaInfo in medias)
                {
                    CommentForm.MediaInfoList.Add(mediaInfo);
                }
                // Storage is recomputed from a copy of the full list after all new media are
                // added, not once per file.
                CommentForm.StorageChecking.UpdateStorage(new(CommentForm.MediaInfoList));
            }

            IsLoading = false;
        }

        public void SetContent(string content)
        {
            CommentForm.Content = content;
        }

        /// <summary>
        /// Nothing is queued if the form can't be submitted.
        /// </summary>
        public void Publish()
        {
            if (!CommentForm.CanCreateComment)
            { return; }

            // The upload treatments are queued now but not marked ready. They wait until the
            // comment exists and their CommentID is set.
            List<DocumentUploadTreatment> mediaTreatments = new();
            foreach (var mediaInfo in CommentForm.MediaInfoList)
            {
                // The label is the translated "Upload" word, the media name and the file's
                // extension, for example name "photo" with file "x.jpg" gives "photo.jpg". With no
                // media, Path.GetExtension(null) yields null and prints as nothing.
                var mediaUploadTreatment = new DocumentUploadTreatment($"{TranslateManager.GetString("Upload")} {mediaInfo.Name}{Path.GetExtension(mediaInfo.Media?.FileName)}", Area, mediaInfo);
                mediaTreatments.Add(mediaUploadTreatment);
                TreatmentQueueVM.AddTreatment(mediaUploadTreatment);
            }

            var treatmentDescription = TreatmentType == TreatmentType.Create ? TranslateManager.GetString("CreateComment") : TranslateManager.GetString("EditComment");

            // Runs when the queue executes the treatment. It reads CommentForm and TreatmentType
            // at that moment, not when Publish was called.
            async Task<NavigateToScopeInfo> treatmentFunc(bool param)
            {
                var commentVM = CommentForm.ConvertToMobileVM();
                HttpResponseConverted<int?> response;

                if (TreatmentType == TreatmentType.Create)
                {
                    response = await CommentService.CreateComment(Area, commentVM);
                }
                else
                {
                    response = await CommentService.UpdateComment(Area, commentVM);
                }
                // On a failed save, or a null comment on refetch, the upload treatments are never
                // marked ready and no callback runs.
                if (response != null && response.Status == HttpStatusCode.OK)
                {
                    int commentID = response.DeserializedContent.Value;
                    var comment = await CommentService.GetComment(Area, commentID);
                    if (comment == null) { return null; }

                    foreach (var mediaTreatment in mediaTreatments)
                    {
                        mediaTreatment.CommentID = comment.VM.ID;
                        mediaTreatment.Logic.Ready();
                    }
                    // The callback gets the comment fetched from the server, not the local form.
                    // The comments list uses it to add or replace the entry.
                    if (FormCallbackCommand.CanExecute(comment))
                    {
                        FormCallbackCommand.Execute(comment);
                    }
                    // The returned scope points to the saved comment, so the treatment result can
                    // lead back to it.
                    return new NavigateToScopeInfo(RenveTecCommon.Enum.MobileNotificationOrigin.CommentReply, comment.VM.AreaID, comment.VM.ID);
                }
                return null;
            }

            // Unlike the uploads, this treatment is marked ready before it is queued.
            var commentTreatment = new EntityTreatment(treatmentDescription, Area, treatmentFunc);
            commentTreatment.Logic.Ready();
            TreatmentQueueVM.AddTreatment(commentTreatment);
        }
    }
}
