/*
 * Popup page code-behind whose two close methods both hand dismissal to Constants.ClosePopup.
 */
using RenveTec.Logic.Behavior;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPopup : PopupPage
    {
        public NotificationsPopup()
        {
            // Builds the page from its compiled XAML.
            InitializeComponent();
        }

        /// <summary>
        /// The sender and EventArgs signature lets markup events call this; both arguments are
        /// ignored.
        /// </summary>
        public void ClosePopup(object sender, System.EventArgs args)
        {
            Constants.ClosePopup();
        }

        public void ClosePopupSlide()
        {
            Constants.ClosePopup();
        }
    }
}
