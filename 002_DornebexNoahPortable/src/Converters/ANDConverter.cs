/*
 * Combines several bound values into one boolean. The result is true only when every value
 * converts to true and none is DependencyProperty.UnsetValue; a null array gives false. When a
 * converter parameter is given, the boolean is passed through a BooleanToParamConverter to become
 * a visibility, a negation or one of two parameter values.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    public class ANDConverter : IMultiValueConverter
    {
        private readonly BooleanToParamConverter booleanToParam = new BooleanToParamConverter();

        #region IMultiValueConverter
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool? all = null;
            if (values != null)
            {
                foreach (object value in values)
                {
                    if (value == DependencyProperty.UnsetValue || !System.Convert.ToBoolean(value))
                    {
                        all = false;
                        break;
                    }
                }

                // An empty array never enters the loop, so all stays unset here and the result is
                // true.
                if (!all.HasValue)
                    all = true;
            }

            if (!all.HasValue)
                all = false;

            if (parameter == null)
                return all.Value;
            else
                return booleanToParam.Convert(all.Value, targetType, parameter, culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
