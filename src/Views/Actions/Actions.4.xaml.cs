using RenveTec.ViewModels.Actions;
using RenveTec.Views.Extensions;
using RenveTec.Views.ResidentInformation;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Actions : ContentPage {

        public Actions() {
            
            // Builds the page from its XAML; named elements are null until this call returns.
            InitializeComponent();
        
        }

    }
}
