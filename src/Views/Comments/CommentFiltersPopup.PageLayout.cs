/*
 * Builds in code a comment-filter popup: date range, sub-area choice and load button, then author,
 * domain, indicator and document-only filters, dimmed while loading or awaiting reload. Confirming
 * runs ConfirmFiltersCommand and closes the popup.
 */
using RenveTec.Logic.Enum;
using RenveTec.Translate;
using RenveTec.ViewModels.Comments;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Comments
{
    public partial class CommentFiltersPopup : PopupPage
    {
        private StackLayout PopupLayout;
        private StackLayout fetchFiltersRoot;
        private AbsoluteLayout filtersRoot;
        private Grid filtersBottomStack;

        public CommentFiltersPopup()
        {
            InitializeComponent();
        }

        private static object Resource(string key)
        {
            // An absent key throws here rather than returning null.
            return Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 300,
                DurationOut = 300,
                EasingIn = Easing.Linear,
                EasingOut = Easing.Linear,
                HasBackgroundAnimation = true
            };

            PopupLayout = new StackLayout
            {
                Margin = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center
            };

            var frame = new Frame
            {
                CornerRadius = 10f,
                Padding = new Thickness(0),
                BackgroundColor = (Color)Resource("VeryDarkTheme"),
                HasShadow = false
            };

            var frameContent = new StackLayout { Spacing = 0 };
            var scrollView = new ScrollView();
            var scrollContent = new StackLayout();

            // Date range, sub-areas and loading of the filter choices
            fetchFiltersRoot = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(15, 0, 15, 0)
            };

            var datesRow = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceAround,
                HeightRequest = 50
            };

            var startDatePicker = new DatePicker { TextColor = Color.White };
            startDatePicker.SetBinding(DatePicker.DateProperty, new Binding("StartDate"));
            startDatePicker.MaximumDate = DateTime.Now;
            datesRow.Children.Add(startDatePicker);

            datesRow.Children.Add(new Label
            {
                Text = Lang.to,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            var endDatePicker = new DatePicker { TextColor = Color.White };
            endDatePicker.SetBinding(DatePicker.DateProperty, new Binding("EndDate"));
            endDatePicker.MaximumDate = DateTime.Now;
            datesRow.Children.Add(endDatePicker);

            fetchFiltersRoot.Children.Add(datesRow);

            var subAreasRow = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Start,
                HeightRequest = 50
            };

            subAreasRow.Children.Add(new Label
            {
                Text = Lang.SubAreas,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            var subAreasCheckBox = new CheckBox { Color = (Color)Resource("HyperLinkColor") };
            subAreasCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("IsSubAreasInclude"));
            subAreasCheckBox.CheckedChanged += SubAreaIncludeChange;
            subAreasRow.Children.Add(subAreasCheckBox);

            var areaChoice = new StackLayout { Orientation = StackOrientation.Horizontal };
            var areaChoiceTap = new TapGestureRecognizer();
            areaChoiceTap.Tapped += OpenAreaListChoice;
            areaChoice.GestureRecognizers.Add(areaChoiceTap);

            var areaLabel = new Label
            {
                TextColor = (Color)Resource("HyperLinkColor"),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            areaLabel.SetBinding(Label.TextProperty, new Binding("SubAreaFilter.Label"));
            areaChoice.Children.Add(areaLabel);

            areaChoice.Children.Add(new Label
            {
                Text = "\uF0DD",
                TextColor = (Color)Resource("HyperLinkColor"),
                FontFamily = "FontAwesomeSolid",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            subAreasRow.Children.Add(areaChoice);
            fetchFiltersRoot.Children.Add(subAreasRow);

            var loadRow = new FlexLayout
            {
                JustifyContent = FlexJustify.End,
                HeightRequest = 50
            };

            var loadButton = new Button
            {
                Text = Lang.Load,
                FontSize = 15,
                TextColor = Color.White,
                BackgroundColor = (Color)Resource("BlueTheme"),
                HeightRequest = 40,
                WidthRequest = 150
            };
            loadButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsLoading", converter: (IValueConverter)Resource("InverseBoolConverter")));
            loadButton.SetBinding(Button.CommandProperty, new Binding("ConfirmFetchFiltersCommand"));
            loadRow.Children.Add(loadButton);

            fetchFiltersRoot.Children.Add(loadRow);
            scrollContent.Children.Add(fetchFiltersRoot);

            scrollContent.Children.Add(new BoxView
            {
                HeightRequest = 1,
                Color = Color.White,
                Margin = new Thickness(15, 15, 15, 0)
            });

            // Filters on the loaded comments
            filtersRoot = new AbsoluteLayout();

            var filtersStack = new StackLayout();
            AbsoluteLayout.SetLayoutFlags(filtersStack, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(filtersStack, new Rectangle(0, 0, 1, 1));

            var filtersGrid = new Grid
            {
                Margin = new Thickness(15, 0, 15, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 20 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }
                }
            };

            var resetLabel = new Label
            {
                Text = Lang.Reset,
                TextColor = (Color)Resource("HyperLinkColor"),
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Start
            };
            var resetTap = new TapGestureRecognizer();
            resetTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ResetFiltersCommand"));
            resetLabel.GestureRecognizers.Add(resetTap);
            filtersGrid.Children.Add(resetLabel, 1, 0);

            filtersGrid.Children.Add(new Label
            {
                Text = Lang.Author,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 1);

            var creatorChoice = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.Start
            };
            var creatorChoiceTap = new TapGestureRecognizer();
            creatorChoiceTap.Tapped += OpenFilterListChoice;
            creatorChoiceTap.CommandParameter = CommentFilterType.Creator;
            creatorChoice.GestureRecognizers.Add(creatorChoiceTap);

            var creatorLabel = new Label
            {
                TextColor = (Color)Resource("HyperLinkColor"),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            creatorLabel.SetBinding(Label.TextProperty, new Binding("Filters[Creator].Label"));
            creatorChoice.Children.Add(creatorLabel);

            creatorChoice.Children.Add(new Label
            {
                Text = "\uF0DD",
                Margin = new Thickness(5, 0, 0, 0),
                TextColor = (Color)Resource("HyperLinkColor"),
                FontFamily = "FontAwesomeSolid",
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            });

            filtersGrid.Children.Add(creatorChoice, 1, 1);

            filtersGrid.Children.Add(new Label
            {
                Text = Lang.Domain,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 2);

            var domainsView = new CollectionView();
            domainsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("DomainFilter.Items"));
            domainsView.BackgroundColor = (Color)Resource("VeryDarkTheme");
            domainsView.HeightRequest = 35;
            domainsView.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);

            var domainItemTemplate = new DataTemplate();
            var domainItemTemplateLoader = new DomainItemTemplate
            {
                parentValues = new object[]
                {
                    domainItemTemplate, domainsView, filtersGrid, filtersStack, filtersRoot,
                    scrollContent, scrollView, frameContent, frame, PopupLayout, this
                },
                root = this
            };
            ((IDataTemplate)domainItemTemplate).LoadTemplate = domainItemTemplateLoader.LoadDataTemplate;
            domainsView.ItemTemplate = domainItemTemplate;

            filtersGrid.Children.Add(domainsView, 1, 2);

            filtersGrid.Children.Add(new Label
            {
                Text = Lang.Indicator,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 3);

            var indicatorChoice = new FlexLayout();
            var indicatorChoiceTap = new TapGestureRecognizer();
            indicatorChoiceTap.Tapped += OpenFilterListChoice;
            indicatorChoiceTap.CommandParameter = CommentFilterType.IndicatorName;
            indicatorChoice.GestureRecognizers.Add(indicatorChoiceTap);

            var indicatorLabel = new Label
            {
                TextColor = (Color)Resource("HyperLinkColor"),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            indicatorLabel.SetBinding(Label.TextProperty, new Binding("Filters[IndicatorName].Label"));
            indicatorChoice.Children.Add(indicatorLabel);

            indicatorChoice.Children.Add(new Label
            {
                Text = "\uF0DD",
                TextColor = (Color)Resource("HyperLinkColor"),
                FontFamily = "FontAwesomeSolid",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            });

            filtersGrid.Children.Add(indicatorChoice, 1, 3);

            var withDocumentRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(withDocumentRow, 4);
            Grid.SetColumnSpan(withDocumentRow, 2);

            withDocumentRow.Children.Add(new Label
            {
                Text = Lang.WithDocumentOnly,
                TextColor = Color.White,
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });

            var withDocumentCheckBox = new CheckBox { Color = (Color)Resource("HyperLinkColor") };
            withDocumentCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("WithDocumentOnly"));
            withDocumentCheckBox.CheckedChanged += WithDocumentOnlyChange;
            withDocumentRow.Children.Add(withDocumentCheckBox);

            filtersGrid.Children.Add(withDocumentRow);

            filtersStack.Children.Add(filtersGrid);
            filtersRoot.Children.Add(filtersStack);

            var loadingOverlay = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                InputTransparent = false
            };
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
            {
                Converter = (IMultiValueConverter)Resource("IsThereOneTrueMultiConverter"),
                Bindings =
                {
                    new Binding("IsLoading"),
                    new Binding("IsWaitingForReload")
                }
            });
            filtersRoot.Children.Add(loadingOverlay);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            filtersRoot.Children.Add(loadingIndicator);

            var reloadLabel = new Label
            {
                Text = Lang.RequiresCommentsToBeLoad,
                TextColor = Color.White
            };
            reloadLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWaitingForReload"));
            AbsoluteLayout.SetLayoutFlags(reloadLabel, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(reloadLabel, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            filtersRoot.Children.Add(reloadLabel);

            scrollContent.Children.Add(filtersRoot);
            scrollView.Content = scrollContent;
            frameContent.Children.Add(scrollView);

            // Confirmation bar
            filtersBottomStack = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 50 }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.2, GridUnitType.Star) }
                }
            };

            var confirmLabel = new Label
            {
                Text = "\uF00C",
                FontFamily = "FontAwesomeSolid",
                TextColor = Color.White,
                BackgroundColor = (Color)Resource("BlueTheme"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 20
            };
            confirmLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsLoading", converter: (IValueConverter)Resource("InverseBoolConverter")));

            var loadingTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsLoading"),
                Value = "True"
            };
            loadingTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Resource("ExtraLightGray")
            });
            confirmLabel.Triggers.Add(loadingTrigger);

            var confirmTap = new TapGestureRecognizer();
            confirmTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ConfirmFiltersCommand"));
            confirmTap.Tapped += ClosePopup;
            confirmTap.NumberOfTapsRequired = 1;
            confirmLabel.GestureRecognizers.Add(confirmTap);

            filtersBottomStack.Children.Add(confirmLabel, 1, 0);
            frameContent.Children.Add(filtersBottomStack);

            frame.Content = frameContent;
            PopupLayout.Children.Add(frame);
            Content = PopupLayout;
        }
    }
}
