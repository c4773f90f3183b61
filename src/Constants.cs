using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace RenveTec
{
    public static class Constants
    {
        /// <summary>
        /// Shows the popup on top of the others; a popup already shown stays where it is.
        /// </summary>
        public static Task OpenPopup(PopupPage popup)
        {
            if (PopupNavigation.Instance.PopupStack.Contains(popup)) return Task.CompletedTask;
            return PopupNavigation.Instance.PushAsync(popup);
        }

        /// <summary>
        /// Closes the popup on top, if any.
        /// </summary>
        public static Task ClosePopup()
        {
            if (PopupNavigation.Instance.PopupStack.Count == 0) return Task.CompletedTask;
            return PopupNavigation.Instance.PopAsync();
        }

        public static Color GetColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Value of the named property, or default when there is none or it is not a T.
        /// </summary>
        public static T GetPropertyValue<T>(object obj, string propertyName)
        {
            PropertyInfo property = obj?.GetType().GetProperty(propertyName);
            return property?.GetValue(obj) is T value ? value : default;
        }
    }

    /// <summary>
    /// Icon (FontAwesome glyph) and colour of each domain, read by name through reflection.
    /// </summary>
    public static class DomainConstants
    {
        public static string Safety_icon = "\uf3ed";
        public static string Safety_hex = "#E74C3C";
        public static string Quality_icon = "\uf559";
        public static string Quality_hex = "#3498DB";
        public static string Cost_icon = "\uf155";
        public static string Cost_hex = "#F1C40F";
        public static string Delivery_icon = "\uf0d1";
        public static string Delivery_hex = "#9B59B6";
        public static string People_icon = "\uf0c0";
        public static string People_hex = "#E67E22";
        public static string Environment_icon = "\uf06c";
        public static string Environment_hex = "#27AE60";
        public static string All_icon = "\uf0c9";
        public static string All_hex = "#5BB7F6";
    }

    /// <summary>
    /// Icon and colour of each shift, read by name through reflection.
    /// </summary>
    public static class PosteConstants
    {
        public static string None_icon = "\uf185";
        public static string None_hex = "#5BB7F6";
        public static string Morning_icon = "\uf6c4";
        public static string Morning_hex = "#F39C12";
        public static string Afternoon_icon = "\uf185";
        public static string Afternoon_hex = "#E67E22";
        public static string Night_icon = "\uf186";
        public static string Night_hex = "#34495E";
    }

    /// <summary>
    /// Icon of each file type, read by name through reflection.
    /// </summary>
    public static class FileConstants
    {
        public static string Folder_icon = "\uf07b";
        public static string Doc_icon = "\uf15b";
        public static string Image_icon = "\uf1c5";
        public static string Vector_icon = "\uf5ee";
        public static string Link_icon = "\uf0c1";
        public static string Youtube_icon = "\uf167";
        public static string TableBinder_icon = "\uf1c3";
        public static string library_icon = "\uf02d";
    }
}
