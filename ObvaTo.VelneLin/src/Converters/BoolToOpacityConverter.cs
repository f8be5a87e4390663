/*
 * Maps a bool to opacity: true gives 1, fully visible, and false gives 0, fully transparent; the
 * binding can only go one way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    /// <summary>
    /// Конвертация из bool в значение прозрачности
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This returns a boxed int rather than a double. The direct unbox requires value to be
            // a non-null bool, or it throws.
            return (bool) value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
