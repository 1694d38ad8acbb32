/*
 * Formats integers for display. PlantSelectionNumberConverter builds a research plant's selection
 * text from its number, prefix and label. IntNameConverter picks one of three format strings by
 * the sign of an int or long. Both return null for inputs they do not handle, and both convert
 * back to null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Dornebex.Noah.Portable.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class PlantSelectionNumberConverter : IValueConverter
    {
        /// <summary>
        /// A plant with no selection number gives null. Zero gives "0" without the prefix. A
        /// positive number gives the prefix followed by the number, for example prefix "P" and 12
        /// give "P12".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            NoahWebService.ResearchPlant plant = value as NoahWebService.ResearchPlant;
            if (plant != null)
            {
                if (!plant.SelectionNumber.HasValue)
                    return null;
                int nSelectionNumber = plant.SelectionNumber.GetValueOrDefault();
                string sSelectionNumberPrefix = plant.SelectionNumberPrefix ?? string.Empty;

                if (nSelectionNumber == 0)
                    return nSelectionNumber.ToString();

                // Accessions starting with minus are from a bulk.
                if (nSelectionNumber < 0)
                {
                    // Negative numbers print their absolute value. With no label, or the label
                    // "Bulk", -3 with prefix "P" gives "PBulk3". With the label "Row" it gives
                    // "Row-P3".
                    string label = plant.SelectionLabel ?? "Bulk";
                    if (label.Equals("Bulk"))
                        return string.Format("{0}{1}{2}", sSelectionNumberPrefix, label, Math.Abs(nSelectionNumber));
                    else
                        return string.Format("{0}-{1}{2}", label, sSelectionNumberPrefix, Math.Abs(nSelectionNumber));
                }

                if (nSelectionNumber >= 0)
                    return sSelectionNumberPrefix + nSelectionNumber.ToString();
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    [ValueConversion(typeof(object), typeof(string))]
    public class IntNameConverter : IValueConverter
    {
        public string Zero
        {
            get;
            set;
        }

        public string Negative
        {
            get;
            set;
        }

        public string Positive
        {
            get;
            set;
        }

        public bool NegativeAbsolute
        {
            get;
            set;
        }

        #region IValueConverter
        /// <summary>
        /// Only boxed int or long values are formatted; other numeric types give null. Zero is
        /// tested first, so 0 uses Zero when it is set and otherwise falls to Positive. When the
        /// matching pattern is null the result is null. With NegativeAbsolute, the pattern "{0}
        /// less" turns -4 into "4 less", and long.MinValue makes Math.Abs overflow and throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            if (value is int || value is long)
            {
                long number = System.Convert.ToInt64(value);
                if (number == 0 && Zero != null)
                    return string.Format(Zero, number);
                if (number < 0 && Negative != null)
                    return string.Format(Negative, NegativeAbsolute ? Math.Abs(number) : number);
                if (number >= 0 && Positive != null)
                    return string.Format(Positive, number);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
