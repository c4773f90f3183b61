/*
 * Edits and publishes the values of one indicator for an area, a poste and a day. Indicator,
 * IndicatorValue, AvailableIndicators, Date and Area must be set before Load, which fetches the
 * recent values, converts their units and fills Values, the team leader and the comment.
 * Afterwards, changing DateEdit, TimeEdit, Comment or the team leader writes that change into
 * every entry of Values. CheckSendPossible sets CanSend from the values' alerts and the
 * mandatory-comment rule. Publish queues one update or delete treatment per value, and a
 * successful response triggers Callback with the IDs of all linked available indicators.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using RenveTec.Helpers;
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTec.Logic.Services;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.Views;
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using Xamarin.Forms;

namespace RenveTec.ViewModels.Dashboard
{
    public class ValuePickerVM : BaseVM
    {
        private bool _canSend;
	    public bool CanSend { get => _canSend; set => Set(ref _canSend, value); }

	    /// <summary>
	    /// Receives the related indicator IDs after a successful update or delete, and is awaited
	    /// before navigation info is returned.
	    /// </summary>
	    public Func<List<int>, Task<bool>> Callback { get; set; }
        public string FullNameProperty { get; set; } = "FullNameProperty";
        public string ComputedProperty { get; set; } = "ComputedProperty";
        public Indicator Indicator { get => _indicator; set =>  Set(ref _indicator, value); }
        private Indicator _indicator;
        public IndicatorValue IndicatorValue { get => _indicatorValue; set => Set(ref _indicatorValue, value); }
        private IndicatorValue _indicatorValue;

        // Field for select new indicator
        public List<Indicator> AvailableIndicators { get; set; }
        public DateTime Date { get; set; }

        // Team Leader selection
        public ObjectSelection<MobileTeamLeaderVM> TeamLeaderSelection { get; set; }

        public ObservableCollection<IndicatorValue> Values { get => _values; set => Set(ref _values, value); }
        public DateTime DateEdit { get => _dateEdit; set { Set(ref _dateEdit, value); SetValuesRecordDate(); } }
        public TimeSpan TimeEdit { get => _timeEdit; set { Set(ref _timeEdit, value); SetValuesRecordDate(); } }
        public string Comment { get => _comment; set { Set(ref _comment, value); SetComment(); } }
        public string CommentAlertMessage { get => _commentAlertmessage; set { Set(ref _commentAlertmessage, value); } }

        private ObservableCollection<IndicatorValue> _values = new ObservableCollection<IndicatorValue>();
        private DateTime _dateEdit = DateTime.Now;
        private TimeSpan _timeEdit = DateTime.Now.TimeOfDay;
        private string _comment, _commentAlertmessage;

        // Services
        private IndicatorService IndicatorService = new IndicatorService();

        public bool SpeechToggleRunning { get => _speechToggleRunning; set => Set(ref _speechToggleRunning, value); }
        private bool _speechToggleRunning;

        public ValuePickerVM()
        {
            // The area's team leaders are copied so the placeholder entry with ID -1 is never
            // added to the shared list.
            List<MobileTeamLeaderVM> teamLeaders = new List<MobileTeamLeaderVM>(GlobalUserVM.Instance.AreaTeamLeaders);
            teamLeaders.Insert(0, new MobileTeamLeaderVM(-1, TranslateManager.GetString("TeamLeader")));
            // Picking a team leader calls SetTeamLeader, which writes the choice into every value.
            TeamLeaderSelection = new ObjectSelection<MobileTeamLeaderVM>(teamLeaders, "Name", false, null, (property) => SetTeamLeader());
        }

        public async void Load()
        {
            IsLoading = true;
            // A record's date starts on the shown day, so setting only its time keeps it on that day.
            DateEdit = Date;

            // Gets the last N values
            MobilePoste poste;
            // The poste name is parsed into the enum, and the return value is ignored; if parsing
            // fails, poste keeps the enum's default value.
            Enum.TryParse(IndicatorValue.Poste.Name, out poste);
            List<IndicatorValue> recentValues = await IndicatorService.GetRelationValuesOfIndicator(Area.VM.ID, Indicator.VM.ID, poste, Date);

            int? teamLeaderID = null;
            foreach (IndicatorValue recentValue in recentValues)
            {
                // Checks if computed indicator concerned
                Indicator computedIndicator = AvailableIndicators.Where(ai => ai.VM.ID == recentValue.VM.IndicatorID).FirstOrDefault();
                // Only values whose indicator is in AvailableIndicators are kept, and teamLeaderID
                // ends up as the last kept value's leader.
                if (computedIndicator != null)
                {
                    // Convert from seconds to the indicator unit
                    if (computedIndicator.VM.Unit == "h")
                    {
                        // Values come in seconds, so 5400 gives 1.5 for an hour unit and 90 for a
                        // minute unit; any other unit is left unchanged.
                        recentValue.VM.Value = recentValue.VM.Value / 60.0 / 60.0;
				    }
                    else if (computedIndicator.VM.Unit == "min")
                    {
                        recentValue.VM.Value = recentValue.VM.Value / 60.0;
                    }

                    Values.Add(recentValue);
                    teamLeaderID = recentValue.VM.TeamLeaderID;
				}		       
            }

            // Adds the current if there is no value referenced
            if (Values.Count == 0)
            {
                Color noValue = (Color)Application.Current.Resources["IndicatorNoValue"];
                if (IndicatorValue.CurrentValue == null)
                {
                    // With no current value, a new unsaved value with ID -1 is created, using the
                    // indicator's default or 0 and dated on the shown day.
                    MobileIndicatorValueVM newVM = new MobileIndicatorValueVM(-1, IndicatorValue.VM.IndicatorID, Indicator.VM.DefaultValue == null ? 0 : Indicator.VM.DefaultValue, poste, null, true, Date);
                    Values.Add(new IndicatorValue(newVM, newVM.Poste.Value, noValue));
                }
                else
                {
                    Values.Add(new IndicatorValue(IndicatorValue.VM, IndicatorValue.VM.Poste.Value, noValue));
                    teamLeaderID = Values[0].VM.TeamLeaderID;
                }

                if (Indicator.VM.Computed)
                {
                    // A computed indicator's single value is locked against editing.
                    Values[0].Locked = true;
                }
            }

            if (teamLeaderID != null)
            {
                // The leader is looked up by ID and then selected by name, which also runs
                // SetTeamLeader.
                MobileTeamLeaderVM teamLeader = GlobalUserVM.Instance.AreaTeamLeaders.Where(tl => tl.ID == teamLeaderID).FirstOrDefault();
                if (teamLeader != null)
                {
                    TeamLeaderSelection.SetSelected(teamLeader.Name);
                }
            }

            // Get the last comment
            foreach (IndicatorValue value in Values)
            {
                // The first non-blank comment wins, and assigning it through Comment copies it
                // onto every value.
                if (value.VM.Comment != null && !string.IsNullOrWhiteSpace(value.VM.Comment))
                {
                    Comment = value.VM.Comment;
                    break;
                }
            }

            IsLoading = false;
        }

        protected string CurrentChoiceListLabel;

        // Field for the choice list
        public ObjectSelection<string> CurrentChoiceList { get; set; } = new ObjectSelection<string>(null, "Name", false);

        // Change the choice list to use
        public virtual void ChoiceListChange(string nextList)
        {
            List<string> choiceList = new List<string>();
            string selected = "";
            Action<string> callback = null;

            if (nextList != CurrentChoiceListLabel)
            {
                if (nextList == "teamLeader")
                {
                    choiceList = TeamLeaderSelection.Items.Values.Select(v => v.ObjectItem.Name).ToList();
                    selected = TeamLeaderSelection.Selected?.ObjectItem.Name;
                    callback = (propertySelected) => TeamLeaderSelection.SetSelectedKey(propertySelected);
                }

                if (choiceList != null && selected != null && callback != null)
                {
                    // Picking an entry in this list sets the team leader selection by key, so the
                    // shared list and TeamLeaderSelection stay in step.
                    CurrentChoiceList = new ObjectSelection<string>(choiceList, "Name", false, selected, (propertySelected) => callback(propertySelected));
                    CurrentChoiceListLabel = nextList;
                }
            }
        }

        // Speech to text
        private async Task<string> WaitForSpeechToText(string identifier)
        {
            return await DependencyService.Get<ISpeechToText>().SpeechToTextAsync(identifier);
        }

        public async Task SpeechToggledAsync()
        {
            // The identifier also prefixes the iOS message names, so it must match what the speech
            // service sends.
            string identifier = "valuePicker";
            string result = await WaitForSpeechToText(identifier);

            // Android returns the whole result at once, an empty one clearing the comment; iOS
            // streams partial text through MessagingCenter and signals the end on a separate
            // message.
            if (Device.RuntimePlatform == Device.Android)
            {
                Comment = string.IsNullOrEmpty(result) ? "" : result;
                SpeechToggleRunning = false;
            } else if (Device.RuntimePlatform == Device.iOS)
            {
                // These subscriptions are keyed on this instance; the previous call's go first.
                MessagingCenter.Unsubscribe<ISpeechToText, string>(this, identifier + "_part");
                MessagingCenter.Unsubscribe<ISpeechToText>(this, identifier + "_end");
                MessagingCenter.Subscribe<ISpeechToText, string>(this, identifier + "_part", (sender, args) =>
                {
                    Comment = args;
                });

                MessagingCenter.Subscribe<ISpeechToText>(this, identifier + "_end", (sender) =>
                {
                    SpeechToggleRunning = false;
                });
            }
           
        }

        // Date and Time change => Set to all values different for mulitple update
        private void SetValuesRecordDate()
        {
            foreach(IndicatorValue value in Values)
            {
                // The date part of DateEdit is combined with TimeEdit, so a day D with TimeEdit at
                // 14:30 gives D at 14:30 for every value.
                value.VM.RecordDateTime = DateEdit.Date + TimeEdit;
            }
        }
        // Comment change => Set to all values
        private void SetComment()
        {
            foreach (IndicatorValue value in Values)
            {
                value.VM.Comment = Comment;
            }
        }
        // Team  Leader change => Set to all values
        private void SetTeamLeader()
        {
            foreach (IndicatorValue value in Values)
            {
                // Choosing the placeholder writes its ID of -1 into every value.
                value.VM.TeamLeaderID = TeamLeaderSelection.Selected.ObjectItem.ID;
            }
        }
        /**
		 *=============================================
		 * TREATMENT QUEUE VM 
		 *=============================================
		 */
        public void CheckSendPossible()
        {
            // This starts false, so an empty Values list leaves CanSend false.
            bool validAll = false;
            foreach (IndicatorValue value in Values)
            {
                // The first value with an alert message stops the check.
                validAll = value.AlertMessage == null;

                if (!validAll) break;

                Indicator indicator = AvailableIndicators.Where(ai => ai.VM.ID == value.VM.IndicatorID).FirstOrDefault();
                // A missing comment on an indicator that requires one sets the "Required" alert
                // and blocks sending.
                if (indicator.VM.MandatoryComment && string.IsNullOrWhiteSpace(value.VM.Comment))
                {
                    CommentAlertMessage = TranslateManager.GetString("Required");
                    validAll = false;
                    break;
                }
                // Each value that passes clears the comment alert, so it only stays set when the
                // loop stops on a missing comment.
                CommentAlertMessage = null;
            }

            CanSend = validAll;
        }

        public void Publish(TreatmentType requestType, IndicatorValue valueToDelete = null)
        {
            // A delete sends only the given value; otherwise a snapshot of Values is taken, so
            // later edits to Values do not change the queued list.
            List<IndicatorValue> toSend = new List<IndicatorValue>();
            if(valueToDelete != null)
			{
                toSend.Add(valueToDelete);
			}
			else
			{
                toSend = new List<IndicatorValue>(Values);
            }

			// Get all indicator concerned by computation
			List<int> toUpdateReceive = new List<int>();
            // The starting set is the indicator itself plus its direct origins and computed
            // dependants.
            toUpdateReceive.AddRange(Indicator.VM.OriginIDs);
            toUpdateReceive.AddRange(Indicator.VM.ComputedIDs);
            toUpdateReceive.Add(Indicator.VM.ID);

            // Get the child tree
            Stack<int> stack = new Stack<int>();
            foreach (int key in toUpdateReceive) stack.Push(key);

            HashSet<int> result = new HashSet<int>();
            // This walks the links depth first: if indicator 5 has origin 3 and dependant 8, and 3
            // has origin 1, the result is {5, 3, 8, 1}. The set stops cycles from being visited
            // twice.
            while (stack.Any())
            {
                int key = stack.Pop();
                if (!result.Contains(key))
                    result.Add(key);

                Indicator indicator = AvailableIndicators.Where(i => i.VM.ID == key).FirstOrDefault();

                if (indicator != null)
                {
                    List<int> newKeys = new List<int>(indicator.VM.OriginIDs);
                    newKeys.AddRange(indicator.VM.ComputedIDs);
                    foreach (int newKey in newKeys)
                    {
                        if (!result.Contains(newKey))
                        {
                            result.Add(newKey);
                            stack.Push(newKey);
                        }
                    }
                }
            }

            // Filter to remove not available indicators
            HashSet<int> available = new HashSet<int>(AvailableIndicators.Select(ai => ai.VM.ID));
            List<int> toUpdateSend = new List<int>();
            foreach (int key in result)
            {
                // IDs not in AvailableIndicators are dropped before they are passed to Callback.
                if(available.Contains(key))
                {
                    toUpdateSend.Add(key);
                }
            }
            
			HttpResponseConverted<int?> response = null;
			foreach (IndicatorValue value in toSend)
            {
                // The lambda runs later, when the treatment queue processes it, and not while
                // Publish executes.
                Func<bool,Task<NavigateToScopeInfo>> toRun = async (param) =>
                {
                    switch (requestType)
                    {
                        case TreatmentType.Update:
                            response = await IndicatorService.UpdateIndicatorValue(this.Area, value.VM.IndicatorID, value.VM.ID, value.VM);
                            break;
                        case TreatmentType.Delete:
                            response = await IndicatorService.DeleteIndicatorValue(this.Area, value.VM.IndicatorID, value.VM.ID);
                            break;
                    }
                    
                    // Only an HTTP 200 response counts as success and leads to Callback and
                    // navigation to the indicator on the dashboard; anything else returns null.
                    if (response != null && response.Status == System.Net.HttpStatusCode.OK)
                    {
						await Callback(toUpdateSend);
                        return new NavigateToScopeInfo(MobileNotificationOrigin.Dashboard, Area.VM.ID, value.VM.IndicatorID);
                    }
                    else
					{
                        return null;
					}
                };
                Indicator valueIndicator = AvailableIndicators.Where(i => i.VM.ID == value.VM.IndicatorID).FirstOrDefault();
                // The label joins the translated request type, the indicator's full name and the
                // poste name.
                EntityTreatment treatment = new EntityTreatment(TranslateManager.GetString(requestType.ToString()) + " - " + valueIndicator.FullName + " " + value.Poste.Name, Area, toRun);
				// Each treatment is marked ready before it is added to the queue.
				treatment.Logic.Ready();
                this.TreatmentQueueVM.AddTreatment(treatment);
            }
		}		
    }
}
