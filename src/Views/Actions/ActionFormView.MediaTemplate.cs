/*
 * Builds the row template for a page's media list, where each item shows either a read-only view
 * or an inline edit form for its name and link. The item's NameEditEnable flag picks the mode, and
 * the two modes share the same grid columns. Colours and converters come from FindResource, which
 * checks the page's resources before the application's. AddTapCommand wires each tappable glyph to
 * a command on the page-level RootContext object and passes the tapped item as the parameter, so
 * one set of commands serves every row.
 */
using RenveTec.Translate;
using RenveTecCommon.Enum;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace RenveTec.Views.Actions
{
    public partial class ActionFormView : ContentPage
    {
        /// <summary>
        /// Returns a template whose factory runs once for each realised item, so the RootContext
        /// lookup and resource fetches repeat per row. The casts throw if a key resolves to a value
        /// of another type.
        /// </summary>
        private DataTemplate CreateMediaItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The item's own BindingContext is the media entry, so page commands must be
                // reached through this separate object rather than through a relative binding.
                var rootContext = this.FindByName<object>("RootContext");
                var inverseBoolConverter = (IValueConverter)FindResource("InverseBoolConverter");
                var enumEqualConverter = (IValueConverter)FindResource("EnumEqualConverter");
                var blueTheme = (Color)FindResource("BlueTheme");
                var extraLightGray = (Color)FindResource("ExtraLightGray");
                var fadRed = (Color)FindResource("FadRed");

                // Star widths are proportional, so on a 300-unit-wide row the columns come out at
                // 30, 180 and 90. Every child is placed in row 0, so the grid has a single
                // implicit row.
                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

                var iconLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = "FontAwesomeSolid",
                    TextColor = blueTheme,
                    FontSize = 15
                };
                Grid.SetRow(iconLabel, 0);
                Grid.SetColumn(iconLabel, 0);
                // The icon text comes from the item, so each file type can show its own glyph
                // while the font and colour stay fixed here.
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                TouchEffect.SetNativeAnimation(iconLabel, true);
                grid.Children.Add(iconLabel);

                var displayLayout = new StackLayout();
                Grid.SetRow(displayLayout, 0);
                Grid.SetColumn(displayLayout, 1);
                // The inverted flag hides this block while editing; editLayout in the same column
                // uses the flag directly, so only one of the two is visible at a time.
                displayLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: inverseBoolConverter));

                var nameLabel = new Label
                {
                    HeightRequest = 40,
                    TextColor = extraLightGray,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                displayLayout.Children.Add(nameLabel);

                var linkLabel = new Label
                {
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = extraLightGray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                linkLabel.SetBinding(Label.TextProperty, new Binding("Link"));
                // Shown only when the item's FileType equals MobileFileType.Link, so other file
                // types show just their name.
                linkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: enumEqualConverter, converterParameter: MobileFileType.Link));
                displayLayout.Children.Add(linkLabel);
                grid.Children.Add(displayLayout);

                var displayActions = new FlexLayout
                {
                    JustifyContent = FlexJustify.End,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(displayActions, 0);
                Grid.SetColumn(displayActions, 2);
                // Uses the same inverted flag as displayLayout so the view-mode buttons disappear
                // together with the read-only text.
                displayActions.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: inverseBoolConverter));

                var editLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "\uF044",
                    FontFamily = "FontAwesomeRegular",
                    TextColor = Color.White,
                    FontSize = 20,
                    Padding = new Thickness(5, 0, 5, 0)
                };
                TouchEffect.SetNativeAnimation(editLabel, true);
                // Bound to the same command as confirmLabel, so the command receives the item in
                // both modes.
                AddTapCommand(editLabel, rootContext, "SetFileNameEditEnable");
                displayActions.Children.Add(editLabel);

                var showLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "\uF06E",
                    FontFamily = "FontAwesomeRegular",
                    TextColor = blueTheme,
                    FontSize = 20,
                    Padding = new Thickness(5, 0, 5, 0)
                };
                TouchEffect.SetNativeAnimation(showLabel, true);
                // Hidden for items whose IsShowable is false, which leaves only the edit and
                // delete glyphs in the column.
                showLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowable"));
                AddTapCommand(showLabel, rootContext, "ShowMediaCommand");
                displayActions.Children.Add(showLabel);

                var deleteLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = "\uF1F8",
                    FontFamily = "FontAwesomeSolid",
                    TextColor = fadRed,
                    FontSize = 20,
                    Padding = new Thickness(5, 0, 5, 0)
                };
                TouchEffect.SetNativeAnimation(deleteLabel, true);
                AddTapCommand(deleteLabel, rootContext, "DeleteMediaCommand");
                displayActions.Children.Add(deleteLabel);
                grid.Children.Add(displayActions);

                // Occupies column 1 alongside displayLayout; the NameEditEnable binding keeps the
                // two from showing at once.
                var editLayout = new StackLayout();
                Grid.SetRow(editLayout, 0);
                Grid.SetColumn(editLayout, 1);
                editLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

                var nameEntry = new Entry
                {
                    HeightRequest = 40,
                    Placeholder = Lang.FileName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = 15,
                    PlaceholderColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                // Entry.Text binds two-way by default in Xamarin.Forms, so typed text is written
                // back to the item's Name while the user edits.
                nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
                editLayout.Children.Add(nameEntry);

                var linkEntry = new Entry
                {
                    HeightRequest = 40,
                    Placeholder = Lang.Link,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = 15,
                    PlaceholderColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Hidden for non-link items, matching linkLabel in view mode, so only link entries
                // expose a link field.
                linkEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: enumEqualConverter, converterParameter: MobileFileType.Link));
                linkEntry.SetBinding(Entry.TextProperty, new Binding("Link"));
                editLayout.Children.Add(linkEntry);
                grid.Children.Add(editLayout);

                // Centred, unlike displayActions, which is end-aligned, because it holds two
                // larger glyphs.
                var editActions = new FlexLayout
                {
                    JustifyContent = FlexJustify.Center,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(editActions, 0);
                Grid.SetColumn(editActions, 2);
                editActions.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

                var confirmLabel = new Label
                {
                    Text = "\uF00C",
                    FontFamily = "FontAwesomeRegular",
                    TextColor = blueTheme,
                    FontSize = 25,
                    Padding = new Thickness(10, 0, 10, 0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                TouchEffect.SetNativeAnimation(confirmLabel, true);
                // Uses the same command as editLabel; the command gets the item as its parameter
                // in both modes.
                AddTapCommand(confirmLabel, rootContext, "SetFileNameEditEnable");
                editActions.Children.Add(confirmLabel);

                var cancelLabel = new Label
                {
                    Text = "\uF00D",
                    FontFamily = "FontAwesomeRegular",
                    TextColor = fadRed,
                    FontSize = 25,
                    Padding = new Thickness(10, 0, 10, 0),
                    VerticalTextAlignment = TextAlignment.Center
                };
                TouchEffect.SetNativeAnimation(cancelLabel, true);
                // A separate command from the confirm path, so the page can treat leaving edit
                // mode without confirming differently.
                AddTapCommand(cancelLabel, rootContext, "CancelFileNameEditEnable");
                editActions.Children.Add(cancelLabel);
                grid.Children.Add(editActions);

                return grid;
            });
        }

        /// <summary>
        /// Page-level keys take precedence over application-level ones with the same name. The null
        /// check covers pages that define no resources of their own, so those lookups go straight
        /// to the application dictionary.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Binds Command against rootContext, but binds CommandParameter with no source. The
        /// parameter therefore resolves against the recognizer's inherited BindingContext, which is
        /// the list item. A tap on any row calls the shared page command with that row's media
        /// entry.
        /// </summary>
        private static void AddTapCommand(View view, object rootContext, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: rootContext));
            // "." binds to the binding context object itself rather than to one of its properties.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            view.GestureRecognizers.Add(tap);
        }
    }
}
