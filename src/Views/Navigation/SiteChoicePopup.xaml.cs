/*
 * Popup page built from compiled XAML, with a handler that passes closing to a shared helper.
 */
using System.Runtime;
using RenveTec.Helpers;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Navigation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiteChoicePopup : PopupBase
    {
	    public void ClosePopup(object sender, System.EventArgs args)
	    {
		    Constants.ClosePopup();
        }
        public SiteChoicePopup ()
		{
			// Loads the XAML layout; it must run before any of the popup's elements are used.
			InitializeComponent ();
		}
	}
}
