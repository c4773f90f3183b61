/*
 * Base state for listing filters: named filter components, a domain filter, a document-only flag,
 * and the list currently shown for choosing. The reset command clears all three kinds of filter in
 * one call. Subclasses may override ResetFilters to clear their own additions as well.
 */
using RenveTec.Logic.Filter;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using RenveTecCommon.Models;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Input;

namespace RenveTec.ViewModels.Listing
{
    public class BaseFiltersVM : BaseVM
    {
        #region Command
        public ICommand ResetFiltersCommand { get; private set; }
        public ICommand ConfirmFiltersCommand { get; set; }
        #endregion

        #region Properties
        private bool _isWaitingForReload;
        public bool IsWaitingForReload
		{
			get { return _isWaitingForReload; }
			set { Set(ref _isWaitingForReload, value); }
		}

		private bool _withDocumentOnly = false;
		public bool WithDocumentOnly
		{
			get { return _withDocumentOnly; }
			set { Set(ref _withDocumentOnly, value); }
		}


		public Dictionary<string, FilterComponent> Filters { get; set; } = new Dictionary<string, FilterComponent>();
		public FilterDomainComponent DomainFilter { get; set; } = new FilterDomainComponent();
		/// <summary>
		/// Starts with a placeholder component, so bindings have an object before a real choice
		/// list is assigned.
		/// </summary>
		public FilterComponent CurrentChoiceList { get; set; } = new FilterComponent(null);
        #endregion
        public BaseFiltersVM() : base()
        {
			ResetFiltersCommand = new Command(() => ResetFilters());
		}

		#region  Methods
		public void SetLoading(bool status)
        {
			this.IsLoading = status;
        }

        /// <summary>
        /// Leaves IsWaitingForReload and CurrentChoiceList unchanged; only filter values and the
        /// document-only flag go back to their defaults.
        /// </summary>
        public virtual void ResetFilters()
        {
            // Reset all previously set filters     
            foreach (FilterComponent filter in Filters.Values)
                filter.Reset();
            DomainFilter.Reset();
            WithDocumentOnly = false;
        }
		#endregion
	}
}
