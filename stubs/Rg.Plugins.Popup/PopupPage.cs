// Stands in for the Rg.Plugins.Popup package (headless popup stack): the popup page.
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public ScaleAnimation Animation { get; set; }

        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}
