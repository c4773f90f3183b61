/*
 * Builds a keyed set of single-selection items from a list and tracks the chosen one. Each item is
 * keyed by GetKey and wired to SetSelected, so picking it sets Selected and calls Callback with
 * the key. OldSelected keeps the last confirmed choice: the confirm command moves it to Selected,
 * and the cancel command reselects it by key.
 */
using RenveTec.Helpers;
using RenveTecCommon.Models;
using System.Windows.Input;

namespace RenveTec.Logic.SelectionComponents
{
    public class ObjectSelection<T> : BaseNotifyPropertyChanged
    {
        public ObservableDictionary<string, SelectedItemObjectUnique<T>> Items { get; set; } = new ObservableDictionary<string, SelectedItemObjectUnique<T>>();
        public SelectedItemObjectUnique<T> OldSelected { get; set; }
        private SelectedItemObjectUnique<T> _selected;
        public SelectedItemObjectUnique<T> Selected
        {
            get { return _selected; }
            set
            {
                Set(ref _selected, value);
                // Only the first assignment seeds OldSelected. Later assignments leave it for
                // ConfirmCommand to update, so cancelling can return to it.
                if (OldSelected == null) OldSelected = value;
            }
        }
        public bool ManuallyEdited { get; set; }
        public Action<string> Callback { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ObjectSelection(List<T> list = null, string propertyToUse = "Name", bool isEnum = false, string keyToSelect = null, Action<string> callback = null, Action confirmCallback = null)
        {
            ConfirmCommand = new Command(() =>
            {
                OldSelected = Selected;
                confirmCallback?.Invoke();
            });

            CancelCommand = new Command(() =>
            {
                if (OldSelected is not null)
                {
                    var key = GetKey(OldSelected.ObjectItem, isEnum, propertyToUse);
                    SetSelectedKey(key);
                }
            });

            if (list == null) list = new List<T>();

            Callback = callback;

            foreach (T item in list)
            {
                string key = GetKey(item, isEnum, propertyToUse);

                Items.Add(key, GenerateItem(item, key));
            }

            // With no key given, the first entry is chosen. A given key that is not in Items
            // leaves Selected null.
            if (Items.Count > 0 && keyToSelect == null)
                SetSelectedKey(Items.First().Key);

            if (keyToSelect != null)
                SetSelectedKey(keyToSelect);
        }

        /// <summary>
        /// An enum value gives its member name and a string is its own key. Any other item gives
        /// the value of the named property, read by reflection and cast to string.
        /// </summary>
        private string GetKey(T item, bool isEnum, string propertyToUse)
        {
            if (isEnum) return System.Enum.GetName(typeof(T), item);
            if (propertyToUse is null || item.GetType() == typeof(string))
                return (string)(object)item;
            return (string)item.GetType().GetProperty(propertyToUse).GetValue(item);
        }

        public SelectedItemObjectUnique<T> GenerateItem(T obj, string key)
        {
            return new SelectedItemObjectUnique<T>(obj, Color.Black, Color.White, this.Items,
            () =>
            {
                SetSelected(key);
            }, "Name");
        }

        public void SetSelected(string key)
        {
            Selected = Items[key];
            Callback?.Invoke(key);
        }

        public void SetSelectedKey(string key)
        {
            // This goes through the item's SetSelectionUnique, which unselects every other entry
            // of Items and runs the item's callback. So Callback also fires before Selected is set
            // here. An unknown key does nothing.
            if (Items.TryGetValue(key, out SelectedItemObjectUnique<T> value))
            {
                Items[key].SetSelectionUnique();
                Selected = Items[key];
            }
        }

        public void SetManuallyEdited()
        {
            ManuallyEdited = true;
        }
    }
}
