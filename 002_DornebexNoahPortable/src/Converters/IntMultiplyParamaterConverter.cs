/*
 * Multiplies a bound numeric value by the converter parameter and returns a double. The parameter
 * may be a number string, an int or a long. With no parameter, or a parameter of another type, the
 * value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(int), typeof(int))]
    public class IntMultiplyParamaterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
                return value;

            if (parameter is string)
            {
                string sParameter = parameter as string;
                // The string is read with the invariant culture, so a dot marks decimals: "0.5"
                // halves the value. Text that is not a number makes double.Parse throw.
                double dParameter = double.Parse(sParameter, CultureInfo.InvariantCulture);
                return System.Convert.ToDouble(value) * dParameter;
            }
            if (parameter is int) return System.Convert.ToDouble(value) * (int)parameter;
            if (parameter is long) return System.Convert.ToDouble(value) * (long)parameter;
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
