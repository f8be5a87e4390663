/*
 * Inverted opacity mapping: true gives 0 and hides the element, false gives 1 and shows it;
 * converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    /// <summary>
    /// Конвертация из bool в значение прозрачности
    /// </summary>
    public class BoolToOpacityInvertConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // As in the non-inverted converter, value must be a non-null bool, otherwise the unbox
            // throws.
            return (bool) value ? 0 : 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
