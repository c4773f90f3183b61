/*
 * Builds the comments page in code: a title bar with area, treatments, notifications and logout
 * controls, then a search row, a pull-to-refresh comment list with a loading overlay, and a bar
 * for creating a comment. Most controls bind by path to the CommentsVM made here as
 * BindingContext, which supplies the comments, loading state and commands, while taps and clicks
 * go to page handlers.
 */
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Effects;
using RenveTec.ViewModels.Comments;
using RenveTec.Logic;
using RenveTec.Logic.Behavior;
using RenveTec.Helpers.Converters;
using RenveTec.Translate;

namespace RenveTec.Views.Comments
{
    public partial class Comments : ContentPage
    {
        private FlexLayout viewHeader;
        private Label AreaName;
        private CommentsVM RootContext;
        private SearchBar searchBar;
        private CollectionView CommentCollection;

        private void InitializeComponent()
        {
            viewHeader = new FlexLayout
            {
                Direction = FlexDirection.Row,
                AlignItems = FlexAlignItems.Center,
                JustifyContent = FlexJustify.SpaceBetween,
                Padding = new Thickness(10, 0, 10, 0)
            };

            var areaButton = new Button
            {
                Text = "\uF0E8",
                Padding = new Thickness(0),
                CornerRadius = 20,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["VeryDarkTheme"],
                FontFamily = "FontAwesomeLight",
                FontSize = 20
            };
            FlexLayout.SetBasis(areaButton, new FlexBasis(0.15f, true));
            areaButton.Clicked += OpenAreaNavigation;
            viewHeader.Children.Add(areaButton);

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
            var areaTap = new TapGestureRecognizer();
            areaTap.Tapped += OpenAreaNavigation;
            AreaName.GestureRecognizers.Add(areaTap);
            viewHeader.Children.Add(AreaName);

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
            ((ICollection<View>)treatmentsLayout.Children).Add(treatmentsButton);
            ((ICollection<View>)treatmentsLayout.Children).Add(CreateBadge("TreatmentNumberLabel"));
            viewHeader.Children.Add(treatmentsLayout);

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
            ((ICollection<View>)notificationsLayout.Children).Add(notificationsButton);
            ((ICollection<View>)notificationsLayout.Children).Add(CreateBadge("NotificationNumberLabel"));
            viewHeader.Children.Add(notificationsLayout);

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
            FlexLayout.SetBasis(logoutButton, new FlexBasis(0.1f, true));
            logoutButton.Clicked += Logout;
            viewHeader.Children.Add(logoutButton);

            NavigationPage.SetTitleView(this, viewHeader);

            RootContext = new CommentsVM();
            BindingContext = RootContext;

            var rowColorConverter = new CVAlternativeRowColorConverter
            {
                EvenColor = (Color)Application.Current.Resources["VeryDarkTheme"],
                OddColor = (Color)Application.Current.Resources["VeryDarkTheme"]
            };
            Resources.Add("AlternativeRowColorConverter", rowColorConverter);

            var body = new StackLayout { VerticalOptions = LayoutOptions.StartAndExpand };

            var searchRow = new FlexLayout
            {
                Direction = FlexDirection.Row,
                JustifyContent = FlexJustify.SpaceBetween
            };

            searchBar = new SearchBar
            {
                Placeholder = Lang.Search,
                CancelButtonColor = Color.White,
                PlaceholderColor = Color.LightGray,
                TextColor = Color.White,
                BackgroundColor = (Color)Application.Current.Resources["LightDarkTheme"],
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SearchBar)),
                HorizontalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Italic
            };
            FlexLayout.SetGrow(searchBar, 1f);
            FlexLayout.SetBasis(searchBar, new FlexBasis(0.8f, true));
            searchBar.SetBinding(SearchBar.SearchCommandProperty, "FilterBySearchCommand");
            searchBar.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: searchBar));
            searchBar.Behaviors.Add(new TextChangedBehavior());
            searchRow.Children.Add(searchBar);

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
            FlexLayout.SetBasis(expandAllButton, new FlexBasis(0.1f, true));
            expandAllButton.SetBinding(Button.TextProperty, "ExpandAllIcon");
            expandAllButton.SetBinding(Button.CommandProperty, "ExpandAllCommand");
            expandAllButton.SetBinding(VisualElement.RotationProperty, "ExpandAllRotation");
            searchRow.Children.Add(expandAllButton);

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
            FlexLayout.SetBasis(filterButton, new FlexBasis(0.1f, true));
            filterButton.Clicked += OpenFilters;
            searchRow.Children.Add(filterButton);

            body.Children.Add(searchRow);

            var listArea = new AbsoluteLayout();

            var refreshView = new RefreshView
            {
                RefreshColor = (Color)Application.Current.Resources["BlueTheme"]
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshCommand");
            AbsoluteLayout.SetLayoutFlags(refreshView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(refreshView, new Rectangle(0, 0, 1, 1));

            CommentCollection = new CollectionView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { VerticalItemSpacing = 3 },
                ItemTemplate = new DataTemplate(CreateCommentExpander)
            };
            CommentCollection.SetBinding(ItemsView.ItemsSourceProperty, "Comments");
            refreshView.Content = CommentCollection;
            listArea.Children.Add(refreshView);

            var loadingOverlay = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.8,
                InputTransparent = false
            };
            AbsoluteLayout.SetLayoutFlags(loadingOverlay, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(loadingOverlay, new Rectangle(0, 0, 1, 1));
            loadingOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            listArea.Children.Add(loadingOverlay);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsLoading");
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            AbsoluteLayout.SetLayoutFlags(loadingIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(loadingIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            listArea.Children.Add(loadingIndicator);

            body.Children.Add(listArea);

            var footer = new StackLayout
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                Spacing = 0
            };
            footer.Children.Add(new BoxView
            {
                Color = Color.White,
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 1
            });

            var createBar = new FlexLayout
            {
                Padding = new Thickness(0),
                JustifyContent = FlexJustify.Center,
                AlignItems = FlexAlignItems.Center,
                BackgroundColor = (Color)Application.Current.Resources["LightDarkTheme"],
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            createBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreateRunning",
                converter: (IValueConverter)Application.Current.Resources["InverseBoolConverter"]));
            TouchEffect.SetNativeAnimation(createBar, true);
            var createTap = new TapGestureRecognizer();
            createTap.Tapped += OpenCommentCreation;
            createBar.GestureRecognizers.Add(createTap);
            createBar.Children.Add(new Label
            {
                Text = "\uF055",
                TextColor = (Color)Application.Current.Resources["BlueTheme"],
                FontFamily = "FontAwesomeSolid",
                Margin = new Thickness(0, 0, 5, 0)
            });
            createBar.Children.Add(new Label
            {
                Text = Lang.CreateComment,
                TextColor = Color.White
            });
            footer.Children.Add(createBar);

            var root = new StackLayout { Spacing = 0 };
            root.Children.Add(body);
            root.Children.Add(footer);
            Content = root;
        }

        /// <summary>
        /// Makes a 17 by 17 rounded badge placed at x 0, y 1 of its RelativeLayout parent, with a
        /// label bound to countPath, so each header button shows its own count.
        /// </summary>
        private static Frame CreateBadge(string countPath)
        {
            var badge = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["NotifBadge"],
                CornerRadius = 8f,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                HasShadow = false
            };
            RelativeLayout.SetHeightConstraint(badge, Constraint.Constant(17));
            RelativeLayout.SetWidthConstraint(badge, Constraint.Constant(17));
            RelativeLayout.SetXConstraint(badge, Constraint.RelativeToParent(parent => 0));
            RelativeLayout.SetYConstraint(badge, Constraint.RelativeToParent(parent => 1));

            var countLabel = new Label
            {
                TextColor = Color.White,
                FontSize = 8,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            // This path is resolved against GlobalUserVM, the header's BindingContext, which the badge
            // inherits.
            countLabel.SetBinding(Label.TextProperty, countPath);
            RelativeLayout.SetWidthConstraint(countLabel, Constraint.Constant(17));

            var countHolder = new StackLayout { WidthRequest = 17 };
            countHolder.Children.Add(countLabel);
            badge.Content = countHolder;
            return badge;
        }

        /// <summary>
        /// App.Logout runs only while BindingContext is a CommentsVM, as InitializeComponent sets
        /// it.
        /// </summary>
        public void Logout(object sender, System.EventArgs e)
        {
            if(BindingContext is CommentsVM)
            {
                App.Logout();
            }
        }
    }
}
