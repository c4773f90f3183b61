/*
 * Builds, in code, the view for one dashboard domain entry. A header shows a tappable icon and
 * name, which triggers a command found through the element named RootContext, and three colored
 * shift-count badges. Below it a wrapping row of indicator cards is built from the entry's
 * associated indicators. Every data binding path starts at Value, so these values are read from
 * the Value property of whatever BindingContext the returned view inherits.
 */
namespace RenveTec.Views.Dashboard
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    
    public partial class Dashboard : Xamarin.Forms.ContentPage
    {
        
        #pragma warning disable CS0169
        /// <summary>
        /// Nothing assigns these fields: CreateDomainTemplate below builds the elements in code, and
        /// Dashboard.xaml does not name them.
        /// </summary>
        private Xamarin.Forms.StackLayout DaysIconStackLayout;
        
        private Xamarin.Forms.Label Indicator;
        
        private Xamarin.Forms.Label IndicatorDescription;
        
        private Xamarin.Forms.Frame ShiftSuccess;
        
        private Xamarin.Forms.Label NbGoodShift;
        
        private Xamarin.Forms.Frame ShiftAverage;
        
        private Xamarin.Forms.Label NbAverageShift;
        
        private Xamarin.Forms.Frame ShiftFail;
        
        private Xamarin.Forms.Label NbBadShift;
        
        private Xamarin.Forms.FlexLayout IndicatorsFlexLayout;
        
        #pragma warning restore CS0169
        
        /// <summary>
        /// Each call returns a new, unshared element tree, so the method can serve as a template
        /// factory. Nothing here sets a BindingContext.
        /// </summary>
        private Xamarin.Forms.View CreateDomainTemplate()
        {
            var domainLayout = new Xamarin.Forms.StackLayout();

            var headerFlexLayout = new Xamarin.Forms.FlexLayout
            {
                JustifyContent = Xamarin.Forms.FlexJustify.SpaceBetween,
                AlignItems = Xamarin.Forms.FlexAlignItems.Center,
                Padding = new Xamarin.Forms.Thickness(10, 0, 10, 0)
            };

            var domainTitleLayout = new Xamarin.Forms.StackLayout
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal
            };
            // The binding source is looked up once, when this method runs. The command therefore
            // resolves against the RootContext element, not the domain entry that feeds the other
            // bindings.
            var domainTap = new Xamarin.Forms.TapGestureRecognizer();
            domainTap.SetBinding(Xamarin.Forms.TapGestureRecognizer.CommandProperty,
                new Xamarin.Forms.Binding("SetIndicatorDimCommand", source: this.FindByName<object>("RootContext")));
            domainTitleLayout.GestureRecognizers.Add(domainTap);

            var domainIcon = new Xamarin.Forms.Label
            {
                FontFamily = "FontAwesomeSolid",
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontSize = 15
            };
            // The icon text is a glyph that only renders correctly with the FontAwesomeSolid font
            // family set above.
            domainIcon.SetBinding(Xamarin.Forms.Label.TextProperty, "Value.Domain.Icon");
            domainIcon.SetBinding(Xamarin.Forms.Label.TextColorProperty, "Value.Domain.HexColor");
            domainTitleLayout.Children.Add(domainIcon);

            var domainName = new Xamarin.Forms.Label
            {
                TextColor = Xamarin.Forms.Color.White,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontSize = 25
            };
            domainName.SetBinding(Xamarin.Forms.Label.TextProperty, "Value.Domain.TranslatedName");
            domainTitleLayout.Children.Add(domainName);

            headerFlexLayout.Children.Add(domainTitleLayout);

            var shiftCountLayout = new Xamarin.Forms.StackLayout
            {
                Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                HeightRequest = 20
            };
            // The badges are added left to right as good, average and bad. Each pairs a color
            // resource key with its own count path, so reordering these lines reorders the badges.
            shiftCountLayout.Children.Add(CreateShiftCountFrame("IndicatorGoodValue", "Value.NbGoodShifts"));
            shiftCountLayout.Children.Add(CreateShiftCountFrame("IndicatorAverageValue", "Value.NbAverageShifts"));
            shiftCountLayout.Children.Add(CreateShiftCountFrame("IndicatorBadValue", "Value.NbBadShifts"));
            headerFlexLayout.Children.Add(shiftCountLayout);

            domainLayout.Children.Add(headerFlexLayout);

            var associatedIndicatorsFlexLayout = new Xamarin.Forms.FlexLayout
            {
                Direction = Xamarin.Forms.FlexDirection.Row,
                Wrap = Xamarin.Forms.FlexWrap.Wrap
            };
            // The item template below calls CreateIndicatorCardView once for each item in
            // AssociatedIndicators. With Wrap set, cards that overflow the width flow onto a new
            // row instead of being clipped.
            associatedIndicatorsFlexLayout.SetBinding(Xamarin.Forms.BindableLayout.ItemsSourceProperty, "Value.AssociatedIndicators");
            Xamarin.Forms.BindableLayout.SetItemTemplate(associatedIndicatorsFlexLayout,
                new Xamarin.Forms.DataTemplate(CreateIndicatorCardView));
            domainLayout.Children.Add(associatedIndicatorsFlexLayout);

            return domainLayout;
        }

        /// <summary>
        /// The background color is resolved right away through FindColorResource. Later changes to
        /// that resource do not repaint an existing badge, and a missing key fails while the
        /// template is being built.
        /// </summary>
        private Xamarin.Forms.Frame CreateShiftCountFrame(string colorKey, string countPath)
        {
            var countLabel = new Xamarin.Forms.Label
            {
                WidthRequest = 40,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                TextColor = Xamarin.Forms.Color.White
            };
            // countPath is relative to the inherited BindingContext, for example
            // Value.NbGoodShifts.
            countLabel.SetBinding(Xamarin.Forms.Label.TextProperty, countPath);

            return new Xamarin.Forms.Frame
            {
                BackgroundColor = FindColorResource(colorKey),
                Padding = new Xamarin.Forms.Thickness(0),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                WidthRequest = 20,
                CornerRadius = 3,
                HasShadow = false,
                Content = countLabel
            };
        }

        /// <summary>
        /// Page resources are checked first, then application resources. A key found in both
        /// resolves to the page's value.
        /// </summary>
        private Xamarin.Forms.Color FindColorResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Xamarin.Forms.Color)value;
            // Unlike the page lookup, this indexer has no fallback. A missing key, or a value that
            // is not a Color, throws here.
            return (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
