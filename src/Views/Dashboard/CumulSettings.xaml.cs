/*
 * Code-behind for a popup that passes a caller-supplied command to its XAML-set view model and
 * closes through a shared helper.
 */
using System.Windows.Input;
using RenveTec.ViewModels.Dashboard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Views.Dashboard;
using RenveTec.Translate;
using Rg.Plugins.Popup.Pages;

namespace RenveTec.Views.Dashboard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CumulSettings : PopupPage
    {
        private CumulSettingsVM CurrBindingContext;
        public CumulSettings(ICommand updateAggregateCommand)
        {
            InitializeComponent();
            // Runs after InitializeComponent because the XAML sets the binding context; a context
            // that is not a CumulSettingsVM gives null here.
            CurrBindingContext = this.BindingContext as CumulSettingsVM;
            CurrBindingContext.UpdateAggregateCommand = updateAggregateCommand;
        }
        private void ClosePopup(object sender, System.EventArgs e)
        {
            Constants.ClosePopup();
        }
    }
}
