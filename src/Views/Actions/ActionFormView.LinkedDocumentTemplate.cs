/*
 * Builds the row template for a page's linked-document list and resolves theme colours for it.
 * Each row is a horizontal flex layout holding an icon and a name bound to the row item, plus a
 * manage label and a download icon. Both tap targets send the row item to commands found on the
 * page element named RootContext rather than on the item. FindStaticResource checks the page's
 * resources first and only then the application's.
 */
using RenveTec.Translate;
using RenveTec.ViewModels.Actions;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    public partial class ActionFormView : ContentPage
    {
        private DataTemplate CreateLinkedDocumentTemplate()
        {
            // The factory runs once for each row created, so every row gets its own labels and tap
            // recognizers.
            return new DataTemplate(() =>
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
                // A relative basis is a fraction of the row width, so 0.1f gives the icon one
                // tenth of the row.
                FlexLayout.SetBasis(iconLabel, new FlexBasis(0.1f, true));
                iconLabel.SetBinding(Label.TextProperty, "Icon");
                layout.Children.Add(iconLabel);

                var nameLabel = new Label
                {
                    LineBreakMode = LineBreakMode.MiddleTruncation,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15,
                    TextColor = Color.White,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // MiddleTruncation keeps the start and end of a long name visible within its
                // half-width basis.
                FlexLayout.SetBasis(nameLabel, new FlexBasis(0.5f, true));
                nameLabel.SetBinding(Label.TextProperty, "TranslatedName");
                layout.Children.Add(nameLabel);

                // Looked up while the row is being built, so the page's named element must already
                // exist by then.
                var rootContext = this.FindByName<object>("RootContext");

                var manageLabel = new Label
                {
                    Text = Lang.Manage,
                    TextColor = (Color)FindStaticResource("BlueTheme"),
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                FlexLayout.SetBasis(manageLabel, new FlexBasis(0.2f, true));
                TouchEffect.SetNativeAnimation(manageLabel, true);
                var manageTap = new TapGestureRecognizer();
                // Binding against rootContext makes the command resolve on that element instead of
                // on the row item.
                manageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ManageLinkedDocumentCommand", source: rootContext));
                // "." passes the row's whole binding context, the document item, as the command
                // parameter.
                manageTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                manageLabel.GestureRecognizers.Add(manageTap);
                layout.Children.Add(manageLabel);

                var downloadLabel = new Label
                {
                    Text = "\uF33D",
                    FontFamily = "FontAwesomeRegular",
                    TextColor = (Color)FindStaticResource("BlueTheme"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                FlexLayout.SetBasis(downloadLabel, new FlexBasis(0.2f, true));
                TouchEffect.SetNativeAnimation(downloadLabel, true);
                var downloadTap = new TapGestureRecognizer();
                downloadTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DownloadLinkedDocumentCommand", source: rootContext));
                downloadTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                downloadLabel.GestureRecognizers.Add(downloadTap);
                layout.Children.Add(downloadLabel);

                return layout;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page resources take precedence, so a page-level key with the same name shadows the
            // application-wide one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
