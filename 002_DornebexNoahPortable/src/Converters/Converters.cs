/*
 * Holds independent WPF binding converters, each configured only through its own settable
 * properties. They turn a boolean into a visibility or one of two parameter values, and a byte
 * count into binary-unit text. Others turn a point list into a path geometry and round doubles and
 * floats. HighlightSearchConverter marks search matches by building XAML text and loading it into
 * a TextBlock. The rest flatten multiline text and parse dd/MM/yyyy dates. Only
 * StringToDateConverter converts back; the other ConvertBack methods return null or throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(bool), typeof(object))]
    public class BooleanToParamConverter : IValueConverter
    {
        /// <summary>
        /// The keywords visibility, visibilityInverted, visibilityHidden and Not are checked first.
        /// A value that is not a bool counts as false. Any other parameter, or a parameter that
        /// does not split into exactly two parts, returns the value unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                if ("visibility".Equals(parameter))
                {
                    if ((value as bool?).GetValueOrDefault())
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                if ("visibilityInverted".Equals(parameter))
                {
                    if ((value as bool?).GetValueOrDefault())
                        return Visibility.Collapsed;
                    else
                        return Visibility.Visible;
                }
                if ("visibilityHidden".Equals(parameter))
                {
                    if ((value as bool?).GetValueOrDefault())
                        return Visibility.Visible;
                    else
                        return Visibility.Hidden;
                }

                if ("Not".Equals(parameter))
                    return !(value as bool?).GetValueOrDefault();

                // The part before the separator is used for true and the part after it for false.
                // For example, "Yes,No" with true returns "Yes". With an enum targetType,
                // "Visible|Collapsed" is parsed into that enum, and Enum.Parse throws if a part is
                // not a member name.
                string[] parms = parameter.ToString().Split(new char[] { ',', '|' });
                if (parms.Length == 2)
                {
                    if (targetType.IsEnum)
                        return Enum.Parse(targetType, parms[(value as bool?).GetValueOrDefault() ? 0 : 1]);
                    return parms[(value as bool?).GetValueOrDefault() ? 0 : 1];
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class HumanLengthConverter : IValueConverter
    {
        private static readonly decimal lengthMultiplier = 1024M;
        /// <summary>
        /// Unit names are indexed by how many times the length was divided by 1024. The loop stops
        /// at the last entry, so very large values stay in YiB even above 1024.
        /// </summary>
        private static readonly string[] scales = new string[] { "B", "KiB", "MiB", "GiB", "TiB", "PiB", "EiB", "ZiB", "YiB" };

        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Convert.ToDecimal accepts any convertible value, including numeric strings, and
            // throws on anything it cannot read as a number.
            decimal coded = System.Convert.ToDecimal(value);
            return GetHumanLength(coded);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Divides by 1024 until the value drops below 1024, counting the divisions as the unit
        /// index. Example: 1536 is divided once to give 1.5, which prints as "1.50 KiB" with
        /// precision 2, while 500 stays "500 B". Negative values are already below 1024, so they
        /// stay in bytes.
        /// </summary>
        public static string GetHumanLength(decimal length, int precision = 2)
        {
            int index = 0;
            for (index = 0; index < scales.Length - 1; index++)
            {
                if (length < 1024)
                    break;
                length /= 1024;
            }

            // Plain bytes, or precision 0, print without decimals. The format groups thousands
            // using the current culture's separators.
            if (index == 0 || precision == 0)
                return string.Format("{0} {1}", length.ToString("###,###,##0"), scales[index]);
            else
                return string.Format("{0} {1}", length.ToString("###,###,##0." + new string('0', precision)), scales[index]);
        }
    }

    [ValueConversion(typeof(IList<Point>), typeof(Geometry))]
    public class PointsToPathConverter : IValueConverter
    {
        /// <summary>
        /// Passed to the PathFigure; when true, the last point joins back to the first.
        /// </summary>
        public bool IsClosed
        {
            get;
            set;
        }

        #region IValueConverter
        /// <summary>
        /// The path starts at point 0, walks forward through indices 2, 4, and so on, then walks
        /// back from the last index down to 1 in steps of 2. With six points the order is 0, 2, 4,
        /// 5, 3, 1. A null or empty list yields null, and a value of any other type makes the cast
        /// throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList<Point> lPoints = (IList<Point>)value;
            if ((lPoints?.Count ?? 0) > 0)
            {
                Point front = lPoints[0];
                List<LineSegment> lLines = new List<LineSegment>();
                for (int i = 2; i < lPoints.Count; i += 2)
                    lLines.Add(new LineSegment(lPoints[i], true));
                for (int i = lPoints.Count - 1; i > 0; i -= 2)
                    lLines.Add(new LineSegment(lPoints[i], true));

                PathFigure fig = new PathFigure(front, lLines, IsClosed);
                PathGeometry geom = new PathGeometry();
                geom.Figures.Add(fig);

                return geom;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    [ValueConversion(typeof(object), typeof(object))]
    public class RoundDoubleConverter : IValueConverter
    {
        public double? OnNull
        {
            get;
            set;
        }

        public int Decimals
        {
            get;
            set;
        }

        #region IValueConverter
        /// <summary>
        /// Null returns OnNull, which may itself be null. Doubles and floats are rounded to
        /// Decimals places, for example 3.14159 with Decimals 2 gives 3.14. A float widens to
        /// double, so the result is a boxed double. Decimals outside 0 to 15 makes Math.Round
        /// throw. Other types pass through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return OnNull;
            if (value is double)
            {
                double dValue = (double)value;
                return Math.Round(dValue, Decimals);
            }
            if (value is float)
            {
                float fValue = (float)value;
                return Math.Round(fValue, Decimals);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class HighlightSearchConverter : IMultiValueConverter
    {
        public Brush Background
        {
            get;
            set;
        }

        public bool Bold
        {
            get;
            set;
        }

        public double? FontSize
        {
            get;
            set;
        }

        public FontFamily FontFamily
        {
            get;
            set;
        }

        public TextWrapping? TextWrapping
        {
            get;
            set;
        }

        public bool FirstCoincidence
        {
            get;
            set;
        }

        #region IValueConverter
        /// <summary>
        /// Expects values[0] to be the text and values[1] the search term; any other count returns
        /// null. It builds a XAML TextBlock string carrying the optional font and wrapping
        /// settings, fills it with Run elements, and parses it with XamlReader. The result is a
        /// live TextBlock, not a string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                // An unset text yields null rather than an empty TextBlock.
                if (values[0] == DependencyProperty.UnsetValue)
                    return null;

                string text0 = values[0]?.ToString() ?? string.Empty;
                string text1 = values[1]?.ToString() ?? string.Empty;
                // An unset search term is treated as empty, so the whole text becomes one plain
                // run.
                if (values[1] == DependencyProperty.UnsetValue)
                    text1 = string.Empty;

                StringBuilder result = new StringBuilder();
                result.Append("<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"");
                if (FontSize.HasValue)
                {
                    result.Append(" FontSize=\"");
                    // The invariant culture writes the size with a dot so the XAML parser reads it
                    // back correctly in any culture.
                    result.Append(FontSize.Value.ToString(CultureInfo.InvariantCulture));
                    result.Append("\"");
                }
                if (FontFamily != null)
                {
                    result.Append(" FontFamily=\"");
                    result.Append(FontFamily.ToString());
                    result.Append("\"");
                }
                if (TextWrapping.HasValue)
                {
                    result.Append(" TextWrapping=\"");
                    result.Append(TextWrapping.ToString());
                    result.Append("\"");
                }
                result.Append(">");

                if (string.IsNullOrEmpty(text1))
                {
                    AppendRun(result, text0, null, null);
                }
                else
                {
                    int nCurrIndex = 0;
                    int searchIndex;
                    // Each pass compares Global.RemoveDiacritics of both strings
                    // case-insensitively, but slices text0 itself using the term's length.
                    // Example: a match at index 5 for a four-character term makes text0[0..5) a
                    // plain run and text0[5..9) a highlighted run, then the search resumes at 9.
                    while ((searchIndex = Global.RemoveDiacritics(text0).IndexOf(Global.RemoveDiacritics(text1), nCurrIndex, StringComparison.InvariantCultureIgnoreCase)) != -1)
                    {
                        if (searchIndex - nCurrIndex > 0)
                            AppendRun(result, text0.Substring(nCurrIndex, searchIndex - nCurrIndex), null, null);
                        AppendRun(result, text0.Substring(searchIndex, text1.Length), Background, Bold);
                        nCurrIndex = searchIndex + text1.Length;

                        // With FirstCoincidence set, only the first match is highlighted and the
                        // rest of the text falls through to the trailing plain run.
                        if (FirstCoincidence)
                            break;
                    }

                    // Appends whatever follows the last match, or the whole text when nothing
                    // matched.
                    if (nCurrIndex < text0.Length)
                        AppendRun(result, text0.Substring(nCurrIndex), null, null);
                }
                result.Append("</TextBlock>");

                using (var sr = new StringReader(result.ToString()))
                using (var xmlReader = XmlReader.Create(sr))
                    return XamlReader.Load(xmlReader);
            }
            return null;
        }

        /// <summary>
        /// Appends one self-closing Run element with the text escaped for XML. Background and bold
        /// are passed only for matches, so plain runs get neither attribute. The brush is written
        /// using its ToString output.
        /// </summary>
        private void AppendRun(StringBuilder result, string text, Brush background, bool? bold)
        {
            result.Append("<Run Text=\"");
            result.Append(SecurityElement.Escape(text).Replace("\"", "&quot;"));
            result.Append("\"");
            if (background != null)
            {
                result.Append(" Background=\"");
                result.Append(Background.ToString());
                result.Append("\"");
            }
            if (bold.GetValueOrDefault())
            {
                result.Append(" FontWeight=\"Bold\"");
            }
            result.Append(" />");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class StringMultilineConverter : IValueConverter
    {
        public string Separator
        {
            get;
            set;
        } = "↵";

        public string Elipsis
        {
            get;
            set;
        } = "…";

        public int MaxLength
        {
            get;
            set;
        } = 0;

        #region IValueConverter
        /// <summary>
        /// Only strings are changed. Each CRLF becomes Separator, which is skipped when Separator
        /// is null or empty; a lone \n or \r is left alone. Then, if MaxLength is positive, the
        /// text is cut to that many characters and Elipsis is appended. Example: MaxLength 5 and
        /// "ab\r\ncdef" become "ab↵cdef", then "ab↵cd…". Values that are not strings pass through.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            string text = value as string;
            if (text != null)
            {
                if (!string.IsNullOrEmpty(Separator))
                    text = text.Replace("\r\n", Separator);

                if (MaxLength > 0 && text.Length > MaxLength)
                {
                    text = text.Substring(0, MaxLength) + (Elipsis ?? string.Empty);
                }
                return text;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    [ValueConversion(typeof(string), typeof(int?))]
    public class StringToDateConverter : IValueConverter
    {
        public string Format
        {
            get;
            set;
        } = "dd/MM/yyyy";

        #region IValueConverter
        /// <summary>
        /// DateTime values pass through unchanged. Strings are parsed with the fixed pattern
        /// dd/MM/yyyy, not with the Format property. Any other value, or text that does not match
        /// the pattern, returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
                return value;

            string text = value as string;
            if (text != null)
            {
                // AssumeUniversal with AdjustToUniversal keeps the parsed date, with Kind Utc,
                // whatever the local time zone.
                if (DateTime.TryParseExact(text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime result))
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Formats with Format, so changing that property changes the output here but not how
        /// Convert parses. Non-DateTime values are returned unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                // The invariant culture keeps "/" in Format as a slash.
                return date.ToString(Format, CultureInfo.InvariantCulture);
            }
            return value;
        }
        #endregion
    }
}
