/*
 * Set compares the values with EqualityComparer<T>.Default, stores the new one and raises
 * PropertyChanged with the calling property's name, so a setter written as Set(ref field, value)
 * notifies only when the value really changes.
 */
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;

namespace RenveTec.Logic
{
    /// <summary>
    /// Base of every bindable object: raises PropertyChanged and gives access to the translations.
    /// </summary>
    public class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        protected static readonly ResourceManager TranslateManager = Translate.Lang.ResourceManager;

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returning false on equal values avoids repeated notifications; for reference types
            // without an Equals override, this compares references.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
