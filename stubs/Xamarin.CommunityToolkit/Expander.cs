// Stands in for the Xamarin.CommunityToolkit package.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    // Tree: Expander > StackLayout > [Header, holder of Content]; a header tap toggles IsExpanded.
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));
        public static new readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).holder.Content = (View)n);
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander),
            propertyChanged: (b, o, n) => ((Expander)b).Update());
        public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((Expander)b).Update());

        readonly StackLayout layout = new StackLayout { Spacing = 0 };
        readonly ContentView holder = new ContentView { IsVisible = false };
        readonly TapGestureRecognizer tap = new TapGestureRecognizer();

        public Expander()
        {
            tap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            layout.Children.Add(holder);
            base.Content = layout;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public new View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Here this only asks for a new measure; no size animation runs.
        /// </summary>
        public void ForceUpdateSize() => InvalidateMeasure();

        void OnHeaderChanged(View oldHeader, View newHeader)
        {
            if (oldHeader != null)
            {
                oldHeader.GestureRecognizers.Remove(tap);
                layout.Children.Remove(oldHeader);
            }
            if (newHeader != null)
            {
                newHeader.GestureRecognizers.Add(tap);
                layout.Children.Insert(0, newHeader);
            }
        }

        /// <summary>
        /// Expanding and collapsing only switch the holder's visibility, at once, without the
        /// toolkit's animation.
        /// </summary>
        void Update()
        {
            if (IsExpanded && Content == null && ContentTemplate != null)
            {
                Content = (View)ContentTemplate.CreateContent();
            }
            holder.IsVisible = IsExpanded;
        }
    }
}
