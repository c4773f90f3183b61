/*
 * Popup page for the treatment queue. Both close methods go through the shared
 * Constants.ClosePopup helper, and the back button and background overrides return false.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using RenveTec.ViewModels;

namespace RenveTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreatmentQueuePopup : PopupPage
    {
        private TreatmentQueueVM CurrBindingContext;

        public TreatmentQueuePopup()
        {
            InitializeComponent();
            // Read after InitializeComponent so a context assigned in XAML is already present; the
            // as-cast leaves this null if the context is not a TreatmentQueueVM.
            CurrBindingContext = base.BindingContext as TreatmentQueueVM;
        }

        /// <summary>
        /// Matches the event-handler signature so XAML can wire it to a tap or click.
        /// </summary>
        public void ClosePopup(object sender, System.EventArgs args)
        {
            Constants.ClosePopup();
        }

        public void ClosePopupSlide()
        {
            Constants.ClosePopup();
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
