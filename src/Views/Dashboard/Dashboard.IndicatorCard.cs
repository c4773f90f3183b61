/*
 * Builds in code the view for one dashboard indicator card. Relative bindings read from the card's
 * inherited binding context, while bindings made by RootContextBinding read page-level values from
 * RootContext. A three-by-three grid holds a header with domain icon, name and unit, a bindable
 * list of values drawn by CreatePosteValueView, and a footer with target and sum or average, with
 * thin borders in the outer columns. A hidden overlay covers the middle column and appears through
 * a multi-trigger that combines item state with page state.
 */
using RenveTec.ViewModels.Dashboard;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Dashboard
{
    public partial class Dashboard : ContentPage
    {
        /// <summary>
        /// Each call returns a new card tree. Its binding context must expose Dimensions, Domain,
        /// VM, Values, TargetText, FormattedTarget, SumOrAverageLabel and SumOrAverage, since every
        /// relative path below resolves against it.
        /// </summary>
        private View CreateIndicatorCardView()
        {
            var card = new Grid
            {
                BackgroundColor = (Color)GetStaticResource("IndicatorCardColor"),
                Margin = new Thickness(0, 0, 0, 5),
                ColumnSpacing = 0
            };
            // Card size comes from the item's Dimensions, so the view model, not the parent
            // layout, decides how large each card is.
            card.SetBinding(VisualElement.WidthRequestProperty, "Dimensions.WidthSet");
            card.SetBinding(VisualElement.HeightRequestProperty, "Dimensions.HeightSet");

            var tapGesture = new TapGestureRecognizer();
            // The command is looked up on RootContext, and the parameter "." passes the current
            // item, so a single page command serves taps on every card.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, RootContextBinding("VisualizeIndicatorCommand"));
            tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            card.GestureRecognizers.Add(tapGesture);

            // Star sizes are relative weights. With a card height of 200, rows of 0.15, 0.7 and
            // 0.15 give 30, 140 and 30, and the columns give each border 2% of the width.
            card.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            card.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.7, GridUnitType.Star) });
            card.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.15, GridUnitType.Star) });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.96, GridUnitType.Star) });
            card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.02, GridUnitType.Star) });

            // The left border fills column 0 across all three rows, and its height follows the
            // card height.
            var leftBorder = new BoxView { Color = (Color)GetStaticResource("LightDarkTheme") };
            leftBorder.SetBinding(VisualElement.HeightRequestProperty, "Dimensions.HeightSet");
            Grid.SetColumn(leftBorder, 0);
            Grid.SetRowSpan(leftBorder, 3);
            card.Children.Add(leftBorder);

            // Header: domain icon, indicator name and unit
            var header = new Grid { Margin = new Thickness(3, 0, 3, 0) };
            // The header sits in row 0 of the middle column, so it stays between the two borders.
            Grid.SetRow(header, 0);
            Grid.SetColumn(header, 1);
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.6, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) });

            var iconLabel = new Label
            {
                FontFamily = "FontAwesomeSolid",
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetColumn(iconLabel, 0);
            iconLabel.SetBinding(Label.TextProperty, "Domain.Icon");
            iconLabel.SetBinding(Label.TextColorProperty, "Domain.HexColor");
            // Every label binds its font size to RatioFontSize on RootContext, so changing that
            // one value resizes text on all cards together.
            iconLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            header.Children.Add(iconLabel);

            var nameLabel = new Label
            {
                TextColor = (Color)GetStaticResource("BlueTextColor"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "VM.Name");
            nameLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            header.Children.Add(nameLabel);

            var unitLabel = new Label
            {
                TextColor = (Color)GetStaticResource("BlueTextColor"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(unitLabel, 2);
            unitLabel.SetBinding(Label.TextProperty, "VM.Unit");
            unitLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            header.Children.Add(unitLabel);

            card.Children.Add(header);

            // Values
            var valuesLayout = new FlexLayout
            {
                Direction = FlexDirection.Column,
                AlignItems = FlexAlignItems.Center,
                JustifyContent = FlexJustify.Center,
                Margin = new Thickness(3, 0, 3, 0)
            };
            Grid.SetRow(valuesLayout, 1);
            Grid.SetColumn(valuesLayout, 1);
            // BindableLayout creates one child per element of Values from the template, and the
            // column direction stacks those children centred in the middle row.
            valuesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Values");
            BindableLayout.SetItemTemplate(valuesLayout, new DataTemplate(CreatePosteValueView));
            card.Children.Add(valuesLayout);

            // Footer: target and sum or average
            var footer = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceBetween,
                Margin = new Thickness(3, 0, 3, 0)
            };
            // SpaceBetween puts the free space between the four footer labels rather than at the
            // row's ends.
            Grid.SetRow(footer, 2);
            Grid.SetColumn(footer, 1);

            var targetTextLabel = new Label
            {
                TextColor = (Color)GetStaticResource("BlueTextColor"),
                FontAttributes = FontAttributes.Bold
            };
            targetTextLabel.SetBinding(Label.TextProperty, "TargetText");
            targetTextLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            footer.Children.Add(targetTextLabel);

            var targetLabel = new Label
            {
                TextColor = (Color)GetStaticResource("RedTextColor"),
                FontAttributes = FontAttributes.Bold
            };
            targetLabel.SetBinding(Label.TextProperty, "FormattedTarget");
            targetLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            footer.Children.Add(targetLabel);

            var sumOrAverageTextLabel = new Label
            {
                TextColor = (Color)GetStaticResource("BlueTextColor"),
                FontAttributes = FontAttributes.Bold
            };
            sumOrAverageTextLabel.SetBinding(Label.TextProperty, "SumOrAverageLabel");
            sumOrAverageTextLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            footer.Children.Add(sumOrAverageTextLabel);

            var sumOrAverageLabel = new Label { TextColor = Color.Black };
            sumOrAverageLabel.SetBinding(Label.TextProperty, "SumOrAverage");
            sumOrAverageLabel.SetBinding(Label.FontSizeProperty, RootContextBinding("RatioFontSize"));
            footer.Children.Add(sumOrAverageLabel);

            card.Children.Add(footer);

            // The right border mirrors the left one in column 2.
            var rightBorder = new BoxView { Color = (Color)GetStaticResource("LightDarkTheme") };
            rightBorder.SetBinding(VisualElement.HeightRequestProperty, "Dimensions.HeightSet");
            Grid.SetColumn(rightBorder, 2);
            Grid.SetRowSpan(rightBorder, 3);
            card.Children.Add(rightBorder);

            // Overlay shown when the indicator cannot be accumulated
            var overlay = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };
            // The overlay takes the card's size and spans all rows of the middle column. It is
            // added last, so it draws above the header, values and footer.
            overlay.SetBinding(VisualElement.WidthRequestProperty, "Dimensions.WidthSet");
            overlay.SetBinding(VisualElement.HeightRequestProperty, "Dimensions.HeightSet");
            Grid.SetRowSpan(overlay, 3);
            Grid.SetColumn(overlay, 1);

            // The shade starts hidden and only the trigger shows it. InputTransparent is false, so
            // once visible the shade takes input itself.
            var shade = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                InputTransparent = false,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutFlags(shade, AbsoluteLayoutFlags.All);
            // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) are proportional, so the shade
            // stretches over the whole overlay.
            AbsoluteLayout.SetLayoutBounds(shade, new Rectangle(0, 0, 1, 1));
            shade.Triggers.Add(CreateAggregateDisabledTrigger(typeof(BoxView)));
            overlay.Children.Add(shade);

            var disabledIconLayout = new FlexLayout
            {
                JustifyContent = FlexJustify.Center,
                AlignItems = FlexAlignItems.Center
            };
            var disabledIcon = new Label
            {
                Text = "\uF05E",
                TextColor = Color.DarkGray,
                FontFamily = "FontAwesomeRegular",
                IsVisible = false,
                FontSize = 25
            };
            // The icon gets its own trigger instance from a separate call, typed to Label to match
            // its target.
            disabledIcon.Triggers.Add(CreateAggregateDisabledTrigger(typeof(Label)));
            disabledIconLayout.Children.Add(disabledIcon);
            overlay.Children.Add(disabledIconLayout);

            card.Children.Add(overlay);

            return card;
        }

        /// <summary>
        /// Builds the trigger that shows an overlay element. It sets IsVisible to true only while
        /// both conditions hold: the aggregate binding matches "False" and RootContext's
        /// IsCumulEnable matches "True". When either condition stops holding, the trigger restores
        /// the element's own IsVisible of false.
        /// </summary>
        private MultiTrigger CreateAggregateDisabledTrigger(Type targetType)
        {
            // The converter taken from resources receives two values in order: the item's VM, then
            // the page's CurrentAggregateSettings. Its result decides whether this indicator
            // counts as aggregatable.
            var aggregateBinding = new MultiBinding
            {
                Converter = (IMultiValueConverter)GetStaticResource("IsAggregateEnableConverter")
            };
            aggregateBinding.Bindings.Add(new Binding("VM"));
            aggregateBinding.Bindings.Add(RootContextBinding("CurrentAggregateSettings"));

            var trigger = new MultiTrigger(targetType);
            trigger.Conditions.Add(new BindingCondition { Binding = aggregateBinding, Value = "False" });
            trigger.Conditions.Add(new BindingCondition { Binding = RootContextBinding("IsCumulEnable"), Value = "True" });
            trigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
            return trigger;
        }

        /// <summary>
        /// Setting an explicit source makes the binding ignore the inherited item context, so every
        /// card binds to the same RootContext object.
        /// </summary>
        private Binding RootContextBinding(string path)
        {
            return new Binding(path, source: RootContext);
        }

        /// <summary>
        /// Looks up page resources first, then falls back to application resources. If neither
        /// holds the key, the application dictionary's indexer throws. Callers cast the result, for
        /// example to Color, so a resource of the wrong type fails at the cast.
        /// </summary>
        private object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
	}
}
