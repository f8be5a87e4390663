/*
 * Turns a bool binding value into the int 1 or 0; converting back throws NotSupportedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    /// <summary>
    /// Конвертация из bool в int
    /// </summary>
    public class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is unboxed directly, so null throws NullReferenceException and a non-bool
            // throws InvalidCastException.
            return (bool)value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
