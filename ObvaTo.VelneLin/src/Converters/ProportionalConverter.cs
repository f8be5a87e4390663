/*
 * Scales a double binding value by a factor passed as the converter parameter. For example, a
 * width of 300 with parameter 0.5 gives 150.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    /// <summary>
    /// Конвертер для вычисления пропорционального размера
    /// </summary>
    public class ProportionalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must already be a boxed double; a string or an int here makes the cast
            // throw.
            var partVal = (double)parameter;
            return (double)value * partVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
