/*
 * Holds the editable fields of an action form and converts them to and from the mobile view model.
 * The constructor builds the selection lists from the lists passed in. SetValues copies an
 * existing action into the fields, ConvertToMobileVM reads them back, and GetPinnedAreas returns
 * the ticked pinned sub-areas. The Creator and ProblemDescription setters, and changes of the
 * inherited StorageChecking, re-raise CanCreateAction so a bound button follows the input.
 * PinnedSubAreas must be filled before SetValues, which only ticks entries already present.
 */
using RenveTec.Helpers;
using System.Windows.Input;

namespace RenveTec.Logic.EntityCreation
{
    /// <summary>
    /// Values of the action being created or edited. Selections start on their first item,
    /// status on the first displayed one.
    /// </summary>
    public class ActionForm : BaseForm
    {
        public int ID { get; set; }

        private string _creator;
        public string Creator { get => _creator; set { Set(ref _creator, value); OnPropertyChanged(nameof(CanCreateAction)); } }

        private string _problemDescription;
        public string ProblemDescription { get => _problemDescription; set { Set(ref _problemDescription, value); OnPropertyChanged(nameof(CanCreateAction)); } }

        private string _actionDescription;
        public string ActionDescription { get => _actionDescription; set => Set(ref _actionDescription, value); }

        private string _comment;
        public string Comment { get => _comment; set => Set(ref _comment, value); }

        public ObjectSelection<MobileLocalisationVM> LocalisationSelection { get; }
        public ObjectSelection<MobileManagerVM> ManagerSelection { get; }
        public ObjectSelection<string> PrioritySelection { get; } = new ObjectSelection<string>(new List<string> { "1", "2", "3", "4" });
        public ObjectSelection<MobileActionStatusVM> StatusSelection { get; }
        public ObjectSelection<DomainObject> DomainSelection { get; }

        public ObservableDictionary<int, SelectedItemObject<string>> PinnedSubAreas { get; } = new ObservableDictionary<int, SelectedItemObject<string>>();

        public ICommand ForceExpanderHeight { get; set; }

        /// <summary>
        /// Action description, comment and priority are not checked here; IsValidMedia comes from
        /// BaseForm.
        /// </summary>
        public bool CanCreateAction => !string.IsNullOrWhiteSpace(Creator) && !string.IsNullOrWhiteSpace(ProblemDescription)
            && LocalisationSelection.Selected != null && ManagerSelection.Selected != null && StatusSelection.Selected != null
            && DomainSelection.Selected != null && IsValidMedia;

        public ActionForm(string creatorDefault, List<MobileLocalisationVM> localisations, List<MobileManagerVM> managers, List<MobileActionStatusVM> statuses)
        {
            Creator = creatorDefault;
            StorageChecking.PropertyChanged += (s, e) => OnPropertyChanged(nameof(CanCreateAction));
            LocalisationSelection = new ObjectSelection<MobileLocalisationVM>(localisations);
            ManagerSelection = new ObjectSelection<MobileManagerVM>(managers);
            // The default is the name of the first status with IsDisplayed set, or null when the
            // list is null or no status is displayed.
            StatusSelection = new ObjectSelection<MobileActionStatusVM>(statuses, "Name", false, statuses?.FirstOrDefault(s => s.IsDisplayed)?.Name);
            DomainSelection = new ObjectSelection<DomainObject>(Domains());
        }

        public void SetValues(PCSAction action, List<Area> pinnedIn)
        {
            MobileActionVM vm = action.VM;
            ID = vm.ID;
            Creator = vm.Creator;
            ProblemDescription = vm.ProblemDescription;
            ActionDescription = vm.ActionDescription;
            Comment = vm.Comment;
            // Localisation and manager are optional on the action, so a missing one leaves the
            // current selection unchanged.
            if (vm.Localisation != null) LocalisationSelection.SetSelectedKey(vm.Localisation.Name);
            if (vm.Manager != null) ManagerSelection.SetSelectedKey(vm.Manager.Name);
            // Status is not null-checked, so the action must carry one.
            StatusSelection.SetSelectedKey(vm.Status.Name);
            // Priority is selected by its text; for example, 3 becomes the key "3" of
            // PrioritySelection.
            PrioritySelection.SetSelectedKey(vm.Priority.ToString());
            DomainSelection.SetSelectedKey(vm.Domain);
            // A null list counts as empty, and areas whose ID is not a key of PinnedSubAreas are
            // skipped.
            foreach (Area area in pinnedIn ?? new List<Area>())
            {
                if (PinnedSubAreas.TryGetValue(area.VM.ID, out SelectedItemObject<string> item)) item.SetSelection(true);
            }
        }

        public MobileActionVM ConvertToMobileVM()
        {
            // Every selection is dereferenced, so call this only when all are set; CanCreateAction
            // checks all but priority. The priority text goes back through int.Parse, and pinned
            // areas are not part of the result.
            return new MobileActionVM
            {
                ID = ID,
                Creator = Creator,
                ProblemDescription = ProblemDescription,
                ActionDescription = ActionDescription,
                Comment = Comment,
                Localisation = LocalisationSelection.Selected.ObjectItem,
                Manager = ManagerSelection.Selected.ObjectItem,
                Status = StatusSelection.Selected.ObjectItem,
                Priority = int.Parse(PrioritySelection.Selected.ObjectItem),
                Domain = DomainSelection.Selected.ObjectItem.Name
            };
        }

        public List<string> GetPinnedAreas()
        {
            // Returns the ticked area IDs as strings; for example, ticked IDs 5 and 9 give "5" and
            // "9".
            return PinnedSubAreas.Where(p => p.Value.IsSelected).Select(p => p.Key.ToString()).ToList();
        }
    }
}
