using System.Reflection;
using System.Windows.Input;

namespace RenveTec.Logic.SelectionComponents
{
    /// <summary>
    /// Only one can be selected at the same time
    /// </summary>
    public class SelectedItemObjectUnique<T> : SelectedItem
    {
        public T ObjectItem { get; set; }
        public Action Callback { get; set; }
        public ICommand Command { get; }
        public string CompareProperty { get; set; }
        public Dictionary<string, SelectedItemObjectUnique<T>> DictionaryReference { get; set; }

        /// <summary>
        /// DictionaryReference has to be the collection that holds this item, so that selecting it
        /// can unselect the others.
        /// </summary>
        public SelectedItemObjectUnique(T objectItem, Color textColor, Color backgroundColor, Dictionary<string, SelectedItemObjectUnique<T>> dictionaryReference = null,  Action callback = null, string compareProperty = "Name") : base(textColor, backgroundColor)
        {
            ObjectItem = objectItem;
            Command = new Command(() => SetSelectionUnique());
            IsSelected = false;
            Callback = callback;
            CompareProperty = compareProperty;
            DictionaryReference = dictionaryReference;
        }

        /// <summary>
        /// Change Selection, unselect others if DictionaryReference is not null, then launch callback
        /// </summary>
        public void SetSelectionUnique()
        {
            SetSelection(true);
            if (DictionaryReference is  null) { Callback?.Invoke(); return; }
            string key;
            var type = ObjectItem.GetType();
            if (type == typeof(string))
                key = (string)(object)ObjectItem;
            else if (type.IsEnum)
                key = System.Enum.GetName(typeof(T), ObjectItem);
            else
                key = type.GetProperty(CompareProperty).GetValue(ObjectItem).ToString();
            foreach (var entry in DictionaryReference)
                if (entry.Key != key)
                    entry.Value.SetSelection(false);
            // The callback runs once the others are unselected, so it sees this item as the only selected one.
            Callback?.Invoke();
        }

        /// <summary>
        /// Change Selection without callback
        /// </summary>
        public void SetSelection(bool nextState)
        {
            IsSelected = nextState;
            if (IsSelected)
                BackgroundColor = Constants.GetColor("BlueTheme");
            else
                BackgroundColor = Color.White;
        }
    }
}
