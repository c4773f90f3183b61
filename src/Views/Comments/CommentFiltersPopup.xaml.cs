/*
 * Edits comment filters through two view models: one holds fetch settings such as the area choice
 * and sub-area inclusion, the other holds filters and the document-only flag. The constructor
 * binds separate XAML sections to each model. The handlers then pass taps and checkbox changes to
 * the matching model or open nested list-choice popups.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RenveTec.ViewModels.Comments;
using RenveTec.Logic.Enum;
using RenveTec.Views.ListChoice;

namespace RenveTec.Views.Comments
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommentFiltersPopup : PopupPage
	{
        CommentFetchFiltersVM FetchFiltersContext;
        CommentFiltersVM FiltersContext;

        public CommentFiltersPopup (CommentFetchFiltersVM fetchFiltersContext, CommentFiltersVM filtersContext)
		{
			InitializeComponent ();
            FetchFiltersContext = fetchFiltersContext;
            FiltersContext = filtersContext;
            fetchFiltersRoot.BindingContext = fetchFiltersContext;
            filtersRoot.BindingContext = filtersContext;
            // The bottom stack binds to the same filters model as filtersRoot.
            filtersBottomStack.BindingContext = filtersContext;
		}

        public void OpenAreaListChoice(object sender, EventArgs args)
        {
            Constants.OpenPopup(new ListChoicePopup(FetchFiltersContext.CurrentChoiceList, true, true));
        }

        public void OpenFilterListChoice(object sender, EventArgs args)
        {
            // The tap must supply a CommentFilterType parameter, because the cast throws on any
            // other argument type.
            CommentFilterType filterType = (CommentFilterType)((TappedEventArgs)args).Parameter;
            // This runs before CurrentChoiceList is read, so any change it makes reaches the new
            // popup.
            FiltersContext.ChoiceListChange(filterType);
            Constants.OpenPopup(new ListChoicePopup(FiltersContext.CurrentChoiceList, true, true));
        }

        public void ClosePopup(object sender, EventArgs args)
        {
            Constants.ClosePopup();
        }

        public void SubAreaIncludeChange(object sender, EventArgs args)
        {
            // Casting assumes a checkbox event and copies its new checked state straight into the
            // model.
            bool value = ((CheckedChangedEventArgs)args).Value;
            FetchFiltersContext.IsSubAreasInclude = value;
        }

        public void WithDocumentOnlyChange(object sender, EventArgs args)
        {
            bool value = ((CheckedChangedEventArgs)args).Value;
            FiltersContext.WithDocumentOnly = value;
        }
    }
}
