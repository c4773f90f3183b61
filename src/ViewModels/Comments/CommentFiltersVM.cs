/*
 * Builds the filter state for a list of comments and turns it into a predicate.
 * CommentFetchFiltersVM holds the fetch date range, and any change to it calls
 * TriggerSomethingChanged. CommentFiltersVM keeps one FilterComponent per CommentFilterType, keyed
 * by the enum name. GenerateFiltersFromComments fills those components and the domain filter from
 * the distinct values found in the loaded comments. GetPredicate then tests each comment against
 * every component, the domain filter and the document-only flag.
 */
using System;
using System.Collections.Generic;
using RenveTec.ViewModels.Listing;
using Xamarin.Forms;

using RenveTec.Logic.Enum;
using RenveTec.Logic.Filter;
using RenveTec.Models;

namespace RenveTec.ViewModels.Comments
{
    public class CommentFetchFiltersVM : BaseFetchFiltersVM
    {
		public DateTime _startDate;
		public DateTime StartDate { get => _startDate; set { Set(ref _startDate, value); TriggerSomethingChanged(); } }
		private DateTime _endDate;
		/// <summary>
		/// The getter pushes the stored date to 23:59:59 so the whole end day is included.
		/// </summary>
		public DateTime EndDate { get => _endDate.AddHours(23).AddMinutes(59).AddSeconds(59); set { Set(ref _endDate, value); TriggerSomethingChanged(); } }

		public CommentFetchFiltersVM() : base()
		{
			// The start keeps the current time of day and goes back seven days, while the end is
			// today at midnight, which the EndDate getter then extends to the end of that day.
			_startDate = DateTime.Now.AddDays(-7);
			_endDate = DateTime.Today;
		}
    }
	public class CommentFiltersVM : BaseFiltersVM
	{
		private readonly Array FilterTypes = Enum.GetValues(typeof(CommentFilterType));

		public CommentFiltersVM() : base()
		{
			// The loop registers one component per enum value, under its ToString name, so every
			// later lookup by type name must find a key.
			foreach (CommentFilterType type in FilterTypes)
			{
				Filters.Add(type.ToString(), new FilterComponent());
			}
		}

		/// <summary>
		/// This starts as the enum's default value until ChoiceListChange selects another list.
		/// </summary>
		protected CommentFilterType CurrentChoiceListLabel;

		public void ChoiceListChange(CommentFilterType nextList)
		{
			// Selecting the list that is already shown does nothing.
			if (CurrentChoiceListLabel != nextList)
			{
				CurrentChoiceList = Filters[nextList.ToString()];
				CurrentChoiceListLabel = nextList;
			}
		}

		/// <summary>
		/// Rebuilds every filter's items from the comments passed in and ends the loading state.
		/// </summary>
		public void GenerateFiltersFromComments(List<Comment> comments)
		{
			Dictionary<CommentFilterType, Dictionary<string, Logic.SelectionComponents.SelectedItemObject<string>>> itemsByType = new Dictionary<CommentFilterType, Dictionary<string, Logic.SelectionComponents.SelectedItemObject<string>>>();
			// To create all list, to make sure they are all populated
			foreach (CommentFilterType type in FilterTypes)
			{
				itemsByType.Add(type, new Dictionary<string, Logic.SelectionComponents.SelectedItemObject<string>>());
			}

			//Filter domain only
			Dictionary<string, Logic.SelectionComponents.SelectedItemObject<DomainObject>> domainItems = new Dictionary<string, Logic.SelectionComponents.SelectedItemObject<DomainObject>>();

			foreach (Comment comment in comments)
			{
				foreach (CommentFilterType type in FilterTypes)
				{
					string property = type.ToString();
					// The filter type's name is also the name of the comment VM property that is
					// read.
					string value = Constants.GetPropertyValue<string>(comment.VM, property);

					// Null values are skipped, and a repeated value keeps only its first item, so
					// each list holds distinct values.
					if (value != null && !itemsByType[type].ContainsKey(value))
					{
						itemsByType[type].Add(value, Filters[property].GetItemFilter(value, 0));
					}
				}

				//Filter domain
				DomainObject domain = new DomainObject(comment.Domain.Name);
				// Domains are deduplicated by name.
				if (!domainItems.ContainsKey(domain.Name))
				{
					domainItems.Add(domain.Name, DomainFilter.GetItemDomain(domain));
				}
			}

			foreach (CommentFilterType type in FilterTypes)
			{
				Filters[type.ToString()].SetBaseItems(itemsByType[type]);
			}

			//Filter domain
			DomainFilter.Items = domainItems;

			// The shown choice list is reassigned so it points at the newly populated component.
			CurrentChoiceList = Filters[CurrentChoiceListLabel.ToString()];
			IsLoading = false;
		}

		public Predicate<Comment> GetPredicate()
		{
			Predicate<Comment> isFiltersValid = (comment) =>
			{
				foreach (CommentFilterType type in FilterTypes)
				{
					string property = type.ToString();
					string value = Constants.GetPropertyValue<string>(comment.VM, property);

					// A null property value never rejects a comment; only a non-null value that
					// fails its component does.
					if (value != null && (!Filters[property].IsValid(value)))
					{
						return false;
					}
				}

				return true;
			};

			// A comment passes only when all property filters, the domain filter and the document
			// condition hold; when WithDocumentOnly is false the document condition is always
			// true.
			return (comment) => isFiltersValid(comment) && DomainFilter.IsCommentValid(comment) && (!WithDocumentOnly || (WithDocumentOnly && comment.VM.HasDocument) );
		}
	}
}
