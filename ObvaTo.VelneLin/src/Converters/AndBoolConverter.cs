/*
 * Multi-binding converter that returns true only when all bound values are true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    public class AndBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Each value is unboxed to bool?, so null counts as not true. With an empty array the
            // loop never runs and the result is true.
            foreach (bool? param in values)
                if (param != true)
                    return false;
            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
