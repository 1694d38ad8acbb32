/*
 * Adds the converter parameter to a bound int. A string parameter is parsed with int.Parse, and an
 * int or long is added directly. With no parameter, or a parameter of another type, the value
 * passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(int), typeof(int))]
    public class IntSumParamaterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
                return value;

            if (parameter is string)
            {
                string sParameter = parameter as string;
                int iParameter = int.Parse(sParameter);
                // The value must be a boxed int; the unboxing cast throws for null, long or
                // double. int.Parse uses the current culture. A long parameter makes the sum a
                // long.
                return (int)value + iParameter;
            }
            if (parameter is int) return (int)value + (int)parameter;
            if (parameter is long) return (int)value + (long)parameter;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
