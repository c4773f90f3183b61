/*
 * Builds in code one collapsible row of the comment list, binding every control to the item's
 * "Value" object. The header shows the date, the domain and poste icons, a document marker, a
 * one-line content preview and a rotating glyph, laid out in a FlexLayout inside a rounded Frame.
 * The body comes from LoadDataTemplate. Converters and colours come from GetResource, which checks
 * the page's resources before the application's.
 */
using Newtonsoft.Json;
using RenveTec.Models;
using System;
using System.Net.Http;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    public partial class Comments : ContentPage
    {
        /// <summary>
        /// Construction d'une ligne de commentaire dépliable
        /// </summary>
        /// <returns></returns>
        private Expander CreateCommentExpander()
        {
            var expander = new Expander();
            // Every path starts with "Value.", so each item's data sits under its Value property.
            // The expanded state lives on that object rather than only in the control.
            expander.SetBinding(Expander.IsExpandedProperty, "Value.IsExpanded");

            var header = new Frame
            {
                CornerRadius = 5,
                Padding = new Thickness(0),
                HeightRequest = 35,
                HasShadow = false
            };
            // The "." path hands the converter the whole item, with CommentCollection as the
            // parameter. The background colour can therefore depend on both the item and the
            // collection it belongs to.
            header.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".",
                    converter: (IValueConverter)GetResource("AlternativeRowColorConverter"),
                    converterParameter: CommentCollection));

            var flex = new FlexLayout
            {
                JustifyContent = FlexJustify.SpaceBetween,
                AlignItems = FlexAlignItems.Center,
                Padding = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center
            };

            var infos = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // The basis is relative, so this block takes 60% of the row's width. The preview takes
            // 30% and the glyph 10%, which makes 100% in total, and SpaceBetween leaves no free
            // space to share.
            FlexLayout.SetBasis(infos, new FlexBasis(0.6f, true));

            var dateLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 10,
                Padding = new Thickness(5, 0, 5, 0)
            };
            dateLabel.SetBinding(Label.TextProperty, "Value.FormattedDate");
            infos.Children.Add(dateLabel);

            var domainLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                Padding = new Thickness(5, 0, 5, 0)
            };
            domainLabel.SetBinding(Label.TextProperty, "Value.Domain.Icon");
            domainLabel.SetBinding(Label.TextColorProperty, "Value.Domain.HexColor");
            infos.Children.Add(domainLabel);

            var posteLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                Padding = new Thickness(5, 0, 5, 0)
            };
            posteLabel.SetBinding(Label.TextProperty, "Value.Poste.Icon");
            posteLabel.SetBinding(Label.TextColorProperty, "Value.Poste.HexColor");
            infos.Children.Add(posteLabel);

            var documentLabel = new Label
            {
                Text = FileConstants.Doc_icon,
                FontFamily = "FontAwesomeSolid",
                TextColor = (Color)GetResource("BlueTheme"),
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 15,
                Padding = new Thickness(5, 0, 5, 0)
            };
            // The icon text never changes; only its visibility is bound, so the marker appears
            // just when the comment has a document.
            documentLabel.SetBinding(VisualElement.IsVisibleProperty, "Value.VM.HasDocument");
            infos.Children.Add(documentLabel);

            flex.Children.Add(infos);

            var contentLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                FontSize = 15,
                Padding = new Thickness(5, 0, 5, 0)
            };
            // The 30% basis together with TailTruncation keeps a long comment on one cut-off line
            // instead of pushing the glyph out of the header.
            FlexLayout.SetBasis(contentLabel, new FlexBasis(0.3f, true));
            contentLabel.SetBinding(Label.TextProperty, "Value.VM.Content");
            // The inverted IsExpanded binding shows the preview only while the row is collapsed,
            // so the text is not shown twice once the full body is open.
            contentLabel.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("Value.IsExpanded",
                    converter: (IValueConverter)GetResource("InverseBoolConverter")));
            flex.Children.Add(contentLabel);

            var chevronLabel = new Label
            {
                Text = "\uF077",
                FontFamily = "FontAwesomeSolid",
                FontSize = 10,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            FlexLayout.SetBasis(chevronLabel, new FlexBasis(0.1f, true));
            // The glyph itself stays fixed; its rotation follows Value.ChevronRotation, so turning
            // it is left to the bound object.
            chevronLabel.SetBinding(VisualElement.RotationProperty, "Value.ChevronRotation");
            flex.Children.Add(chevronLabel);

            header.Content = flex;
            expander.Header = header;
            expander.ContentTemplate = LoadDataTemplate();

            return expander;
        }

        /// <summary>
        /// Recherche d'une ressource de la page ou de l'application
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private object GetResource(string key)
        {
            // Page resources come first, so a page entry overrides an application entry with the
            // same key. The null check covers a page that defines no resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // This indexer throws when the key is missing. The casts in CreateCommentExpander also
            // fail if the resource has the wrong type.
            return Application.Current.Resources[key];
        }
    }
}
