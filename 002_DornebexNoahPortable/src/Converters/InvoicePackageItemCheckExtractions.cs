/*
 * Decides, as a Visibility, whether package-extraction content shows for a whole invoice or a
 * single invoice item. GetCount works per item. An item with no denomination, or one not from
 * stock, is forced collapsed. An item with no count is forced visible. Otherwise GetCount returns
 * the count left after subtracting each package extraction. An invoice shows when any item has a
 * remainder above zero or is forced visible. A single item uses its forced visibility if it has
 * one, and otherwise the same remainder test. Any other value gives Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Converters
{
    public class InvoicePackageItemCheckExtractions : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility? visibility = null;
            if (value is Invoice)
            {
                Invoice invoice = value as Invoice;
                foreach (InvoiceItem item in invoice.Items)
                {
                    decimal count = GetCount(item, out visibility);
                    // The remainder is rounded to three decimals, so a leftover of 0.0004 counts
                    // as nothing. Example: 10 seeds with extractions of 4 and 6 leave 0, so that
                    // item does not make the invoice visible.
                    if (Math.Round(count, 3) > 0 || visibility == Visibility.Visible)
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            else if (value is InvoiceItem)
            {
                InvoiceItem item = value as InvoiceItem;
                decimal count = GetCount(item, out visibility);
                // A forced visibility from GetCount decides the result before the remainder is
                // looked at.
                if (visibility.HasValue)
                    return visibility;

                if (Math.Round(count, 3) > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        private decimal GetCount(InvoiceItem row, out Visibility? visibility)
        {
            visibility = null;
            if (!row.IdDenomination.HasValue)
            {
                visibility = Visibility.Collapsed;
                return 0;
            }

            if (!row.IsFromStock)
            {
                visibility = Visibility.Collapsed;
                return 0;
            }

            if (!row.Count.HasValue)
            {
                visibility = Visibility.Visible;
                return 0;
            }

            decimal remains = row.Count.GetValueOrDefault();
            if (row.PackageExtractions != null)
            {
                foreach (InvoiceItemPackage package in row.PackageExtractions)
                {
                    // A missing count type is treated as Seeds. Cans, Items and Seeds subtract the
                    // extracted Amount. Kilograms subtracts Weight, with a missing weight counted
                    // as 0. Any other count type subtracts nothing.
                    switch (row.CountType.GetValueOrDefault(InvoiceCountType.Seeds))
                    {
                        case InvoiceCountType.Cans:
                            remains -= package.Amount;
                            break;
                        case InvoiceCountType.Items:
                            remains -= package.Amount;
                            break;
                        case InvoiceCountType.Seeds:
                            remains -= package.Amount;
                            break;
                        case InvoiceCountType.Kilograms:
                            remains -= package.Weight.GetValueOrDefault();
                            break;
                    }
                }
            }
            return remains;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
