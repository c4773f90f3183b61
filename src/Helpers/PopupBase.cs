namespace RenveTec.Helpers
{
    /// <summary>
    /// Base of the app's own popups that are declared in XAML as pages:PopupBase.
    /// </summary>
    public class PopupBase : Rg.Plugins.Popup.Pages.PopupPage
    {
    }
}
