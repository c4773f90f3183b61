/*
 * Builds the Actions page in code: a title bar with area, treatments, notifications and logout
 * controls, a searchable, refreshable action list with a loading overlay, and a create-action
 * footer, all bound to one ActionsVM.
 */
using RenveTec.Helpers;
using RenveTec.Helpers.Converters;
using RenveTec.ViewModels.Actions;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RenveTec.Views.Actions
{
    public partial class Actions : ContentPage
    {
        private FlexLayout viewHeader;
        private Label AreaName;
        private ActionsVM RootContext;
        private SearchBar searchBar;
        private CollectionView ActionCollection;

        private static Color ThemeColor(string key)
        {
            // Throws if the key is missing or the value is not a Color.
            return (Color)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            RootContext = new ActionsVM();

            // Navigation bar header
            viewHeader = new FlexLayout
            {
                Direction = FlexDirection.Row,
                AlignItems = FlexAlignItems.Center,
                JustifyContent = FlexJustify.SpaceBetween,
                Padding = new Thickness(10, 0, 10, 0)
            };

            var areaNavigationButton = new Button
            {
                Text = "\uF0E8",
                Padding = new Thickness(0),
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = ThemeColor("VeryDarkTheme"),
                FontFamily = "FontAwesomeLight",
                FontSize = 20
            };
            FlexLayout.SetBasis(areaNavigationButton, new FlexBasis(0.15f, true));
            areaNavigationButton.Clicked += OpenAreaNavigation;
            viewHeader.Children.Add(areaNavigationButton);

            AreaName = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                FontSize = 17,
                Margin = new Thickness(20, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            FlexLayout.SetBasis(AreaName, new FlexBasis(0.45f, true));
            AreaName.SetBinding(Label.TextProperty, "CurrentArea.VM.Name");
            var areaNameTap = new TapGestureRecognizer();
            areaNameTap.Tapped += OpenAreaNavigation;
            AreaName.GestureRecognizers.Add(areaNameTap);
            viewHeader.Children.Add(AreaName);

            // Treatments button with badge
            var treatmentsLayout = new RelativeLayout();
            FlexLayout.SetBasis(treatmentsLayout, new FlexBasis(0.15f, true));
            var treatmentsTap = new TapGestureRecognizer();
            treatmentsTap.Tapped += OpenTreatments;
            treatmentsLayout.GestureRecognizers.Add(treatmentsTap);

            var treatmentsButton = new Button
            {
                Text = "\uF33D",
                Padding = new Thickness(0),
                WidthRequest = 40,
                HeightRequest = 40,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontFamily = "FontAwesomeLight",
                FontSize = 25
            };
            treatmentsButton.Clicked += OpenTreatments;
            ((System.Collections.Generic.ICollection<View>)treatmentsLayout.Children).Add(treatmentsButton);

            var treatmentsBadge = new Frame
            {
                BackgroundColor = ThemeColor("NotifBadge"),
                CornerRadius = 8f,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false
            };
            RelativeLayout.SetHeightConstraint(treatmentsBadge, Constraint.Constant(17));
            RelativeLayout.SetWidthConstraint(treatmentsBadge, Constraint.Constant(17));
            RelativeLayout.SetXConstraint(treatmentsBadge, Constraint.RelativeToParent(parent => parent.Width * 0 + 0));
            RelativeLayout.SetYConstraint(treatmentsBadge, Constraint.RelativeToParent(parent => parent.Height * 0 + 1));

            var treatmentsBadgeStack = new StackLayout { WidthRequest = 17 };
            var treatmentsCountLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 8,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            treatmentsCountLabel.SetBinding(Label.TextProperty, "TreatmentNumberLabel");
            RelativeLayout.SetWidthConstraint(treatmentsCountLabel, Constraint.Constant(17));
            treatmentsBadgeStack.Children.Add(treatmentsCountLabel);
            treatmentsBadge.Content = treatmentsBadgeStack;
            ((System.Collections.Generic.ICollection<View>)treatmentsLayout.Children).Add(treatmentsBadge);
            viewHeader.Children.Add(treatmentsLayout);

            // Notifications button with badge
            var notificationsLayout = new RelativeLayout();
            FlexLayout.SetBasis(notificationsLayout, new FlexBasis(0.15f, true));
            var notificationsTap = new TapGestureRecognizer();
            notificationsTap.Tapped += OpenNotifications;
            notificationsLayout.GestureRecognizers.Add(notificationsTap);

            var notificationsButton = new Button
            {
                Text = "\uF0F3",
                Padding = new Thickness(0),
                CornerRadius = 0,
                WidthRequest = 40,
                HeightRequest = 40,
                TextColor = Color.White,
                FontFamily = "FontAwesomeLight",
                FontSize = 25,
                BackgroundColor = Color.Transparent
            };
            notificationsButton.Clicked += OpenNotifications;
            ((System.Collections.Generic.ICollection<View>)notificationsLayout.Children).Add(notificationsButton);

            var notificationsBadge = new Frame
            {
                BackgroundColor = ThemeColor("NotifBadge"),
                CornerRadius = 8f,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false
            };
            RelativeLayout.SetHeightConstraint(notificationsBadge, Constraint.Constant(17));
            RelativeLayout.SetWidthConstraint(notificationsBadge, Constraint.Constant(17));
            RelativeLayout.SetXConstraint(notificationsBadge, Constraint.RelativeToParent(parent => parent.Width * 0 + 0));
            RelativeLayout.SetYConstraint(notificationsBadge, Constraint.RelativeToParent(parent => parent.Height * 0 + 1));

            var notificationsBadgeStack = new StackLayout { WidthRequest = 17 };
            var notificationsCountLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 8,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            notificationsCountLabel.SetBinding(Label.TextProperty, "NotificationNumberLabel");
            RelativeLayout.SetWidthConstraint(notificationsCountLabel, Constraint.Constant(17));
            notificationsBadgeStack.Children.Add(notificationsCountLabel);
            notificationsBadge.Content = notificationsBadgeStack;
            ((System.Collections.Generic.ICollection<View>)notificationsLayout.Children).Add(notificationsBadge);
            viewHeader.Children.Add(notificationsLayout);

            // Logout
            var logoutButton = new Button
            {
                Text = "\uF08B",
                Padding = new Thickness(0),
                WidthRequest = 40,
                HeightRequest = 40,
                CornerRadius = 10,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                FontFamily = "FontAwesomeLight",
                FontSize = 20
            };
            FlexLayout.SetBasis(logoutButton, new FlexBasis(0.10f, true));
            logoutButton.Clicked += Logout;
            viewHeader.Children.Add(logoutButton);

            NavigationPage.SetTitleView(this, viewHeader);
            BindingContext = RootContext;

            var alternativeRowColorConverter = new CVAlternativeRowColorConverter
            {
                EvenColor = ThemeColor("VeryDarkTheme"),
                OddColor = ThemeColor("VeryDarkTheme")
            };
            Resources.Add("AlternativeRowColorConverter", alternativeRowColorConverter);

            // Page content
            var rootStack = new StackLayout { Spacing = 0 };

            var mainStack = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };

            var toolbar = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceBetween
            };

            searchBar = new SearchBar
            {
                Placeholder = RenveTec.Translate.Lang.Search,
                CancelButtonColor = Color.White,
                PlaceholderColor = Color.LightGray,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar)),
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Italic,
                BackgroundColor = Color.Transparent
            };
            FlexLayout.SetGrow(searchBar, 1f);
            FlexLayout.SetBasis(searchBar, new FlexBasis(0.80f, true));
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "FilterBySearchCommand");
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            searchBar.Behaviors.Add(new RenveTec.Logic.Behavior.TextChangedBehavior());
            toolbar.Children.Add(searchBar);

            var expandAllButton = new Button
            {
                Padding = new Thickness(0, 10, 0, 10),
                WidthRequest = 50,
                FontFamily = "FontAwesomeSolid",
                FontSize = 20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                BackgroundColor = Color.Transparent
            };
            FlexLayout.SetGrow(expandAllButton, 1f);
            FlexLayout.SetBasis(expandAllButton, new FlexBasis(0.10f, true));
            expandAllButton.SetBinding(Button.TextProperty, "ExpandAllIcon");
            expandAllButton.SetBinding(Button.CommandProperty, "ExpandAllCommand");
            expandAllButton.SetBinding(VisualElement.RotationProperty, "ExpandAllRotation");
            toolbar.Children.Add(expandAllButton);

            var filterButton = new Button
            {
                Padding = new Thickness(0, 10, 0, 10),
                WidthRequest = 50,
                Text = "\uF0B0",
                FontFamily = "FontAwesomeSolid",
                FontSize = 20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent
            };
            FlexLayout.SetGrow(filterButton, 1f);
            FlexLayout.SetBasis(filterButton, new FlexBasis(0.10f, true));
            filterButton.Clicked += OpenFilters;
            toolbar.Children.Add(filterButton);

            mainStack.Children.Add(toolbar);

            var listLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Fill };

            var refreshView = new RefreshView
            {
                RefreshColor = ThemeColor("BlueTheme")
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            AbsoluteLayout.SetLayoutFlags(refreshView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(refreshView, new Rectangle(0, 0, 1, 1));

            ActionCollection = new CollectionView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    VerticalItemSpacing = 3
                },
                ItemTemplate = new DataTemplate(LoadActionTemplate)
            };
            ActionCollection.SetBinding(ItemsView.ItemsSourceProperty, "Actions");
            refreshView.Content = ActionCollection;
            listLayout.Children.Add(refreshView);

            var loadingOverlay = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                InputTransparent = false
            };
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            listLayout.Children.Add(loadingOverlay);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            listLayout.Children.Add(loadingIndicator);

            mainStack.Children.Add(listLayout);
            rootStack.Children.Add(mainStack);

            // Footer
            var footerStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0
            };

            var separator = new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 1,
                BackgroundColor = ThemeColor("LightDarkTheme")
            };
            footerStack.Children.Add(separator);

            var createActionBar = new FlexLayout
            {
                JustifyContent = FlexJustify.Center,
                AlignItems = FlexAlignItems.Center,
                BackgroundColor = ThemeColor("LightDarkTheme"),
                HeightRequest = 30
            };
            createActionBar.SetValue(TouchEffect.NativeAnimationProperty, true);
            var createActionTap = new TapGestureRecognizer();
            createActionTap.Tapped += OpenActionCreation;
            createActionBar.GestureRecognizers.Add(createActionTap);

            var createActionIcon = new Label
            {
                Text = "\uF055",
                TextColor = ThemeColor("BlueTheme"),
                FontFamily = "FontAwesomeSolid",
                Margin = new Thickness(0, 0, 5, 0)
            };
            createActionBar.Children.Add(createActionIcon);

            var createActionLabel = new Label
            {
                Text = RenveTec.Translate.Lang.CreateAction,
                TextColor = Color.White
            };
            createActionBar.Children.Add(createActionLabel);

            footerStack.Children.Add(createActionBar);
            rootStack.Children.Add(footerStack);

            Content = rootStack;
        }
    }
}
