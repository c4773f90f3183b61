/*
 * Builds the row template for linked documents on the comment form in code. Each row is a
 * 30-unit-high horizontal flex layout holding an icon, a truncating name, a Manage link and a
 * download glyph. The two text labels bind to the row item's Icon and TranslatedName. Both tap
 * commands bind to RootContext and pass the row item itself as their parameter. The blue colour is
 * read from page resources first, then from application resources.
 */
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RenveTec.Translate;
using RenveTec.ViewModels.Comments;
using RenveTecCommon.Enum;

namespace RenveTec.Views.Comments
{
    public partial class CommentFormView : ContentPage
    {
        /// <summary>
        /// The expression-bodied property creates a new DataTemplate on every read, and that
        /// template calls CreateLinkedDocumentItem once for each row it realises.
        /// </summary>
        private DataTemplate LinkedDocumentTemplate => new DataTemplate(CreateLinkedDocumentItem);

        private View CreateLinkedDocumentItem()
        {
            var layout = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceBetween,
                HeightRequest = 30
            };

            var iconLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontFamily = "FontAwesomeSolid",
                FontSize = 25,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Relative bases of 0.1, 0.5, 0.2 and 0.2 add up to the full row width. A 300-unit row
            // gives 30/150/60/60, so SpaceBetween has no spare space to spread.
            FlexLayout.SetBasis(iconLabel, new FlexBasis(0.1f, true));
            iconLabel.SetBinding(Label.TextProperty, "Icon");
            layout.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontAttributes = FontAttributes.Bold,
                FontSize = 15,
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(nameLabel, new FlexBasis(0.5f, true));
            nameLabel.SetBinding(Label.TextProperty, "TranslatedName");
            layout.Children.Add(nameLabel);

            var manageLabel = new Label
            {
                Text = Lang.Manage,
                TextColor = GetBlueTheme(),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(manageLabel, new FlexBasis(0.2f, true));
            TouchEffect.SetNativeAnimation(manageLabel, true);
            var manageTap = new TapGestureRecognizer();
            // The command comes from RootContext because the row's own BindingContext is the
            // document item. The "." binding then passes that item to the command.
            manageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ManageLinkedDocumentCommand", source: RootContext));
            manageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            manageLabel.GestureRecognizers.Add(manageTap);
            layout.Children.Add(manageLabel);

            var downloadLabel = new Label
            {
                Text = "\uF33D",
                FontFamily = "FontAwesomeRegular",
                TextColor = GetBlueTheme(),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(downloadLabel, new FlexBasis(0.2f, true));
            TouchEffect.SetNativeAnimation(downloadLabel, true);
            var downloadTap = new TapGestureRecognizer();
            // Uses the same RootContext pattern as Manage, so the download command also receives
            // the row's document item.
            downloadTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DownloadLinkedDocumentCommand", source: RootContext));
            downloadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            downloadLabel.GestureRecognizers.Add(downloadTap);
            layout.Children.Add(downloadLabel);

            return layout;
        }

        private Color GetBlueTheme()
        {
            // Page resources win over application resources. The fallback indexer throws if the
            // application lacks "BlueTheme", and either cast throws if the value isn't a Color.
            if (Resources != null && Resources.TryGetValue("BlueTheme", out var value))
                return (Color)value;
            return (Color)Application.Current.Resources["BlueTheme"];
        }
    }
}
