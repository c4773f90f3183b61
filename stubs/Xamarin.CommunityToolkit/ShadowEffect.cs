// Stands in for the Xamarin.CommunityToolkit package.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    // Visual only: the values are stored and draw nothing headless.
    public static class ShadowEffect
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.CreateAttached("Color", typeof(Color), typeof(ShadowEffect), Color.Default);
        public static readonly BindableProperty OpacityProperty = BindableProperty.CreateAttached("Opacity", typeof(double), typeof(ShadowEffect), 0.0);
        public static readonly BindableProperty OffsetXProperty = BindableProperty.CreateAttached("OffsetX", typeof(double), typeof(ShadowEffect), 0.0);
        public static readonly BindableProperty OffsetYProperty = BindableProperty.CreateAttached("OffsetY", typeof(double), typeof(ShadowEffect), 0.0);

        /// <summary>
        /// The toolkit also has Set methods; here the values can be set only through SetValue or
        /// XAML.
        /// </summary>
        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);
        public static double GetOpacity(BindableObject view) => (double)view.GetValue(OpacityProperty);
        public static double GetOffsetX(BindableObject view) => (double)view.GetValue(OffsetXProperty);
        public static double GetOffsetY(BindableObject view) => (double)view.GetValue(OffsetYProperty);
    }
}
