/*
 * Builds, in code, the row template for a list of media items on the document form page.
 * Converters and colors come from a lookup that tries page resources and then application
 * resources. Each row is a frame holding a three-column grid, and columns 1 and 2 each hold two
 * overlapping groups of views: a read-only name and link display with edit, show and delete icons,
 * and an editable name and link form with confirm and cancel icons. The item's NameEditEnable flag
 * drives the visibility of both groups. Tap commands are resolved against the element named
 * RootContext, and each tap passes the row's own item as the command parameter.
 */
using RenveTec.Translate;
using RenveTec.ViewModels.Documents;
using RenveTecCommon.Enum;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Documents
{
    public partial class DocumentFormView : ContentPage
    {
        //Methods
        private object FindResource(string key)
        {
            // Page resources are checked first, so a key defined on this page wins over an
            // application-wide entry with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // If the key is found nowhere, or Application.Current or its Resources is null, the
            // null-conditional call is skipped or fails and appValue stays null, so the method
            // returns null rather than throwing.
            object appValue = null;
            Application.Current?.Resources?.TryGetValue(key, out appValue);
            return appValue;
        }

        private DataTemplate CreateMediaItemTemplate()
        {
            // The factory runs once for each row the list creates, so the resource lookups and
            // every view below are built fresh per row and never shared between items.
            return new DataTemplate(() =>
            {
                // The name is looked up each time the template runs, so the element called
                // RootContext must already exist on the page when rows are created.
                var rootContext = FindByName("RootContext");
                var inverseBoolConverter = (IValueConverter)FindResource("InverseBoolConverter");
                var enumEqualConverter = (IValueConverter)FindResource("EnumEqualConverter");
                // Casting to Color unboxes the lookup result, so a missing key (null) throws here;
                // these color keys must exist in page or application resources.
                var blueTheme = (Color)FindResource("BlueTheme");
                var extraLightGray = (Color)FindResource("ExtraLightGray");
                var fadRed = (Color)FindResource("FadRed");

                TapGestureRecognizer CreateTap(string commandPath)
                {
                    var tap = new TapGestureRecognizer();
                    // The command path is read from rootContext, not from the row item, so every
                    // command named below lives on that shared object.
                    tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: rootContext));
                    // The path "." binds to the row's own binding context, so the command receives
                    // the tapped media item.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                    return tap;
                }

                Label CreateActionLabel(string glyph, string fontFamily, Color color, double fontSize, Thickness padding)
                {
                    var label = new Label
                    {
                        Text = glyph,
                        FontFamily = fontFamily,
                        TextColor = color,
                        FontSize = fontSize,
                        Padding = padding,
                        VerticalTextAlignment = TextAlignment.Center
                    };
                    // Turns on the toolkit's native touch animation, giving each action icon
                    // platform press feedback.
                    TouchEffect.SetNativeAnimation(label, true);
                    return label;
                }

                var frame = new Frame
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    CornerRadius = 5,
                    BackgroundColor = (Color)FindResource("VeryDarkTheme"),
                    HasShadow = false
                };

                var grid = new Grid();
                // Star weights split the row width proportionally; for example, a 300-unit-wide
                // grid gives columns of 30, 180 and 90.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

                // Icon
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
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                TouchEffect.SetNativeAnimation(iconLabel, true);
                grid.Children.Add(iconLabel);

                // Name and link display
                var displayStack = new StackLayout();
                Grid.SetRow(displayStack, 0);
                Grid.SetColumn(displayStack, 1);
                // Goes through the inverse converter, while the edit group below binds the same
                // flag directly, so the display group and the edit group are tied to opposite
                // values of NameEditEnable.
                displayStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: inverseBoolConverter));

                var nameLabel = new Label
                {
                    HeightRequest = 40,
                    TextColor = extraLightGray,
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                displayStack.Children.Add(nameLabel);

                var linkLabel = new Label
                {
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = extraLightGray,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                linkLabel.SetBinding(Label.TextProperty, new Binding("Link"));
                // The converter compares FileType with the parameter MobileFileType.Link, so the
                // link line is visible only for link items.
                linkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: enumEqualConverter, converterParameter: MobileFileType.Link));
                displayStack.Children.Add(linkLabel);
                grid.Children.Add(displayStack);

                // Display actions
                var displayActions = new FlexLayout
                {
                    JustifyContent = FlexJustify.End,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(displayActions, 0);
                Grid.SetColumn(displayActions, 2);
                displayActions.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: inverseBoolConverter));

                // The glyph strings are code points drawn by the named icon font family, so
                // changing the font family changes which icon appears.
                var editLabel = CreateActionLabel("\uF044", "FontAwesomeRegular", Color.White, 20, new Thickness(5, 0, 5, 0));
                editLabel.HorizontalTextAlignment = TextAlignment.Center;
                // The confirm icon in edit mode binds this same SetFileNameEditEnable command; how
                // each tap changes NameEditEnable is up to that command.
                editLabel.GestureRecognizers.Add(CreateTap("SetFileNameEditEnable"));
                displayActions.Children.Add(editLabel);

                var showLabel = CreateActionLabel("\uF06E", "FontAwesomeRegular", blueTheme, 20, new Thickness(5, 0, 5, 0));
                showLabel.HorizontalTextAlignment = TextAlignment.Center;
                // The show icon is only visible when the item's IsShowable is true.
                showLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowable"));
                showLabel.GestureRecognizers.Add(CreateTap("ShowMediaCommand"));
                displayActions.Children.Add(showLabel);

                var deleteLabel = CreateActionLabel("\uF1F8", "FontAwesomeSolid", fadRed, 20, new Thickness(5, 0, 5, 0));
                deleteLabel.HorizontalTextAlignment = TextAlignment.Center;
                // Deletion passes only the item; any confirmation or list update is left to
                // DeleteMediaCommand.
                deleteLabel.GestureRecognizers.Add(CreateTap("DeleteMediaCommand"));
                displayActions.Children.Add(deleteLabel);
                grid.Children.Add(displayActions);

                // Name and link editing
                var editStack = new StackLayout();
                Grid.SetRow(editStack, 0);
                Grid.SetColumn(editStack, 1);
                // The edit group sits in the same cell as displayStack, and the two are only told
                // apart by their visibility bindings.
                editStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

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
                // Entry.Text binds two-way by default, so typing writes straight into the item's
                // Name before any confirm or cancel tap.
                nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
                editStack.Children.Add(nameEntry);

                var linkEntry = new Entry
                {
                    HeightRequest = 40,
                    Placeholder = Lang.Link,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = 15,
                    PlaceholderColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                // Same FileType check as the display link label, so the link field is only
                // editable for link items.
                linkEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: enumEqualConverter, converterParameter: MobileFileType.Link));
                linkEntry.SetBinding(Entry.TextProperty, new Binding("Link"));
                editStack.Children.Add(linkEntry);
                grid.Children.Add(editStack);

                // Edit actions
                var editActions = new FlexLayout
                {
                    JustifyContent = FlexJustify.Center,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(editActions, 0);
                Grid.SetColumn(editActions, 2);
                editActions.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

                // Edit-mode icons use a larger size (25) and wider padding (10) than the
                // display-mode icons.
                var confirmLabel = CreateActionLabel("\uF00C", "FontAwesomeRegular", blueTheme, 25, new Thickness(10, 0, 10, 0));
                confirmLabel.GestureRecognizers.Add(CreateTap("SetFileNameEditEnable"));
                editActions.Children.Add(confirmLabel);

                var cancelLabel = CreateActionLabel("\uF00D", "FontAwesomeRegular", fadRed, 25, new Thickness(10, 0, 10, 0));
                // Cancel uses its own command, separate from confirm, so any handling of the name
                // typed through the two-way binding is left to CancelFileNameEditEnable.
                cancelLabel.GestureRecognizers.Add(CreateTap("CancelFileNameEditEnable"));
                editActions.Children.Add(cancelLabel);
                grid.Children.Add(editActions);

                // The frame is the root view the template returns; the grid and all its children
                // hang under it.
                frame.Content = grid;
                return frame;
            });
        }
    }
}
