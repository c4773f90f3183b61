/*
 * Builds in code the row template for the Actions page list: a collapsible Expander whose header
 * Frame shows a status stripe, date, domain icon, bell, pin, document marker, description and
 * chevron. Every binding path starts at "Value" on the row's binding context, so one template
 * serves all rows. LoadActionTemplate starts an ActionItemTemplate with an empty parentValues
 * chain and the page as root. That loader builds the header and gives the expander a second
 * DataTemplate, whose ActionCardTemplate loader defers the body to the page's own
 * LoadDataTemplate.
 */
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using RenveTec.ViewModels.GlobalUser;
using RenveTec.ViewModels.Actions;
using Rg.Plugins.Popup.Extensions;
using Expander = Xamarin.CommunityToolkit.UI.Views.Expander;

namespace RenveTec.Views.Actions
{
    public partial class Actions : ContentPage
    {
        /// <summary>
        /// Each call creates a new loader and a fresh Expander tree, returned as object for
        /// template loading.
        /// </summary>
        private object LoadActionTemplate() => new ActionItemTemplate { parentValues = new object[0], root = this }.LoadDataTemplate();

        /// <summary>
        /// Loads the body shown when a row expands. Its parentValues list its own card template and
        /// expander before the outer chain, so the nearest ancestors come first.
        /// </summary>
        private sealed class ActionCardTemplate
        {
            internal object[] parentValues;
            internal Actions root;
            internal object LoadDataTemplate() => root.LoadDataTemplate();
        }

        private sealed partial class ActionItemTemplate
        {
            internal object[] parentValues;
            internal Actions root;

            /// <summary>
            /// Builds the header first, then attaches the content template. Any order would work,
            /// because nothing renders until the returned expander is bound and shown.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var expander = new Expander();
                // Title, placeholder and pin bind to the same Value.IsExpanded path, so they
                // change whenever the row is expanded or collapsed.
                expander.SetBinding(Expander.IsExpandedProperty, new Binding("Value.IsExpanded"));

                var header = new Frame();
                // The "." path passes the whole row object to the converter, with
                // root.ActionCollection as parameter. The collection reference is the one held
                // when the template loads, not any later replacement.
                header.SetBinding(VisualElement.BackgroundColorProperty, new Binding(
                    ".",
                    converter: (IValueConverter)FindResource("AlternativeRowColorConverter"),
                    converterParameter: root.ActionCollection));
                header.CornerRadius = 5f;
                header.Padding = new Thickness(0);
                // Matches the 35-unit status stripe, so the stripe fills the header's full height.
                header.HeightRequest = 35;
                header.HasShadow = false;

                var layout = new FlexLayout
                {
                    JustifyContent = FlexJustify.SpaceBetween,
                    AlignItems = FlexAlignItems.Center,
                    Padding = new Thickness(0, 0, 10, 0),
                    VerticalOptions = LayoutOptions.Center
                };

                var box = new BoxView();
                // The basis is relative to the row width. On a 360-unit row the stripe is about
                // 7.2 units wide.
                FlexLayout.SetBasis(box, new FlexBasis(0.02f, true));
                box.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Value.StatusColor"));
                box.HeightRequest = 35;
                layout.Children.Add(box);

                var stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The date, icon, bell, pin and document labels share this 0.58 slot.
                FlexLayout.SetBasis(stack, new FlexBasis(0.58f, true));

                var date = new Label();
                date.SetBinding(Label.TextProperty, new Binding("Value.FormattedDate"));
                date.SetBinding(Label.TextColorProperty, new Binding("Value.TextColor"));
                date.SetBinding(Label.TextDecorationsProperty, new Binding("Value.TextDecoration"));
                date.FontSize = 10;
                date.Padding = new Thickness(5, 0, 5, 0);
                stack.Children.Add(date);

                var icon = new Label();
                icon.SetBinding(Label.TextProperty, new Binding("Value.Domain.Icon"));
                icon.FontFamily = "FontAwesomeSolid";
                icon.SetBinding(Label.TextColorProperty, new Binding("Value.Domain.HexColor"));
                icon.HorizontalTextAlignment = TextAlignment.Center;
                icon.FontSize = 15;
                icon.Padding = new Thickness(5, 0, 5, 0);
                stack.Children.Add(icon);

                var bell = new Label { Text = "\uF0F3" };
                // The glyph is fixed, but the converter picks its font family from IsSubscribe.
                // The same bell therefore renders in a different face for each subscription state.
                bell.SetBinding(Label.FontFamilyProperty, new Binding(
                    "Value.VM.IsSubscribe",
                    converter: (IValueConverter)FindResource("FontFamilyForBellConverter")));
                bell.HorizontalTextAlignment = TextAlignment.Center;
                bell.SetBinding(Label.TextColorProperty, new Binding("Value.TextColor"));
                bell.FontSize = 15;
                bell.Padding = new Thickness(5, 0, 5, 0);
                stack.Children.Add(bell);

                var pin = new Label
                {
                    Text = "\uF08D",
                    FontFamily = "FontAwesomeLight"
                };
                pin.SetBinding(Label.TextColorProperty, new Binding("Value.TextColor"));
                pin.SetBinding(Label.TextDecorationsProperty, new Binding("Value.TextDecoration"));
                pin.HorizontalTextAlignment = TextAlignment.Center;
                // Hidden by default. The trigger below shows it only while both conditions hold,
                // and its setter is undone as soon as either fails.
                pin.IsVisible = false;
                pin.FontSize = 15;
                pin.Padding = new Thickness(5, 0, 5, 0);

                var attachedCondition = new BindingCondition
                {
                    Binding = new Binding("Value.VM.IsAttached"),
                    Value = "True"
                };
                var expandedCondition = new BindingCondition
                {
                    Binding = new Binding("Value.IsExpanded"),
                    Value = "True"
                };
                var multitrigger = new MultiTrigger(typeof(Label));
                multitrigger.Conditions.Add(attachedCondition);
                multitrigger.Conditions.Add(expandedCondition);
                multitrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                pin.Triggers.Add(multitrigger);
                stack.Children.Add(pin);

                var document = new Label
                {
                    Text = FileConstants.Doc_icon,
                    FontFamily = "FontAwesomeSolid"
                };
                // Read once when the template loads. Later changes to the BlueTheme resource do
                // not reach this label.
                document.TextColor = (Color)FindResource("BlueTheme");
                document.HorizontalTextAlignment = TextAlignment.Center;
                // Hidden rows keep no width inside the stack, so the remaining icons close up.
                document.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.VM.HasDocument"));
                document.FontSize = 15;
                document.Padding = new Thickness(5, 0, 5, 0);
                stack.Children.Add(document);
                layout.Children.Add(stack);

                // Only one of title and expandedPlaceholder is visible at a time, because their
                // IsExpanded bindings are inverses. The visible bases therefore still sum to 1.0.
                var title = new Label();
                FlexLayout.SetBasis(title, new FlexBasis(0.3f, true));
                title.LineBreakMode = LineBreakMode.TailTruncation;
                title.SetBinding(Label.TextProperty, new Binding("Value.VM.ProblemDescription"));
                title.SetBinding(Label.TextColorProperty, new Binding("Value.TextColor"));
                title.SetBinding(Label.TextDecorationsProperty, new Binding("Value.TextDecoration"));
                title.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "Value.IsExpanded",
                    converter: (IValueConverter)FindResource("InverseBoolConverter")));
                layout.Children.Add(title);

                var expandedPlaceholder = new Label();
                FlexLayout.SetBasis(expandedPlaceholder, new FlexBasis(0.3f, true));
                expandedPlaceholder.LineBreakMode = LineBreakMode.TailTruncation;
                // Empty text fills the 0.3 slot while expanded, which keeps the chevron in the
                // same position.
                expandedPlaceholder.Text = "";
                expandedPlaceholder.SetBinding(VisualElement.IsVisibleProperty, new Binding("Value.IsExpanded"));
                layout.Children.Add(expandedPlaceholder);

                var chevron = new Label();
                FlexLayout.SetBasis(chevron, new FlexBasis(0.1f, true));
                chevron.Text = "\uF077";
                chevron.FontFamily = "FontAwesomeSolid";
                chevron.FontSize = 10;
                chevron.TextColor = Color.White;
                chevron.VerticalOptions = LayoutOptions.CenterAndExpand;
                chevron.HorizontalTextAlignment = TextAlignment.Center;
                chevron.VerticalTextAlignment = TextAlignment.Center;
                // The chevron turns by the row's ChevronRotation value, so its direction follows
                // state held on the row rather than in the view.
                chevron.SetBinding(VisualElement.RotationProperty, new Binding("Value.ChevronRotation"));
                layout.Children.Add(chevron);

                header.Content = layout;
                expander.Header = header;

                // The template's loader is set through IDataTemplate. The expander creates its
                // content from this template instead of holding a prebuilt view.
                var cardTemplate = new DataTemplate();
                var cardTemplateLoader = new ActionCardTemplate
                {
                    parentValues = new object[] { cardTemplate, expander }.Concat(parentValues).ToArray(),
                    root = root,
                };
                ((IDataTemplate)cardTemplate).LoadTemplate = cardTemplateLoader.LoadDataTemplate;
                expander.ContentTemplate = cardTemplate;
                return expander;
            }

            private object FindResource(string key)
            {
                // Page resources win over application resources with the same key. If the key
                // exists in neither, the application dictionary indexer throws
                // KeyNotFoundException.
                if (root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
