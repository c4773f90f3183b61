using System.Globalization;

namespace RenveTec.Helpers.Converters
{
    /// <summary>
    /// Row colour by the parity of the item's place in the ItemsSource of the CollectionView given
    /// as parameter.
    /// </summary>
    public class CVAlternativeRowColorConverter : IValueConverter
    {
        public Color EvenColor { get; set; }
        public Color OddColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = 0;
            if (parameter is ItemsView view && view.ItemsSource != null)
            {
                index = view.ItemsSource.Cast<object>().TakeWhile(item => !Equals(item, value)).Count();
            }
            return index % 2 == 0 ? EvenColor : OddColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
