// Stands in for the Rg.Plugins.Popup package (headless popup stack): animation settings, not played headless.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// These settings are stored only; nothing animates.
    /// </summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}
