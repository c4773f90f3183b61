// Stands in for the Xamarin.CommunityToolkit package.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class TouchEffect
    {
        /// <summary>
        /// NativeAnimation is stored only; no touch feedback is drawn here.
        /// </summary>
        public static readonly BindableProperty NativeAnimationProperty = Attached("NativeAnimation", typeof(bool), false);
        public static readonly BindableProperty CommandProperty = Attached("Command", typeof(ICommand));
        public static readonly BindableProperty CommandParameterProperty = Attached("CommandParameter", typeof(object));
        public static readonly BindableProperty LongPressCommandProperty = Attached("LongPressCommand", typeof(ICommand));
        public static readonly BindableProperty LongPressCommandParameterProperty = Attached("LongPressCommandParameter", typeof(object));

        static BindableProperty Attached(string name, System.Type type, object defaultValue = null) =>
            BindableProperty.CreateAttached(name, type, typeof(TouchEffect), defaultValue);

        public static bool GetNativeAnimation(BindableObject view) => (bool)view.GetValue(NativeAnimationProperty);
        public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);
        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);
        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);
        public static ICommand GetLongPressCommand(BindableObject view) => (ICommand)view.GetValue(LongPressCommandProperty);
        public static object GetLongPressCommandParameter(BindableObject view) => view.GetValue(LongPressCommandParameterProperty);

        // Headless input: the host and tests call these in place of a finger.
        public static void SendTap(BindableObject view) => GetCommand(view)?.Execute(GetCommandParameter(view));

        /// <summary>
        /// The long-press command runs at once, with no hold time as on a device.
        /// </summary>
        public static void SendLongPress(BindableObject view) =>
            GetLongPressCommand(view)?.Execute(GetLongPressCommandParameter(view));
    }
}
