/*
 * A popup page that edits two view models: one for fetch options (area choice, including archived
 * items and sub-areas) and one for filters (typed choice lists, a document-only flag, the creation
 * date). The constructor binds each view model to its own part of the layout. The handlers either
 * copy a checkbox value into the matching view model or open a nested list-choice popup on that
 * view model's current choice list.
 */
using Newtonsoft.Json.Linq;
using RenveTec.Logic.Enum;
using RenveTec.ViewModels.Actions;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionFiltersPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private ActionFetchFiltersVM FetchFiltersContext;
        private ActionFiltersVM FiltersContext;

        public ActionFiltersPopup(ActionFetchFiltersVM fetchFiltersContext, ActionFiltersVM filtersContext  )
        {
            InitializeComponent();
            BindableLayout.SetItemTemplate(domainLayout, CreateFilterIconTemplate());
            FetchFiltersContext = fetchFiltersContext;
            FiltersContext = filtersContext;
            fetchFiltersRoot.BindingContext = fetchFiltersContext;
            filtersRoot.BindingContext = filtersContext;
            // The bottom stack is bound to the filters view model on its own as well.
            filtersBottomStack.BindingContext = filtersContext;
        }
        public void OpenAreaListChoice(object sender, EventArgs args)
        {
            Constants.OpenPopup(new ListChoice.ListChoicePopup(FetchFiltersContext.CurrentChoiceList, true, true));
        }
        public void OpenFilterListChoice(object sender, EventArgs args)
        {
            // The tap gesture's parameter must be an ActionFilterType, or this cast throws.
            ActionFilterType itemFilterType = (ActionFilterType)((TappedEventArgs)args).Parameter;   
            // This must run first, so that CurrentChoiceList refers to the tapped filter's list
            // before the popup opens on it.
            FiltersContext.ChoiceListChange(itemFilterType);
            Constants.OpenPopup(new ListChoice.ListChoicePopup(FiltersContext.CurrentChoiceList, true, true));
        }
        public void ClosePopup(object sender, EventArgs args)
        {
            Constants.ClosePopup();
        }

        public void ArchivedIncludeChange(object sender, EventArgs args)
        {
            // This assumes the handler is wired to a CheckedChanged event.
            bool value = ((CheckedChangedEventArgs)args).Value;

            FetchFiltersContext.IsArchivedInclude = value;
        }
        public void SubAreaIncludeChange(object sender, EventArgs args)
        {
            bool value = ((CheckedChangedEventArgs)args).Value;
            FetchFiltersContext.IsSubAreasInclude = value;
        }
        public void WithDocumentOnlyChange(object sender, EventArgs args)
        {
            bool value = ((CheckedChangedEventArgs)args).Value;
            FiltersContext.WithDocumentOnly = value;
        }
        public void ShowCreationDatePicker(object sender, EventArgs args)
        {
            // Focusing the picker brings up its date selection from a separate tap target.
            creationDatePicker.Focus();
        }
    }
}
