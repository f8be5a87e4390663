/*
 * Multi-binding converter that fills numbered placeholders in the parameter text with the bound
 * values.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ObvaTo.VelneLin.Converters
{
    public class StringFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string text = (string)parameter;

            for (int i = 0; i < values.Length; i++)
            {
                string val = values[i] == null ? string.Empty : values[i].ToString();
                // Each literal "{i}" is replaced with the i-th value's ToString(), and null
                // becomes empty. For example, "{0} of {1}" with 3 and 10 gives "3 of 10";
                // placeholders with no matching value stay as written.
                text = text.Replace(string.Format("{{{0}}}", i), val);
            }

            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
