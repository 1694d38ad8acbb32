/*
 * Chooses a DataTemplate by looking up an item of type T in the Templates dictionary. It falls
 * back to DefaultTemplate when the item is null, is not a T, or has no entry.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Converters
{
    public class EnumTemplateSelector<T> : DataTemplateSelector
    {
        public DataTemplate DefaultTemplate { get; set; }
        public Dictionary<T, DataTemplate> Templates { get; set; } = new Dictionary<T, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is T)
            {
                T type = (T)item;
                if (Templates.ContainsKey(type))
                    return Templates[type];
            }
            return DefaultTemplate;
        }
    }
}
