/*
 * Turns any enum value, including NoahWebService.AccessionType, into its member name using
 * ToString, and returns null for anything else; converting back always yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class EnumNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is NoahWebService.AccessionType)
            {
                NoahWebService.AccessionType type = (NoahWebService.AccessionType)value;
                return type.ToString();
            }

            // Boxed enums of any type match here. A number with no named member prints as its
            // digits.
            Enum enumObject = value as Enum;
            if (enumObject != null)
                return enumObject.ToString();

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
