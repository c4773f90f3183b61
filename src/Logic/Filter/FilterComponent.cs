/*
 * Multi-select filter over string keys, each backed by a SelectedItemObject. Confirm stores each
 * key's selection in OldItemsState, and Cancel restores those values. SetLabelAndQuantity recounts
 * the selection, builds the summary label and then runs the optional callback given to the
 * constructor. IsValid and GetSelectedItems let callers test entries or read the chosen keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RenveTec.Logic.SelectionComponents;
using Xamarin.Forms;

namespace RenveTec.Logic.Filter
{
    public class FilterComponent : BaseNotifyPropertyChanged
    {
        private string _label;
        private Action Callback;
        public ICommand CheckUnCheckAllCommand { get; private set; }

        public string Label
        {
            get => _label;
            set => Set(ref _label, value, "Label");
        }

        /// <summary>
        /// Last confirmed selection per key. Keys are added or overwritten but never removed.
        /// </summary>
        public Dictionary<string, bool> OldItemsState { get; set; }

        /// <summary>
        /// Set only by SetLabelAndQuantity and raises no change notification.
        /// </summary>
        public int SelectedQuantity { get; set; }

        public Dictionary<string, SelectedItemObject<string>> _items;

        public Dictionary<string, SelectedItemObject<string>> Items
        {
            get => _items;
            set => Set(ref _items, value, "Items");
        }

        public ICommand ConfirmCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public FilterComponent(Action callback = null)
        {
            Label = TranslateManager.GetString("None");
            SelectedQuantity = 0;
            OldItemsState = new Dictionary<string, bool>();
            Items = new Dictionary<string, SelectedItemObject<string>>();

            CheckUnCheckAllCommand = new Command(() => CheckUnCheckAll());
            Callback = callback;
            // Confirm only takes the snapshot. The label already reflects the live selection.
            ConfirmCommand = new Command(() =>
            {
                SetOldItemsState();
            });

            CancelCommand = new Command(() =>
            {
                if (OldItemsState is null)
                    return;

                foreach (var item in Items)
                {
                    // Keys with no saved state keep their current selection.
                    if (OldItemsState.TryGetValue(item.Key, out bool isSelected))
                    {
                        item.Value.SetSelection(isSelected);
                    }
                }
                SetLabelAndQuantity();
            });
        }

        public void SetBaseItems(Dictionary<string, SelectedItemObject<string>> baseItems)
        {
            // Newly supplied items are treated as already confirmed before the label is built.
            Items = baseItems;
            SetOldItemsState();
            SetLabelAndQuantity();
        }

        private void SetOldItemsState()
        {
            foreach (var item in Items)
            {
                // Either branch just stores the current selection. The lookup only decides between
                // overwrite and add.
                if (OldItemsState.TryGetValue(item.Key, out bool isSelected))
                {
                    OldItemsState[item.Key] = item.Value.IsSelected;
                }
                else
                {
                    OldItemsState.Add(item.Key, item.Value.IsSelected);
                }
            }
        }

        public void SetAllSelected()
        {
            foreach (var item in Items)
            {
                // Sets IsSelected directly and snapshots, but does not recompute the label or the
                // quantity.
                item.Value.IsSelected = true;
            }

            SetOldItemsState();
        }

        public void SetLabelAndQuantity()
        {
            string label = "";
            int quantity = 0;
            foreach (var item in Items)
            {
                if (item.Value.IsSelected)
                {
                    if (quantity != 0)
                    {
                        label += ", ";
                    }
                    // Shows the translation of the item's value, falling back to the raw value
                    // when no translation exists.
                    label += TranslateManager.GetString(item.Value.ObjectItem) ?? item.Value.ObjectItem;
                    quantity += 1;
                }
            }
            // The order of checks matters. All selected gives "All", none gives "None", more than
            // two gives a count like "3 Selected", and one or two keep the joined names such as
            // "A, B". With no items, 0 equals 0 and the result is "All".
            if (quantity == Items.Count)
            {
                label = TranslateManager.GetString("All");
            }
            else if (quantity == 0)
            {
                label = TranslateManager.GetString("None");
            }
            else if (quantity > 2)
            {
                label = quantity.ToString() + " " + TranslateManager.GetString("Selected");
            }
            Label = label;
            SelectedQuantity = quantity;

            Callback?.Invoke();
        }

        public void CheckUnCheckAll()
        {
            bool selectAll = true;
            // Uses the last computed count, so when everything is selected this clears all, and
            // otherwise it selects all.
            if (Items.Count == SelectedQuantity)
            {
                selectAll = false;
            }

            foreach (var item in Items.Values)
            {
                item.SetSelection(selectAll);
            }
            SetLabelAndQuantity();
        }

        public void Reset()
        {
            foreach (var item in Items)
            {
                item.Value.SetSelection(false);
            }
        }

        public SelectedItemObject<string> GetItemFilter(string key, int leftPadding = 0)
        {
            if (Items.ContainsKey(key))
            {
                return Items[key];
            }
            // An unknown key gets a new item that is not added to Items. Its callback still
            // refreshes this filter's label and count.
            return new SelectedItemObject<string>(key, Color.Black, Color.White, callback: () => SetLabelAndQuantity(), leftPadding: leftPadding);
        }

        public bool IsValid(string key)
        {
            // An empty selection lets every key pass. A key missing from Items makes the
            // dictionary indexer throw KeyNotFoundException.
            return (Items[key].IsSelected || SelectedQuantity == 0);
        }

        public List<string> GetSelectedItems()
        {
            return Items
                    .Where(i => i.Value.IsSelected)
                    .Select(i => i.Key)
                    .ToList();
        }
    }
}
