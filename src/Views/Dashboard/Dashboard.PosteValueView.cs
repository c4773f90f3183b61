/*
 * Builds one row for a poste value as a horizontal flex layout of an icon label, a value label and
 * an empty spacer. Row size, colour, icon and value text bind to the row's own binding context.
 * Both labels' font sizes instead bind to the RatioFontSize of the element named RootContext.
 */
using RenveTec.Helpers;
using RenveTec.Translate;
using RenveTec.ViewModels.Dashboard;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
    public partial class Dashboard : ContentPage
    {
        private View CreatePosteValueView()
        {
            // Looked up once so both labels share this element as their font-size binding source.
            var rootContext = this.FindByName<object>("RootContext");

            var row = new FlexLayout
            {
                Margin = new Thickness(0, 1, 0, 1),
                JustifyContent = FlexJustify.SpaceBetween,
                AlignContent = FlexAlignContent.Center
            };
            // The row's share of its parent flex layout comes from the item's HeightPercent.
            row.SetBinding(FlexLayout.BasisProperty, "HeightPercent");
            row.SetBinding(VisualElement.BackgroundColorProperty, "HexColor");

            var iconLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Relative bases of 0.2, 0.6 and 0.2 split the row into 20%, 60% and 20% of its width.
            FlexLayout.SetBasis(iconLabel, new FlexBasis(0.2f, true));
            iconLabel.SetBinding(Label.TextProperty, "Poste.Icon");
            iconLabel.SetBinding(Label.FontSizeProperty, new Binding("RatioFontSize", source: rootContext));
            row.Children.Add(iconLabel);

            var valueLabel = new Label
            {
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(valueLabel, new FlexBasis(0.6f, true));
            valueLabel.SetBinding(Label.TextProperty, "DisplayedValueString");
            valueLabel.SetBinding(Label.FontSizeProperty, new Binding("RatioFontSize", source: rootContext));
            row.Children.Add(valueLabel);

            // The empty label mirrors the icon's 20% so the value stays centred.
            var spacerLabel = new Label();
            FlexLayout.SetBasis(spacerLabel, new FlexBasis(0.2f, true));
            row.Children.Add(spacerLabel);

            return row;
        }
    }
}
