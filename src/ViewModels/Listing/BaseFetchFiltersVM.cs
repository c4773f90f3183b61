/*
 * Holds the sub-area filter state for a listing fetch: whether sub-areas are included, and a
 * selectable list built from the area tree. Changes to either go through TriggerSomethingChanged,
 * which runs TriggerSomethingChangedCommand. A subclass or owner must therefore assign that
 * command before any toggle or filter change.
 */
using RenveTec.Logic.Filter;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace RenveTec.ViewModels.Listing
{
	public class BaseFetchFiltersVM : BaseVM
	{
		#region Commands
		public ICommand TriggerSomethingChangedCommand { get; set; }
		public ICommand ConfirmFetchFiltersCommand { get; set; }
		#endregion

		#region Filter components

		private bool _isSubAreasInclude = false;
		public bool IsSubAreasInclude
		{
			get { return _isSubAreasInclude; }
			set 
			{
				Set(ref _isSubAreasInclude, value);
				TriggerSomethingChanged();
			}
		}

		// Memorize association between dictKey (sub area id) and SelectedItemObject
		// [0] : area from which children areas are fetch
		// [1] : first children
		// [2] : grand children
		// ... etc
		public FilterComponent SubAreaFilter { get; set; }
		public FilterComponent CurrentChoiceList {  get; set; }
		#endregion

		public BaseFetchFiltersVM() : base()
        {
			SubAreaFilter = new FilterComponent(TriggerSomethingChanged);
		}

		#region Methods
		public void TriggerSomethingChanged()
		{
			if (this.TriggerSomethingChangedCommand.CanExecute(null))
				this.TriggerSomethingChangedCommand.Execute(null);
		}

		public void SetLoading(bool status)
		{
			this.IsLoading = status;
		}

		/// <summary>
		/// Walks the tree below the Area property depth-first using a stack, so each parent comes
		/// before its children. Each item is indented by its level times 20, so level 2 gives 40.
		/// Keys are area IDs as text, so a repeated ID makes Dictionary.Add throw.
		/// </summary>
		public void LoadSubAreas()
		{
			var items = new Dictionary<string, Logic.SelectionComponents.SelectedItemObject<string>>();
			var areaTreeStack = new Stack<Area>();
			areaTreeStack.Push(Area);

			while (areaTreeStack.Any())
			{
				Area area = areaTreeStack.Pop();
				items.Add(area.VM.ID.ToString(), SubAreaFilter.GetItemFilter(area.VM.Name, area.Level * 20));

				if (area.Children != null)
				{
					// Children are pushed in reverse so they pop in their original order.
					foreach (Area child in Enumerable.Reverse(area.Children))
						areaTreeStack.Push(child);
				}
			}

			SubAreaFilter.SetBaseItems(items);
			CurrentChoiceList = SubAreaFilter;
		}
		#endregion
	}
}
