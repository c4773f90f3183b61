/*
 * Builds code-defined DataTemplates for the action form page. One renders an item as a single
 * tappable icon cell; the other renders a pinned row with a fixed glyph beside the item's text.
 * Both bind against a Value property on each item's binding context, reading display data from
 * Value.ObjectItem and the tap action from Value.Command, so any item source fed to them must
 * expose that shape.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.ViewModels.Actions;
using Xamarin.Essentials;
using RenveTec.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace RenveTec.Views.Actions
{
    public partial class ActionFormView : ContentPage
    {
        public ActionFormView()
        {
            // InitializeComponent loads the XAML half of this partial class and must run before
            // any element it defines is touched.
            InitializeComponent();
        }

        private DataTemplate CreateIconItemTemplate()
        {
            // The factory lambda runs once per rendered item, so every item gets its own label and
            // gesture recognizer.
            return new DataTemplate(() =>
            {
                var iconLabel = new Label();
                // A relative basis of 0.1666 gives each icon about one sixth of the parent
                // FlexLayout's main axis.
                FlexLayout.SetBasis(iconLabel, new FlexBasis(0.1666f, true));
                iconLabel.SetBinding(Label.TextProperty, "Value.ObjectItem.Icon");
                iconLabel.FontFamily = "FontAwesomeSolid";
                // The glyph color comes from the object's own hex color, while the cell background
                // comes from the wrapper item.
                iconLabel.SetBinding(Label.TextColorProperty, "Value.ObjectItem.HexColor");
                iconLabel.SetBinding(VisualElement.BackgroundColorProperty, "Value.BackgroundColor");
                iconLabel.HorizontalTextAlignment = TextAlignment.Center;
                iconLabel.VerticalTextAlignment = TextAlignment.Center;
                iconLabel.WidthRequest = 50d;
                iconLabel.FontSize = 12d;

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "Value.Command");
                iconLabel.GestureRecognizers.Add(tapGesture);

                return iconLabel;
            });
        }

        /// <summary>
        /// Builds one row per pinned sub-area. The tap sits on the whole row, so touching the pin
        /// or the text runs the same command.
        /// </summary>
        private DataTemplate CreatePinnedAreaItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var rowLayout = new FlexLayout();
                rowLayout.HeightRequest = 40d;

                var tapGesture = new TapGestureRecognizer();
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "Value.Command");
                rowLayout.GestureRecognizers.Add(tapGesture);

                var pinLabel = new Label();
                // The relative bases 0.15 and 0.85 add up to 1, so the pin and the text together
                // fill the row.
                FlexLayout.SetBasis(pinLabel, new FlexBasis(0.15f, true));
                pinLabel.Text = "\uF08D";
                pinLabel.FontFamily = "FontAwesomeRegular";
                // The item's background color is used as the pin's text color over a fixed white
                // background, so the color shows in the glyph rather than behind it.
                pinLabel.SetBinding(Label.TextColorProperty, "Value.BackgroundColor");
                pinLabel.BackgroundColor = Color.White;
                pinLabel.HorizontalTextAlignment = TextAlignment.Center;
                pinLabel.VerticalTextAlignment = TextAlignment.Center;
                pinLabel.FontSize = 20d;
                rowLayout.Children.Add(pinLabel);

                var textLabel = new Label();
                FlexLayout.SetBasis(textLabel, new FlexBasis(0.85f, true));
                textLabel.SetBinding(Label.PaddingProperty, "Value.Padding");
                // Binding straight to ObjectItem shows its string form as the row text.
                textLabel.SetBinding(Label.TextProperty, "Value.ObjectItem");
                textLabel.SetBinding(VisualElement.IsEnabledProperty, "Value.IsEnabled");
                textLabel.TextColor = Color.Black;
                textLabel.BackgroundColor = Color.White;
                textLabel.HorizontalTextAlignment = TextAlignment.Start;
                textLabel.VerticalTextAlignment = TextAlignment.Center;
                textLabel.FontSize = 15d;
                rowLayout.Children.Add(textLabel);

                return rowLayout;
            });
        }
    }
}
