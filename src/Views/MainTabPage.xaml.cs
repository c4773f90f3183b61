/*
 * Tabbed page built from compiled XAML whose method swaps the application's root page for one of
 * its child tabs.
 */
using RenveTec.Logic.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainTabPage : TabbedPage
    {
        public MainTabPage()
        {
            InitializeComponent();
        }

        public void NavigateToChildren(TabAvailable tabToGo)
        {
            // The enum's integer value indexes Children, so enum order must match tab order; the
            // child replaces this page as root.
            Application.Current.MainPage = Children[(int)tabToGo];
        }
    }
}
