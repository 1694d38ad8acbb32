/*
 * Maps a value to one of two parameter parts split on a comma or bar, and converts the chosen part
 * to targetType with Global.Parse. The first part is used when the value is null, an empty string,
 * or an int or long equal to 1; every other value gets the second part. Without a parameter that
 * splits into exactly two parts, the value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(object), typeof(object))]
    public class IsOneOrNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                string[] parms = parameter.ToString().Split(new char[] { ',', '|' });
                if (parms.Length == 2)
                {
                    if (value == null)
                        return Global.Parse(parms[0], targetType);

                    if (value is string && string.IsNullOrEmpty(value as string))
                        return Global.Parse(parms[0], targetType);

                    if (value is int && (int)value == 1)
                        return Global.Parse(parms[0], targetType);

                    if (value is long && (long)value == 1)
                        return Global.Parse(parms[0], targetType);

                    return Global.Parse(parms[1], targetType);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
