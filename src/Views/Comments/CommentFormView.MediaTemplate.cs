/*
 * Builds one attachment row in code as a three-column Grid: an icon, a text area and a set of
 * tap-able icon buttons. Columns 1 and 2 each hold two overlapping views that the item's
 * NameEditEnable value switches between a read mode (labels plus edit, show and delete) and an
 * edit mode (entries plus confirm and cancel). Every tap binds its command on the object named
 * RootContext and passes the row's item as the parameter. Resources and named objects are resolved
 * by walking parentValues, with FindResource then falling back to application resources; a miss in
 * either helper throws KeyNotFoundException.
 */
using System.Collections.Generic;
using RenveTec.Translate;
using RenveTecCommon.Enum;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RenveTec.Views.Comments {
    public partial class CommentFormView : ContentPage {
        private sealed partial class AttachmentItemTemplate {
            /// <summary>
            /// Each call builds a new Grid and returns it as object. All FindResource and
            /// FindByName lookups run here, so a missing key or name fails the call rather than a
            /// later tap or render.
            /// </summary>
            internal object LoadDataTemplate() {
                Grid grid = new Grid();
                // Star widths are proportional: on a row 300 units wide, the columns get 30, 180
                // and 90 units.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });

                Label iconLabel = new Label {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontFamily = "FontAwesomeSolid",
                    TextColor = (Color)FindResource("BlueTheme"),
                    FontSize = 15
                };
                // The grid defines no rows, so every child sits in row 0. Only the column decides
                // where a view goes, which is why pairs of views can share a column.
                Grid.SetRow(iconLabel, 0);
                Grid.SetColumn(iconLabel, 0);
                iconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                iconLabel.SetValue(TouchEffect.NativeAnimationProperty, true);
                grid.Children.Add(iconLabel);

                StackLayout infoStack = new StackLayout();
                Grid.SetRow(infoStack, 0);
                Grid.SetColumn(infoStack, 1);
                // Shares column 1 with editStack. This stack binds NameEditEnable through
                // InverseBoolConverter and editStack binds it directly, so the bound value decides
                // which of the two stacks is visible.
                infoStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: (IValueConverter)FindResource("InverseBoolConverter")));

                Label nameLabel = new Label {
                    HeightRequest = 40,
                    TextColor = (Color)FindResource("ExtraLightGray"),
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // nameEntry binds the same Name path. Entry.Text is two-way by default, so text
                // typed in edit mode updates the item and shows here after leaving edit mode.
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                infoStack.Children.Add(nameLabel);

                Label linkLabel = new Label {
                    HeightRequest = 40,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)FindResource("ExtraLightGray"),
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                linkLabel.SetBinding(Label.TextProperty, new Binding("Link"));
                // The link line appears only when FileType equals MobileFileType.Link. Other
                // attachment types show just the name.
                linkLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: (IValueConverter)FindResource("EnumEqualConverter"), converterParameter: MobileFileType.Link));
                infoStack.Children.Add(linkLabel);
                grid.Children.Add(infoStack);

                FlexLayout actionLayout = new FlexLayout {
                    JustifyContent = FlexJustify.End,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(actionLayout, 0);
                Grid.SetColumn(actionLayout, 2);
                // Shares column 2 with editActionLayout and uses the same inverted NameEditEnable
                // binding as infoStack, so the read-mode buttons switch together with the labels.
                actionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable", converter: (IValueConverter)FindResource("InverseBoolConverter")));

                Label editButton = CreateIconButton("\uF044", "FontAwesomeRegular", Color.White, 20, 5);
                editButton.HorizontalTextAlignment = TextAlignment.Center;
                // The edit button and the confirm button both bind SetFileNameEditEnable. The same
                // root command is used both to enter edit mode and to confirm it.
                editButton.GestureRecognizers.Add(CreateRootCommandTap("SetFileNameEditEnable"));
                actionLayout.Children.Add(editButton);

                Label showButton = CreateIconButton("\uF06E", "FontAwesomeRegular", (Color)FindResource("BlueTheme"), 20, 5);
                showButton.HorizontalTextAlignment = TextAlignment.Center;
                // When IsShowable is false the show button is hidden. JustifyContent.End then
                // packs the edit and delete buttons against the right edge.
                showButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowable"));
                showButton.GestureRecognizers.Add(CreateRootCommandTap("ShowMediaCommand"));
                actionLayout.Children.Add(showButton);

                Label deleteButton = CreateIconButton("\uF1F8", "FontAwesomeSolid", (Color)FindResource("FadRed"), 20, 5);
                deleteButton.HorizontalTextAlignment = TextAlignment.Center;
                deleteButton.GestureRecognizers.Add(CreateRootCommandTap("DeleteMediaCommand"));
                actionLayout.Children.Add(deleteButton);
                grid.Children.Add(actionLayout);

                StackLayout editStack = new StackLayout();
                Grid.SetRow(editStack, 0);
                Grid.SetColumn(editStack, 1);
                editStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

                Entry nameEntry = new Entry {
                    HeightRequest = 40,
                    Placeholder = Lang.FileName,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = 15,
                    PlaceholderColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Transparent
                };
                nameEntry.SetBinding(Entry.TextProperty, new Binding("Name"));
                editStack.Children.Add(nameEntry);

                Entry linkEntry = new Entry {
                    HeightRequest = 40,
                    Placeholder = Lang.Link,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = 15,
                    PlaceholderColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // Uses the same EnumEqualConverter binding as linkLabel, so the link field is
                // editable only for MobileFileType.Link items.
                linkEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("FileType", converter: (IValueConverter)FindResource("EnumEqualConverter"), converterParameter: MobileFileType.Link));
                linkEntry.SetBinding(Entry.TextProperty, new Binding("Link"));
                editStack.Children.Add(linkEntry);
                grid.Children.Add(editStack);

                FlexLayout editActionLayout = new FlexLayout {
                    JustifyContent = FlexJustify.Center,
                    AlignItems = FlexAlignItems.Center
                };
                Grid.SetRow(editActionLayout, 0);
                Grid.SetColumn(editActionLayout, 2);
                editActionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("NameEditEnable"));

                // The confirm and cancel buttons use font size 25 and padding 10, compared with 20
                // and 5 for the read-mode buttons, and FlexJustify.Center centres them in column
                // 2.
                Label confirmButton = CreateIconButton("\uF00C", "FontAwesomeRegular", (Color)FindResource("BlueTheme"), 25, 10);
                confirmButton.GestureRecognizers.Add(CreateRootCommandTap("SetFileNameEditEnable"));
                editActionLayout.Children.Add(confirmButton);

                Label cancelButton = CreateIconButton("\uF00D", "FontAwesomeRegular", (Color)FindResource("FadRed"), 25, 10);
                cancelButton.GestureRecognizers.Add(CreateRootCommandTap("CancelFileNameEditEnable"));
                editActionLayout.Children.Add(cancelButton);
                grid.Children.Add(editActionLayout);

                return grid;
            }

            /// <summary>
            /// Padding is applied only on the left and right. For example, horizontalPadding 5
            /// gives Thickness(5, 0, 5, 0) and no vertical padding.
            /// </summary>
            private static Label CreateIconButton(string glyph, string fontFamily, Color textColor, double fontSize, double horizontalPadding) {
                Label label = new Label {
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = glyph,
                    FontFamily = fontFamily,
                    TextColor = textColor,
                    FontSize = fontSize,
                    Padding = new Thickness(horizontalPadding, 0, horizontalPadding, 0)
                };
                label.SetValue(TouchEffect.NativeAnimationProperty, true);
                return label;
            }

            /// <summary>
            /// The row's BindingContext is the attachment item, so the command path is resolved
            /// against the RootContext object instead. Binding(".") passes the item itself as the
            /// parameter, which tells the command which attachment was tapped.
            /// </summary>
            private TapGestureRecognizer CreateRootCommandTap(string commandPath) {
                TapGestureRecognizer tap = new TapGestureRecognizer();
                // FindByName runs once, when the tap is created, not on each tap. The binding
                // source is therefore fixed for this row.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: FindByName("RootContext")));
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                return tap;
            }

            /// <summary>
            /// Returns the value for the first parentValues entry that is a VisualElement holding
            /// the key, so earlier entries take precedence over later ones and over application
            /// resources.
            /// </summary>
            private object FindResource(string key) {
                foreach (object parent in parentValues) {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
                        return value;
                }
                // With no current Application, the search goes straight to the exception.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Checks the name scope of each BindableObject in parentValues, in order. A parent
            /// with no scope, or a scope that returns null for the name, is skipped, and the first
            /// non-null match is returned.
            /// </summary>
            private object FindByName(string name) {
                foreach (object parent in parentValues) {
                    if (parent is BindableObject bindable && NameScope.GetNameScope(bindable) is INameScope scope) {
                        object found = scope.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }
                // When no parent's scope holds the name, the exception stops LoadDataTemplate
                // before any tap binding is created.
                throw new KeyNotFoundException($"Can not find the object referenced by {name}");
            }
        }
    }
}
