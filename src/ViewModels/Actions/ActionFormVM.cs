/*
 * View model for the form that creates or edits an action. Init calls Load, which builds a new
 * ActionForm from the area's localisations, managers and statuses, loads linked documents when
 * editing and lists the pinned sub-area tree; in edit mode Init then fills in the action's values.
 * ChoiceListChange builds a pick list tied to one of the form's selections, speech-to-text writes
 * into its text fields, and the media commands change its media list. Publish queues one upload
 * per media and a save step; the uploads are readied only after the save returns the action's ID.
 */
using RenveTec.Logic.EntityCreation;
using RenveTec.Helpers;
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Logic.Services;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.UI.Views;
using RenveTec.Media.Helpers;

namespace RenveTec.ViewModels.Actions
{
    public class ActionFormVM : BaseVM
    {
        /// <summary>
        /// The pick list currently shown. ChoiceListChange replaces it as a whole instead of
        /// changing its items.
        /// </summary>
        public ObjectSelection<string> CurrentChoiceList { get; set; } = new();

        /// <summary>
        /// Run with the saved PCSAction after a successful publish. CanExecute is called without a
        /// null check, so this must be set before a save completes.
        /// </summary>
        public ICommand FormCallbackCommand { get; set; }
        /// <summary>
        /// Run after Init in create mode only; it too must be set before Init finishes.
        /// </summary>
        public ICommand InitDoneCallbackCommand { get; set; }
        public ICommand TakeMediaCommand { get; private set; }
        public ICommand ShowMediaCommand { get; private set; }
        public ICommand DeleteMediaCommand { get; private set; }
        public ICommand SetFileNameEditEnable { get; private set; }
        public ICommand CancelFileNameEditEnable { get; private set; }
        public ICommand DownloadLinkedDocumentCommand { get; private set; }
        public ICommand ManageLinkedDocumentCommand { get; private set; }

        private TreatmentType _treatmentType;
        public TreatmentType TreatmentType
        {
            get => _treatmentType;
            set
            {
                // IsCreate, IsEdit and Title are computed from this value, so their change notices
                // are raised here as well.
                Set(ref _treatmentType, value);
                OnPropertyChanged("IsCreate");
                OnPropertyChanged("IsEdit");
                OnPropertyChanged("Title");
            }
        }

        public bool IsCreate => TreatmentType == TreatmentType.Create;

        public bool IsEdit => TreatmentType == TreatmentType.Edit;

        public string Title
        {
            // Any value other than Create, not only Edit, shows the edit title.
            get => TreatmentType != TreatmentType.Create ? TranslateManager.GetString("EditAction") : TranslateManager.GetString("CreateAction");
        }

        public ActionForm _actionForm;
        /// <summary>
        /// Replaced by Load and ResetCreation. The commands read this property when they run, so
        /// they act on the current form.
        /// </summary>
        public ActionForm ActionForm
        {
            get => _actionForm;
            set
            {
                Set(ref _actionForm, value);
            }
        }

        private ObservableCollection<Document> _linkedDocuments = new();
        public ObservableCollection<Document> LinkedDocuments
        {
            get => _linkedDocuments;
            set
            {
                // HasLinkedDocument is computed, and only this setter announces its change; adding
                // to the existing collection does not.
                Set(ref _linkedDocuments, value);
                OnPropertyChanged("HasLinkedDocument");
            }
        }

        public bool HasLinkedDocument { get => LinkedDocuments.Count > 0; }

        private bool _speechToggleRunning;
        /// <summary>
        /// Cleared when speech-to-text is done: on Android after the result arrives, on iOS when
        /// the end message is received.
        /// </summary>
        public bool SpeechToggleRunning
        {
            get => _speechToggleRunning;
            set { Set(ref _speechToggleRunning, value); }
        }

        private bool _isMediaLoading;
        public bool IsMediaLoading
        {
            get => _isMediaLoading;
            set { Set(ref _isMediaLoading, value); }
        }

        /// <summary>
        /// Null at first, so the first ChoiceListChange always builds a list; it is updated only
        /// when a list is actually built.
        /// </summary>
        protected string CurrentChoiceListLabel;

        AreaService AreaService = new();
        ActionService ActionService = new();
        DocumentService DocumentService = new();

        public ActionFormVM() : base()
        {
            TakeMediaCommand = new Command(() =>
            {
                TakeMedia();
            });
            ShowMediaCommand = new Command<MediaInfo>((MediaInfo mediaInfo) =>
            {
                MediaBrowse.Open(mediaInfo);
            });
            DeleteMediaCommand = new Command<MediaInfo>((MediaInfo mediaInfo) =>
            {
                // Does nothing before a form exists or without a media item.
                if (ActionForm != null && mediaInfo != null)
                {
                    ActionForm.RemoveAndDeleteMediaFile(mediaInfo.ID);
                }
            });
            SetFileNameEditEnable = new Command<MediaInfo>((MediaInfo mediaInfo) =>
            {
                // Toggles the edit state of the media's file name.
                mediaInfo.SetFileNameEditable(!mediaInfo.NameEditEnable);
            });
            CancelFileNameEditEnable = new Command<MediaInfo>((MediaInfo mediaInfo) =>
            {
                mediaInfo.CancelFileNameEditable();
            });
            DownloadLinkedDocumentCommand = new Command<Document>((Document document) =>
            {
                // The download is labelled with the document name, queued, and then marked ready.
                DocumentDownloadTreatment treatment = new(TranslateManager.GetString("Downloading") + " " + document.VM.Name, Area, document);
                TreatmentQueueVM.AddTreatment(treatment);
                treatment.Logic.Ready();
            });
            ManageLinkedDocumentCommand = new Command<Document>((Document document) =>
            {
                // Opens the document's own scope, passing its area, ID and the folder flags of the
                // document.
                NavigateToScopeInfo navigateTo = new(MobileNotificationOrigin.Document, document.VM.AreaID, document.VM.ID, false, document.IsInCommentFolder, document.IsInActionFolder);
                GlobalUserVM.Instance.NavigateToScope(navigateTo);
            });
        }

        /// <summary>
        /// async void, so callers cannot await it. IsLoading stays true while the form is built
        /// and, in edit mode, filled with the action's values and the areas it is pinned in.
        /// </summary>
        public async void Init(Expander expander, PCSAction actionToEdit = null)
        {
            IsLoading = true;
            await Load(actionToEdit);

            // The pinned areas are fetched separately and passed to SetValues with the action.
            if (TreatmentType == TreatmentType.Edit && actionToEdit != null)
            {
                List<Area> pinnedIn = await ActionService.GetPinnedAreasOfAction(actionToEdit.VM.ID);
                ActionForm.SetValues(actionToEdit, pinnedIn);
            }

            IsLoading = false;

            if (TreatmentType == TreatmentType.Create && InitDoneCallbackCommand.CanExecute(null))
            {
                InitDoneCallbackCommand.Execute(null);
            }

            // Set only after all awaits, so until then the form's ForceExpanderHeight is null;
            // TakeMedia calls it with ?. for this reason.
            ActionForm.ForceExpanderHeight = new Command(() => {
                expander.ForceUpdateSize();
            });
        }

        /// <summary>
        /// Rebuilds a blank form with fresh choices and statuses. It keeps the pinned sub-areas,
        /// unselected, and the expander resize command of the old form; LinkedDocuments are not touched.
        /// </summary>
        public async void ResetCreation()
        {
            IsLoading = true;
            // Uses the current area, even if the previous form edited an action from another area.
            int userAreaID = Area.VM.ID;
            List<MobileLocalisationVM> localisations = await AreaService.GetLocalisationsOfArea(userAreaID);
            List<MobileManagerVM> managers = await AreaService.GetManagersOfArea(userAreaID);
            await GlobalUserVM.Instance.ActualizeActionStatuses();
            List<MobileActionStatusVM> statuses = GlobalUserVM.Instance.ActionStatuses;
            string applicantDefault = GlobalUserVM.Instance.Info.FullName;

            // The old form is kept so that its pinned entries and resize command can be moved to
            // the new one.
            ActionForm oldForm = ActionForm;
            ActionForm = new ActionForm(applicantDefault, localisations, managers, statuses);
            foreach (var pinned in oldForm.PinnedSubAreas)
            {
                // The same entry objects are reused, so each one is deselected before it is added.
                pinned.Value.SetSelection(false);
                ActionForm.PinnedSubAreas.Add(pinned.Key, pinned.Value);
            }
            ActionForm.ForceExpanderHeight = oldForm.ForceExpanderHeight;
            IsLoading = false;
        }

        /// <summary>
        /// Sets IsMediaLoading while the media picker runs. When media are returned, they are
        /// added, the storage check is run on a copy of the whole list, and the expander is
        /// resized.
        /// </summary>
        private async void TakeMedia()
        {
            IsMediaLoading = true;
            List<MediaInfo> medias = await MediaBrowse.StartProcess();

            // A null result adds nothing, but IsMediaLoading is still cleared.
            if (medias != null)
            {
                foreach (MediaInfo mediaInfo in medias) ActionForm.MediaInfoList.Add(mediaInfo);
                ActionForm.StorageChecking.UpdateStorage(new List<MediaInfo>(ActionForm.MediaInfoList));
                ActionForm.ForceExpanderHeight?.Execute(null);
            }
            IsMediaLoading = false;
        }

        #region Loading
        /// <summary>
        /// Builds a fresh ActionForm. When editing, the choices come from the edited action's own
        /// area; otherwise they come from the current area.
        /// </summary>
        protected async Task Load(PCSAction actionToEdit)
        {
            // Load available values LOCALISATIONS / MANAGER / STATUSES (those of the edited action's own area)
            int userAreaID = actionToEdit?.VM.AreaID ?? Area.VM.ID;
            List<MobileLocalisationVM> localisations = await AreaService.GetLocalisationsOfArea(userAreaID);
            List<MobileManagerVM> managers = await AreaService.GetManagersOfArea(userAreaID);
            await GlobalUserVM.Instance.ActualizeActionStatuses();
            List<MobileActionStatusVM> statuses = GlobalUserVM.Instance.ActionStatuses;
            string applicantDefault = GlobalUserVM.Instance.Info.FullName;

            // Create The form 
            ActionForm = new ActionForm(applicantDefault, localisations, managers, statuses);

            // Load les images et documents
            if (actionToEdit != null)
            {
                // Documents are looked up in the current Area, filtered by the action's ID.
                List<Document> docs = await DocumentService.GetDocumentsOf(Area, actionID: actionToEdit.VM.ID);
                LinkedDocuments = new ObservableCollection<Document>(docs);
            }

            // Load les Pinned Sub Areas.
            Area root = GlobalUserVM.Instance.CurrentArea;
            // Walks the current area's tree depth-first in pre-order with a stack and adds each
            // area with an indent of Level × 20; for example, level 2 gives 40.
            Stack<Area> stack = new();
            stack.Push(root);
            while (stack.Any())
            {
                Area area = stack.Pop();
                ActionForm.PinnedSubAreas.Add(
                    area.VM.ID,
                    new SelectedItemObject<string>(
                        area.VM.Name,
                        Color.Black,
                        Color.White,
                        null,
                        area.Level * 20
                        )
                    );
                if (area.Children != null)
                {
                    // Children are pushed in reverse so they pop in their original order. For a
                    // root with children A and B, B is pushed first and A popped first, so the
                    // order is root, A with its subtree, then B.
                    foreach (Area childArea in Enumerable.Reverse(area.Children))
                    {
                        stack.Push(childArea);
                    }
                }
            }
        }
        #endregion

        #region Choice List Logic
        /// <summary>
        /// Builds a pick list for one of localisation, manager, priority or status. Asking for the
        /// list already shown does nothing. An unknown label leaves the callback null, so nothing
        /// changes.
        /// </summary>
        public virtual void ChoiceListChange(string nextList)
        {
            List<string> itemSource = new();
            string selected = "";
            Action<string> callback = null;
            Action additionnalCallback = null;

            //Si il y'a changement de propriété choisie.
            if (nextList != CurrentChoiceListLabel)
            {
                switch (nextList)
                {
                    case "localisation":
                        {
                            itemSource = ActionForm.LocalisationSelection.Items.Values.Select(v => v.ObjectItem.Name).ToList();
                            selected = ActionForm.LocalisationSelection.Selected?.ObjectItem.Name;
                            callback = (propertySelected) =>
                            {
                                ActionForm.LocalisationSelection.SetSelectedKey(propertySelected);
                            };
                            break;
                        }
                    case "manager":
                        {
                            itemSource = ActionForm.ManagerSelection.Items.Values.Select(v => v.ObjectItem.Name).ToList();
                            selected = ActionForm.ManagerSelection.Selected?.ObjectItem.Name;
                            callback = (propertySelected) =>
                            {
                                ActionForm.ManagerSelection.SetSelectedKey(propertySelected);
                            };
                            break;
                        }
                    case "priority":
                        {
                            // Priorities are listed and matched by their text, not by a Name.
                            itemSource = ActionForm.PrioritySelection.Items.Values.Select(v => v.ObjectItem.ToString()).ToList();
                            selected = ActionForm.PrioritySelection.Selected?.ObjectItem.ToString();
                            callback = (propertySelected) =>
                            {
                                ActionForm.PrioritySelection.SetSelectedKey(propertySelected);
                            };
                            break;
                        }
                    case "status":
                        {
                            // Only statuses marked IsDisplayed are offered.
                            itemSource = ActionForm.StatusSelection.Items.Values.Where(v => v.ObjectItem.IsDisplayed)
                                                       .Select(v => v.ObjectItem.Name).ToList();
                            selected = ActionForm.StatusSelection.Selected?.ObjectItem.Name;
                            callback = (propertySelected) =>
                            {
                                ActionForm.StatusSelection.SetSelectedKey(propertySelected);
                            };
                            // Choosing a status also marks the status as edited by hand.
                            additionnalCallback = () =>
                            {
                                ActionForm.StatusSelection.SetManuallyEdited();
                            };
                            break;
                        }
                }

                // With nothing selected, selected is null; no list is built and the label stays
                // unchanged, so a later call tries again.
                if (itemSource != null && selected != null && callback != null)
                {
                    // The selection callback writes the chosen name back into the matching
                    // selection on the form.
                    CurrentChoiceList = new ObjectSelection<string>(
                        itemSource,
                        "Name",
                        false,
                        selected,
                        (string propertySelected) => { callback(propertySelected); },
                        additionnalCallback
                    );
                    CurrentChoiceListLabel = nextList;
                }
            }
        }

        /// <summary>
        /// Both platforms await the speech result. Android then writes the whole result into the
        /// target field, while iOS only subscribes to the messages that follow. The identifier
        /// "action" makes the message names "action_part" and "action_end".
        /// </summary>
        public async Task SpeechToggledAsync(string toChange)
        {
            string identifier = "action";
            string result = await WaitForSpeechToText(identifier);

            if (Device.RuntimePlatform == Device.Android) //Iphone send subpart as they get speech to text
            {
                // A null or empty result becomes an empty string, which clears the field.
                string text = string.IsNullOrEmpty(result) ? "" : result;
                SetText(toChange, text);
                SpeechToggleRunning = false;
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // The previous toggle's handlers go first, so the text goes only to this field.
                MessagingCenter.Unsubscribe<ISpeechToText, string>(this, identifier + "_part");
                MessagingCenter.Unsubscribe<ISpeechToText>(this, identifier + "_end");
                MessagingCenter.Subscribe<ISpeechToText, string>(this, identifier + "_part", (sender, args) =>
                {
                    // Each partial result replaces the field's text instead of being added to it.
                    SetText(toChange, args);
                });

                MessagingCenter.Subscribe<ISpeechToText>(this, identifier + "_end", (sender) =>
                {
                    SpeechToggleRunning = false;
                });
            }
        }

        /// <summary>
        /// An unknown field name is ignored.
        /// </summary>
        public void SetText(string toChange, string text)
        {
            switch (toChange)
            {
                case "problemDescription":
                    ActionForm.ProblemDescription = text;
                    break;
                case "actionDescription":
                    ActionForm.ActionDescription = text;
                    break;
                case "comment":
                    ActionForm.Comment = text;
                    break;
            }
        }

        async Task<string> WaitForSpeechToText(string identifier)
        {
            return await DependencyService.Get<ISpeechToText>().SpeechToTextAsync(identifier);
        }
        #endregion

        #region Publishing
        /// <summary>
        /// Does nothing unless the form can create an action. Upload treatments are queued first
        /// but not readied, because they need the action's ID, which only exists after the save.
        /// </summary>
        public void Publish()
        {
            if (!ActionForm.CanCreateAction) return;

            List<DocumentUploadTreatment> mediaTreatments = new();
            foreach (MediaInfo mediaInfo in ActionForm.MediaInfoList)
            {
                // The label is the media name plus the file extension; if Media is null,
                // Path.GetExtension returns null and only the name is shown.
                DocumentUploadTreatment treatment = new DocumentUploadTreatment(TranslateManager.GetString("Upload") + " " + mediaInfo.Name + Path.GetExtension(mediaInfo.Media?.FileName), Area, mediaInfo);
                mediaTreatments.Add(treatment);
                TreatmentQueueVM.AddTreatment(treatment);
            }

            string name = TreatmentType == TreatmentType.Create ? TranslateManager.GetString("CreateAction") : TranslateManager.GetString("EditAction");
            // Saves with create or update according to TreatmentType, then fetches the saved
            // action by its returned ID.
            async Task<NavigateToScopeInfo> SaveAction(bool param)
            {
                MobileActionVM actionVM = ActionForm.ConvertToMobileVM();
                HttpResponseConverted<int?> response;
                if (TreatmentType == TreatmentType.Create)
                {
                    response = await ActionService.CreateAction(Area, actionVM, ActionForm.GetPinnedAreas());
                }
                else
                {
                    response = await ActionService.UpdateAction(Area, actionVM, ActionForm.GetPinnedAreas());
                }

                if (response != null && response.Status == HttpStatusCode.OK)
                {
                    int actionID = response.DeserializedContent.Value;
                    PCSAction action = await ActionService.GetAction(Area, actionID);
                    if (action != null)
                    {
                        // Each upload gets the action's ID and only then is readied.
                        foreach (DocumentUploadTreatment treatment in mediaTreatments)
                        {
                            treatment.ActionID = action.VM.ID;
                            treatment.Logic.Ready();
                        }
                        
                        if (FormCallbackCommand.CanExecute(action))
                        {
                            FormCallbackCommand.Execute(action);
                        }

                        // Navigation target for the saved action in its area.
                        return new NavigateToScopeInfo(MobileNotificationOrigin.Action, action.VM.AreaID, action.VM.ID, false, false, false);
                    }
                }
                // Returned when the response is not OK or the action cannot be fetched; the queued
                // uploads are not readied in that case.
                return null;
            }

            // Wraps SaveAction in a treatment, marks it ready and adds it to the queue.
            EntityTreatment entityTreatment = new(name, Area, SaveAction);
            entityTreatment.Logic.Ready();
            TreatmentQueueVM.AddTreatment(entityTreatment);
        }
        #endregion
    }
}
