/*
 * WPF binding converters that reshape values between view-model data and what the UI shows. The
 * numeric converters sum int and long values, format decimals, or parse strings, and each has a
 * fixed direction for text and numbers. Other converters join lists into text, pick an array or
 * list element, or map a DataType to an application icon resource. IsNullOrEmptyConverter and
 * BooleanOrConverter reduce values to a true/false choice. Global.Parse or a
 * BooleanToParamConverter then turns that choice into an output described by the binding
 * parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Converters
{
    /// <summary>
    /// SumConverter which provides adding of data values
    /// Supports types int and long
    /// </summary>
    public class SumConverterConverter : IMultiValueConverter
    {
        /// <summary>
        /// Define "0" result will be returned as NULL (useful for nullable elements)
        /// </summary>
        public bool ZeroIsNull { get; set; }

        /// <summary>
        /// Adds every int or long among the bound values and ignores any other type, so {2, 3L,
        /// "x"} gives 5 as a long. If no value is an int or long, the result is null rather than 0.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Starting at null keeps "no numeric input" apart from a real sum of zero.
            long? sum = null;

            foreach (var value in values)
            {
                if (value is int i)
                {
                    if (!sum.HasValue)
                        sum = i;
                    else
                        sum += i;
                }
                else if (value is long l)
                {
                    if (!sum.HasValue)
                        sum = l;
                    else
                        sum += l;
                }
            }

            // A null sum compares unequal to 0, so only an actual zero total is turned into null
            // here.
            if (sum == 0 && ZeroIsNull)
                return null;

            return sum;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Provides a way to apply custom logic to a binding.
    /// </summary>
    [ValueConversion(typeof(object), typeof(string))]
    public class StringJoinConverter : IValueConverter
    {
        /// <summary>
        /// Gets or sets Separator
        /// </summary>
        public string Separator { get; set; } = ", ";

        /// <summary>
        /// Convert the list to text
        /// </summary>
        /// <param name="value">Value to be converted</param>
        /// <param name="targetType">Parameter has no meaning and is ignored.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">Parameter has no meaning and is ignored.</param>
        /// <returns>Text presenting of value</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value is passed through unchanged.
            if (value == null)
                return null;

            // Only IList values are joined; any other value, including a plain string, is returned
            // as it is.
            if (value is IList list)
            {
                if (parameter is string format && !string.IsNullOrEmpty(format))
                {
                    // The parameter becomes a composite format item, so "N2" builds "{0:N2}". The
                    // list {1.5, 2} then gives "1.50, 2.00" with the default separator, formatted
                    // in the current culture.
                    return string.Join(Separator, list.Cast<object>().Select(x => string.Format("{0:" + format + "}", x)));
                }
                else
                {
                    // Null items yield null strings, which string.Join writes as empty text, so
                    // {1, null, 3} gives "1, , 3".
                    return string.Join(Separator, list.Cast<object>().Select(x => x?.ToString()));
                }
            }

            return value;
        }

        /// <summary>
        /// Conversion back is not supported
        /// </summary>
        /// <param name="value">Parameter has no meaning and is ignored.</param>
        /// <param name="targetType">Parameter has no meaning and is ignored.</param>
        /// <param name="parameter">Parameter has no meaning and is ignored.</param>
        /// <param name="culture">Parameter has no meaning and is ignored.</param>
        /// <returns>Always null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Converts string to decimal value, or opposite.
    /// </summary>
    [ValueConversion(typeof(string), typeof(decimal?))]
    public class StringToDecimalConverter : IValueConverter
    {
        /// <summary>
        /// A trailing "%" in Format switches both directions into percent mode.
        /// </summary>
        public string Format { get; set; }

        public StringToDecimalConverter()
        {
            // The default shows two decimals with group separators, so 1234.5 becomes "1,234.50".
            Format = "#,##0.00";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Strings pass through so that text already in the target is not reformatted.
            if (value is string)
                return value;

            if (value is decimal d)
            {
                if (Format.EndsWith("%"))
                {
                    // In percent mode the value is scaled by 100 and the format is stripped of
                    // spaces and "%". Then " %" is appended, so 0.125 with "0.0 %" gives "12.5 %".
                    // ToString(format) uses the current culture, not the culture argument.
                    return (d * 100).ToString(Format.Trim(new char[] { ' ', '%' })) + " %";
                }
                else
                {
                    return d.ToString(Format);
                }
            }

            // Any other type, including null, yields null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is decimal)
                return value;
            if (value is decimal?)
                return value;

            // A value that is not a string becomes empty text, so it ends in a null result.
            string str = (value as string) ?? string.Empty;
            if (!string.IsNullOrEmpty(str.Trim()))
            {
                if (Format.EndsWith("%"))
                {
                    // This mirrors Convert: "12.5 %" is trimmed to "12.5", parsed, and divided by
                    // 100 to give 0.125.
                    str = str.Trim(new char[] { ' ', '%' });
                    // Parsing uses the current culture, and a failed parse falls through to the
                    // null result.
                    if (decimal.TryParse(str, out decimal res))
                    {
                        return res / 100;
                    }
                }
                else
                {
                    if (decimal.TryParse(str, out decimal res))
                    {
                        return res;
                    }
                }
            }

            // Blank or unparseable input returns null, so the bound property must accept null.
            return null;
        }
    }

    /// <summary>
    /// Converts string to integer value, or empty string (null) to NULL value
    /// </summary>
    [ValueConversion(typeof(string), typeof(int?))]
    public class StringToIntConverter : IValueConverter
    {
        /// <summary>
        /// Unlike the decimal converter, Convert here goes from string to int. An int that is
        /// already there is passed through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int || value is int?)
                return value;

            string str = (value as string) ?? string.Empty;
            // Empty or whitespace-only text gives null instead of a parse attempt.
            if (!string.IsNullOrEmpty(str.Trim()))
            {
                // "42" gives 42, while "abc" or a number outside the int range fails TryParse and
                // ends in null.
                if (int.TryParse(str, out int res))
                {
                    return res;
                }
            }

            return null;
        }

        /// <summary>
        /// ConvertBack renders an int as text with the current culture and passes strings through.
        /// Every other value gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
                return value;

            if (value is int i)
            {
                return i.ToString();
            }

            return null;
        }
    }

    /// <summary>
    /// Provides a way to apply custom logic to a binding.
    /// </summary>
    [ValueConversion(typeof(object), typeof(object))]
    public class ArrayIndexConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects exactly two bound values, a collection and an int index, and returns null for
        /// any other shape or an out-of-range index.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Array is tested before IList because arrays also implement IList. An array is then
            // checked against its own lower and upper bounds.
            if (values != null && values.Length == 2 && values[0] is Array array)
            {
                // An invalid index on an array returns null; the IList branch is not tried.
                if (values[1] is int index && array != null && index >= array.GetLowerBound(0) && index <= array.GetUpperBound(0))
                {
                    return array.GetValue(index);
                }
            }
            else if (values != null && values.Length == 2 && values[0] is IList list)
            {
                // For lists the valid range is 0 to Count - 1, so index 3 on a three-item list
                // gives null.
                if (values[1] is int index && list != null && index >= 0 && index < list.Count)
                {
                    return list[index];
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Provides a way to apply custom logic to a binding.
    /// </summary>
    [ValueConversion(typeof(NoahWebService.DataType), typeof(object))]
    public class DataDefinitionTypeIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a DataType, including null, falls back to default(DataType).
            // Which icon that gets depends on the enum member with value zero.
            var enumValue = (value as DataType?) ?? default(DataType);
            switch (enumValue)
            {
                case DataType.Bit:
                    // Icons come from the application-level resources, so each key used here must
                    // be defined there.
                    return Application.Current.Resources["IconDataDefinitionBoolean"];
                case DataType.Int:
                    return Application.Current.Resources["IconDataDefinitionInteger"];
                case DataType.Decimal:
                    return Application.Current.Resources["IconDataDefinitionDecimal"];
                case DataType.String:
                    return Application.Current.Resources["IconDataDefinitionString"];
                case DataType.Enum:
                    return Application.Current.Resources["IconDataDefinitionEnum"];
                case DataType.MultiEnum:
                    return Application.Current.Resources["IconDataDefinitionMultiEnum"];
                case DataType.Audio:
                    return Application.Current.Resources["IconDataDefinitionAudio"];
                case DataType.Photo:
                    return Application.Current.Resources["IconDataDefinitionPhoto"];
                case DataType.Date:
                    return Application.Current.Resources["IconDataDefinitionDate"];
                default:
                    return Application.Current.Resources["IconDataDefinitionUnknown"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Provides a way to apply custom logic to a binding.
    /// </summary>
    [ValueConversion(typeof(object), typeof(object))]
    public class IsNullOrEmptyConverter : IValueConverter
    {
        /// <summary>
        /// Without a usable parameter this returns a bool: true for null or an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                // A parameter such as "Collapsed|Visible" or "Collapsed,Visible" is split on both
                // separators. The first part is the result for null or empty, the second for
                // anything else.
                string[] pp = parameter.ToString().Split(new char[] { ',', '|' });
                // Only exactly two parts enable this mode; any other count falls back to the bool
                // result.
                if (pp.Length == 2)
                {
                    if (value == null)
                    {
                        // Global.Parse turns the chosen part into targetType.
                        return Global.Parse(pp[0], targetType);
                    }
                    else if (value is IList list)
                    {
                        // An empty list counts as empty, a non-empty list as filled.
                        if (list.Count == 0)
                            return Global.Parse(pp[0], targetType);
                        else
                            return Global.Parse(pp[1], targetType);
                    }
                    else if (value is string vals && string.IsNullOrEmpty(vals))
                    {
                        return Global.Parse(pp[0], targetType);
                    }

                    // Every other value, including non-empty strings and objects that are not
                    // lists, takes the second part.
                    return Global.Parse(pp[1], targetType);
                }
            }

            var s = value as string;
            if (s != null)
                return string.IsNullOrEmpty(s);

            // In the bool mode an empty list is neither null nor a string, so it gives false here.
            return value == null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Provides any boolean is true than false
    /// </summary>
    public class BooleanOrConverter : IMultiValueConverter
    {
        /// <summary>
        /// A single instance is reused to turn the boolean result into the output the parameter
        /// describes.
        /// </summary>
        private readonly BooleanToParamConverter booleanToParamConverter = new BooleanToParamConverter();

        /// <summary>
        /// Returns true at the first value that is a true bool or any non-null value that is not a
        /// bool, even an empty string. False or null values are skipped.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                foreach (var value in values)
                {
                    if (value is bool || value is bool?)
                    {
                        // The boxed value unboxes as bool?, and GetValueOrDefault reads its true
                        // or false.
                        if ((value as bool?).GetValueOrDefault())
                        {
                            if (parameter != null)
                            {
                                return booleanToParamConverter.Convert(true, targetType, parameter, culture);
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (value != null)
                        {
                            if (parameter != null)
                            {
                                return booleanToParamConverter.Convert(true, targetType, parameter, culture);
                            }
                            else
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            // A null or empty values array, or one holding only false and null values, reaches
            // this false result.
            if (parameter != null)
            {
                return booleanToParamConverter.Convert(false, targetType, parameter, culture);
            }
            else
            {
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
