/*
 * Adds an archived-items switch to the shared fetch filters, and every change to it triggers the
 * base change notice.
 */
using RenveTec.ViewModels.Listing;

namespace RenveTec.ViewModels.Actions
{
    public class ActionFetchFiltersVM : BaseFetchFiltersVM
    {
        private bool _isArchivedInclude;
        public bool IsArchivedInclude { get => _isArchivedInclude; set { Set(ref _isArchivedInclude, value); TriggerSomethingChanged(); } }

        public ActionFetchFiltersVM() : base()
        {
           
        }
    }
}
