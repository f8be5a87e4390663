using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    /// <summary>
    /// ToLower uses the current culture; a null value yields null.
    /// </summary>
    public class ToLowerStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (string)value;

            return text?.ToLower();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
