/*
 * Tracks which domains are chosen in a domain filter and keeps SelectedQuantity equal to the
 * number selected. Comments and actions pass the filter when their domain is selected or when
 * nothing is selected.
 */
using RenveTec.Logic.SelectionComponents;
using System.Collections.Generic;
using Xamarin.Forms;

namespace RenveTec.Logic.Filter
{
    public class FilterDomainComponent : BaseNotifyPropertyChanged
    {
        public int SelectedQuantity { get; set; }
        public Dictionary<string, SelectedItemObject<Models.DomainObject>> _items;

        public Dictionary<string, SelectedItemObject<Models.DomainObject>> Items
        {
            get => _items;
            // Replacing the dictionary recounts the selection at once.
            set { Set(ref _items, value, "Items"); FilterDomainChangeCallback(); }
        }

        public FilterDomainComponent()
        {
            SelectedQuantity = 0;
            Items = new Dictionary<string, SelectedItemObject<Models.DomainObject>>();
        }

        public SelectedItemObject<Models.DomainObject> GetItemDomain(Models.DomainObject domain)
        {
            if (Items.ContainsKey(domain.Name))
            {
                return Items[domain.Name];
            }
            // Unknown domains get a new item that is not stored in Items. Toggling it triggers a
            // recount.
            return new SelectedItemObject<Models.DomainObject>(domain, Color.Black, Color.White, callback: () => FilterDomainChangeCallback());
        }

        /// <summary>
        /// Recounts from scratch on each call, so the count matches Items even after a replacement.
        /// </summary>
        public void FilterDomainChangeCallback()
        {
            int newSelectedQty = 0;
            foreach (var item in Items)
            {
                if (item.Value.IsSelected)
                {
                    newSelectedQty++;
                }
            }
            SelectedQuantity = newSelectedQty;
        }

        public void Reset()
        {
            foreach (var item in Items.Values)
            {
                // Clears every selection through SetSelection rather than by setting IsSelected
                // directly.
                item.SetSelection(false);
            }
        }

        public bool IsCommentValid(Models.Comment comment)
        {
            // Looked up by the domain's name, so a domain missing from Items throws
            // KeyNotFoundException.
            return (Items[comment.Domain.Name].IsSelected || SelectedQuantity == 0);
        }

        public bool IsActionValid(Models.PCSAction action)
        {
            // Same rule as for comments, applied to the action's domain.
            return (Items[action.Domain.Name].IsSelected || SelectedQuantity == 0);
        }
    }
}
