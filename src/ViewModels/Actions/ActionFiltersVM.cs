/*
 * Builds and applies the filters for a list of actions: one FilterComponent per ActionFilterType,
 * keyed by the enum member's name, plus a creation-date filter and the domain filter.
 * GenerateFiltersFromActions scans the loaded actions and gives each filter the distinct values
 * found among them, and GetPredicate later tests an action against those same filters. Both go
 * through GetKey, so the value an action adds to a list is the value it is checked against.
 * ChoiceListChange switches which filter list is shown.
 */
using RenveTec.Logic.Enum;
using RenveTec.Logic.Filter;
using RenveTec.Logic.SelectionComponents;
using RenveTec.Models;
using RenveTecCommon.Models;
using System;
using System.Collections.Generic;

namespace RenveTec.ViewModels.Actions
{
    public class ActionFiltersVM : Listing.BaseFiltersVM
    {
        public DateFilterComponent CreationDateFilter { get; set; } = new();
        /// <summary>
        /// Starts at the enum's default value, which GenerateFiltersFromActions uses to pick the
        /// list shown after loading.
        /// </summary>
        protected ActionFilterType CurrentChoiceListLabel;

        /// <summary>
        /// Read once per instance; the constructor, the list building and the predicate all loop
        /// over these same values.
        /// </summary>
        private readonly Array FilterTypes = Enum.GetValues(typeof(ActionFilterType));

        public ActionFiltersVM() : base()
        {
            foreach(ActionFilterType type in FilterTypes)
            {
                // The key is the member name, the same text that every later lookup builds with
                // ToString.
                Filters.Add(type.ToString(), new FilterComponent());
            }
        }

        public void ChoiceListChange(ActionFilterType nextList)
        {
            if (CurrentChoiceListLabel != nextList)
            {
                CurrentChoiceList = Filters[nextList.ToString()];
                CurrentChoiceListLabel = nextList;
            }
        }

        /// <summary>
        /// For each filter type, collects one entry per distinct key, keeping the first occurrence;
        /// a null key adds nothing. Domains are collected the same way, by name.
        /// </summary>
        public void GenerateFiltersFromActions(List<PCSAction> actions)
        {
            Dictionary<ActionFilterType, Dictionary<string, SelectedItemObject<string>>> occurences = new();
            foreach (ActionFilterType type in FilterTypes)
            {
                occurences.Add(type, new());
            }

            Dictionary<string, SelectedItemObject<DomainObject>> domains = new();

            foreach (PCSAction action in actions)
            {
                foreach (ActionFilterType type in FilterTypes)
                {
                    string name = type.ToString();
                    string key = GetKey(type, name, action);
                    if (key != null && !occurences[type].ContainsKey(key))
                    {
                        occurences[type].Add(key, Filters[name].GetItemFilter(key));
                    }
                }
                // Domain.Name is read without a check, so every action needs a domain.
                var domain = action.Domain;
                if (!domains.ContainsKey(domain.Name))
                {
                    domains.Add(domain.Name, DomainFilter.GetItemDomain(domain));
                }
            }

            foreach (ActionFilterType type in FilterTypes)
            {
                Filters[type.ToString()].SetBaseItems(occurences[type]);
            }

            DomainFilter.Items = domains;

            // Picks the displayed list again, because SetBaseItems has just replaced the items of
            // every filter.
            CurrentChoiceList = Filters[CurrentChoiceListLabel.ToString()];

            IsLoading = false;
        }

        /// <summary>
        /// An action passes only if it passes every per-type filter, the creation-date filter, the
        /// domain filter and the document rule. A type whose key is null for this action does not
        /// exclude it.
        /// </summary>
        public Predicate<PCSAction> GetPredicate()
        {
            Predicate<PCSAction> isFiltersValid = (action) =>
            {
                foreach (ActionFilterType type in FilterTypes)
                {
                    string name = type.ToString();
                    string key = GetKey(type, name, action);
                    if(key != null && !Filters[name].IsValid(key))
                    {
                        return false;
                    }
                }
                return true;
            };
            // With WithDocumentOnly false, the last clause is always true; with it true, only
            // actions whose HasDocument is set pass.
            return (action) => isFiltersValid(action) && CreationDateFilter.IsValid(action.VM.CreationDate) && DomainFilter.IsActionValid(action) && 
                (!WithDocumentOnly || (WithDocumentOnly && action.VM.HasDocument));
        }

        /// <summary>
        /// Status and Priority use the value's text. Manager and Localisation read the VM property
        /// that has the same name as the enum member and return its Name, or null if it is unset.
        /// Any other type reads a string property of that name, so member names must match property
        /// names on action.VM.
        /// </summary>
        private string GetKey(ActionFilterType filterType, string filter, PCSAction action)
        {
            switch (filterType)
            {
                case ActionFilterType.Status:
                    return action.VM.Status.ToString();
                case ActionFilterType.Priority:
                    return action.VM.Priority.ToString();
                case ActionFilterType.Manager:
                    MobileManagerVM manager = Constants.GetPropertyValue<MobileManagerVM>(action.VM, filter);
                    return manager?.Name;
                case ActionFilterType.Localisation:
                    MobileLocalisationVM localisation = Constants.GetPropertyValue<MobileLocalisationVM>(action.VM, filter);
                    return localisation?.Name;
                default:
                    return Constants.GetPropertyValue<string>(action.VM, filter);
            }
        }

        public override void ResetFilters()
        {
            base.ResetFilters();
            // The date filter is kept apart from Filters, so it is reset here.
            CreationDateFilter.Reset();
        }
    }
}
