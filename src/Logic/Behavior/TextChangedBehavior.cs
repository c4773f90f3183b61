/*
 * Runs a SearchBar's SearchCommand with the new text on every keystroke, so a search is not
 * limited to the moment the user submits.
 */
using Xamarin.Forms;

namespace RenveTec.Logic.Behavior
{
    class TextChangedBehavior : Behavior<SearchBar>
    {
        protected override void OnAttachedTo(SearchBar bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += Bindable_TextChanged;
        }

        protected override void OnDetachingFrom(SearchBar bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribing on detach keeps the bar from holding on to this handler.
            bindable.TextChanged -= Bindable_TextChanged;
        }

        private void Bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as SearchBar).SearchCommand?.Execute(e.NewTextValue);
        }
    }
}
