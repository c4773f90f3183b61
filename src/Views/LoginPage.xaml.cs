/*
 * Builds the login page with a new view model, and gives that view model a command to show failure
 * alerts in the current language.
 */
namespace RenveTec.Views
{
    using System.Resources;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using RenveTec.ViewModels;
    using RenveTec.Translate;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginPageVM CurrBindingContext { get; }

        private ResourceManager TranslateManager = new ResourceManager(typeof(Lang));

        public LoginPage()
        {
            InitializeComponent();

            BindingContext = new LoginPageVM();
            CurrBindingContext = BindingContext as LoginPageVM;
            // Set only after the view model is built, so the view model can show alerts from this
            // point on.
            CurrBindingContext.ShowAlertCommand = new Command<string>(message =>
            {
                DisplayAlert(TranslateManager.GetString("Failed"), message, TranslateManager.GetString("Close"));
            });
        }
    }
}
