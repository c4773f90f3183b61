/*
 * Builds the template for filter icons: each item becomes a centered, 35-unit-wide label in a
 * solid icon font, with its glyph, colors and tap command bound to paths under the item's Value.
 */
using RenveTec.Logic;
using RenveTec.Logic.Enum;
using RenveTec.Translate;
using RenveTecCommon.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    public partial class ActionFiltersPopup
    {
        private DataTemplate CreateFilterIconTemplate()
        {
            // The factory runs once for each displayed item, so every item gets its own label and
            // tap recognizer.
            return new DataTemplate(() =>
            {
                var iconLabel = new Label
                {
                    FontFamily = "FontAwesomeSolid",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    WidthRequest = 35d,
                    FontSize = 12d
                };
                // These paths resolve against the item bound to the label.
                iconLabel.SetBinding(Label.TextProperty, "Value.ObjectItem.Icon");
                iconLabel.SetBinding(Label.TextColorProperty, "Value.ObjectItem.HexColor");
                iconLabel.SetBinding(VisualElement.BackgroundColorProperty, "Value.BackgroundColor");

                var tapRecognizer = new TapGestureRecognizer();
                // Tapping anywhere on the label runs that item's bound Value.Command.
                tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "Value.Command");
                iconLabel.GestureRecognizers.Add(tapRecognizer);

                return iconLabel;
            });
        }
    }
}
