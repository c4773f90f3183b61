/*
 * Wraps an object as a selectable item whose Command toggles the selection and runs Callback on
 * each click. Padding holds only a left inset.
 */
using System.Windows.Input;

namespace RenveTec.Logic.SelectionComponents
{
    /// <summary>
    /// TextColor update, IsSelected, Color update, and callback on clicked
    /// </summary>
    public class SelectedItemObject<T> : SelectedItem
    {
        public T ObjectItem { get; set; }

        public Action Callback { get; set; }

        public Thickness Padding { get; set; }

        public ICommand Command { get; } 

        public SelectedItemObject(T objectItem, Color textColor, Color backgroundColor, Action callback = null, int leftPadding = 0) :
            base(textColor, backgroundColor)
        {
            ObjectItem = objectItem;
            IsSelected = false;
            Callback = callback;
            Padding = new Thickness(leftPadding, 0, 0, 0);

            // Each command run flips IsSelected, so two clicks return the item to its first state,
            // calling Callback each time.
            Command = new Command(() => SetSelection());

            // SetSelection(false) invokes Callback, so a supplied callback already runs once while
            // the item is being built.
            SetSelection(false);
        }

        /// <summary>
        /// Change Selection and launch callback
        /// </summary>
        private void SetSelection()
        {
            IsSelected = !IsSelected;
            BackgroundColor = IsSelected ? Constants.GetColor("BlueTheme") : Color.White;
            Callback?.Invoke();
        }
        public void SetSelection(bool nextState)
        {
            IsSelected = nextState;
            BackgroundColor = IsSelected ? Constants.GetColor("BlueTheme") : Color.White;
            Callback?.Invoke();
        }
    }
}
