/*
 * Runs queued background jobs one at a time and keeps the user's pending-job count current. A
 * non-repeating 2-second timer calls Refresh, which on the main thread writes the number of jobs
 * that are neither Done nor Failed to GlobalUserVM.TreatmentNumber and calls Work. Work starts the
 * first Ready job only when none is OnGoing, and dispatches on the job's type to upload, download
 * or entity handling. On success it stores a callback that ToggleTreatmentCommand later runs to
 * navigate to the result. The retry and remove commands let the view put a job back to Ready or
 * drop it.
 */
namespace RenveTec.ViewModels
{
    using RenveTec.Logic;
    using RenveTec.Models;
    using RenveTecCommon.Enum;
    using RenveTecCommon.Models;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Timers;
    using System.Windows.Input;
    using Xamarin.Forms;
    using ViewModels.GlobalUser;
    using Helpers;
    using RenveTec.Logic.Services;
    using RenveTec.Logic.Enum;
    using Media.Helpers;

    public class TreatmentQueueVM : BaseVM
    {
        public ObservableCollection<Treatment> Queue { get; set; } = new ObservableCollection<Treatment>();

        /// <summary>
        /// Fires once per Start because AutoReset is false, and Refresh starts it again.
        /// </summary>
        Timer TreatmentTimer;

        public ICommand RetryCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }
        public ICommand ToggleTreatmentCommand { get; private set; }

        private DocumentService DocumentService = new DocumentService();

        public TreatmentQueueVM()
        {
            // Work sets this callback only when a job succeeds; while none is set, the
            // null-conditional call does nothing.
            this.ToggleTreatmentCommand = new Command<Treatment>(treatment => {
                treatment.Logic.NotificationToggledCallback?.Invoke(null, null);
            });

            // A job set back to Ready is picked up by a later Work call; for uploads,
            // ReturnedDocumentIDForRetry decides whether the document is created again.
            this.RetryCommand = new Command<Treatment>(treatment => {
                treatment.Logic.Status = TreatmentStatus.Ready;
            });

            this.RemoveCommand = new Command<Treatment>(treatment => {
                this.Queue.Remove(treatment);
            });

            TreatmentTimer = new Timer(2000);
            TreatmentTimer.Elapsed += new ElapsedEventHandler(this.Refresh);
            TreatmentTimer.AutoReset = false;
            TreatmentTimer.Enabled = true;
        }

        private void Refresh(object source, ElapsedEventArgs e)
        {
            // A sign-in makes a new queue; this one then stops instead of resetting the badge.
            if (GlobalUserVM.Instance.TreatmentQueueVMInstance != this)
                return;
            // The badge, the queue and the lists the jobs update belong to the main thread, so the
            // tick's work runs there; Work is not awaited.
            Device.BeginInvokeOnMainThread(() =>
            {
                // Example: one OnGoing, two Ready and one Done job give a count of 3.
                GlobalUserVM.Instance.TreatmentNumber = this.Queue.Where(t => t.Logic.Status != TreatmentStatus.Done && t.Logic.Status != TreatmentStatus.Failed).Count();
                this.Work();
            });

            // The restart happens once the main-thread work is queued, not once it finishes, so
            // the next tick comes about 2 s later even if an upload is still running; the OnGoing
            // check in Work covers that case.
            TreatmentTimer.Start();
        }

        public void AddTreatment(Treatment treatment)
        {
            // Inserting at index 0 puts the newest job first, so when several are Ready, Work
            // starts the one added most recently.
            Device.BeginInvokeOnMainThread(() => this.Queue.Insert(0, treatment));
        }

        /// <summary>
        /// Being async void, callers cannot await this method or catch its exceptions; it handles
        /// at most one job per call and returns once that job's case ends, whether it failed or
        /// succeeded.
        /// </summary>
        public async void Work()
        {
            // This check keeps jobs from running side by side across ticks, as long as a running
            // job keeps the OnGoing status.
            if (!this.Queue.Any(q => q.Logic.Status == TreatmentStatus.OnGoing))
            {
                Treatment treatment = this.Queue.Where(q => q.Logic.Status == TreatmentStatus.Ready).FirstOrDefault();
                if(treatment != null)
                {
                    treatment.Logic.OnGoing();

                    switch(treatment)
                    {
                        case DocumentUploadTreatment documentUploadTreatment:

                            // A value here means an earlier run already created and fetched the
                            // document, so only the fetch and the upload are repeated.
                            int? returnedDocumentID = documentUploadTreatment.ReturnedDocumentIDForRetry;
                            if (!returnedDocumentID.HasValue)
                            {
                                MobileDocumentVM returnedDocumentVM = await documentUploadTreatment.MediaInfo.ConvertToDocumentVM(documentUploadTreatment.CommentID, documentUploadTreatment.ActionID, documentUploadTreatment.FolderID);

                                HttpResponseConverted<int?> createResult = await DocumentService.CreateDocument(treatment.Area, returnedDocumentVM, documentUploadTreatment.PinnedFolderIDs);
                                // A null response or any status other than 200 fails the job; no
                                // ID has been stored yet, so a retry creates the document anew.
                                if(createResult == null || createResult.Status != System.Net.HttpStatusCode.OK)
                                {
                                    treatment.Logic.Error($"{createResult?.Error} {createResult?.Status}");
                                    break;
                                }

                                // A successful response with a null ID becomes -1, and that value
                                // is passed on to GetDocument.
                                returnedDocumentID = createResult.DeserializedContent ?? -1;
                            }

                            // Refresh document, for the case where the progress failed and the user wants to retry
                            Models.Document returnedDocument = await DocumentService.GetDocument(treatment.Area, returnedDocumentID.Value);
                            if (returnedDocument == null)
                            {
                                treatment.Logic.Error("Not found");
                                break;
                            }

                            // The ID is stored before the upload, so a failed upload is retried
                            // against this same document.
                            documentUploadTreatment.ReturnedDocumentIDForRetry = returnedDocument.VM.ID;

                            // With no media there is nothing to send, and the job succeeds as soon
                            // as the document exists.
                            if (documentUploadTreatment.MediaInfo.Media != null)
                            {
                                // The file is uploaded under the server's name for the document
                                // minus its extension, e.g. "report.pdf" gives "report".
                                documentUploadTreatment.MediaInfo.Name = Path.GetFileNameWithoutExtension(returnedDocument.VM.Name);

                                HttpResponseConverted<bool?> uploadResult = await DocumentService.UploadDocument(treatment.Area, documentUploadTreatment.MediaInfo, treatment.Logic.ProgressByCallback);
                                if (uploadResult == null || uploadResult.Status != System.Net.HttpStatusCode.OK)
                                {
                                    treatment.Logic.Error($"{uploadResult?.Error} {uploadResult?.Status}");
                                    break;
                                }
                            }

                            treatment.Logic.Success();
                            // The comment and action flags depend on which IDs were set, so
                            // navigation opens the document in that context; returnedDocument is
                            // captured from this run.
                            treatment.Logic.NotificationToggledCallback = (object sender, EventArgs e) =>
                            {
                                bool isComment = documentUploadTreatment.CommentID != null;
                                bool isInAction = documentUploadTreatment.ActionID != null;

                                NavigateToScopeInfo scopeInfo = new NavigateToScopeInfo(MobileNotificationOrigin.Document, treatment.Area.VM.ID, returnedDocument.VM.ID, false, isComment, isInAction);
                                GlobalUserVM.Instance.NavigateToScope(scopeInfo);
                            };
                            // Hands the fetched document to the caller's command, if one was
                            // given.
                            documentUploadTreatment.DocumentResultCommand?.Execute(returnedDocument);
                            break;
                        case DocumentDownloadTreatment documentDownloadTreatment:

                            string filePath = await MediaBrowse.DownloadAndOpen(documentDownloadTreatment.Document, treatment.Logic.ProgressByCallback);

                            if(filePath == null)
                            {
                                treatment.Logic.Error("Can't retrieve document");
                                break;
                            }

                            treatment.Logic.Success();
                            // Toggling later navigates to the document, then opens the downloaded
                            // file from the saved path.
                            treatment.Logic.NotificationToggledCallback = (object sender, EventArgs e) =>
                            {
                                NavigateToScopeInfo scopeInfo = new NavigateToScopeInfo(MobileNotificationOrigin.Document, treatment.Area.VM.ID, documentDownloadTreatment.Document.VM.ID, false, documentDownloadTreatment.Document.IsInCommentFolder, documentDownloadTreatment.Document.IsInActionFolder);
                                GlobalUserVM.Instance.NavigateToScope(scopeInfo);

                                MediaBrowse.Open(null, filePath);
                            };
                            break;
                        case EntityTreatment entityTreatment:
                            // The callback does the entity work, and a null scope signals failure.
                            NavigateToScopeInfo scopeInfo = await entityTreatment.EntityCallback(true);

                            if (scopeInfo == null)
                            {
                                treatment.Logic.Error("Error");
                                break;
                            }

                            treatment.Logic.Success();
                            treatment.Logic.NotificationToggledCallback = (object sender, EventArgs e) =>
                            {
                                GlobalUserVM.Instance.NavigateToScope(scopeInfo);
                            };
                            break;
                    }

                    return;
                }
            }
        }
    }
}
