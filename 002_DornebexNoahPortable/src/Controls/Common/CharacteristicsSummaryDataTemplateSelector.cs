/*
 * Picks a WPF DataTemplate for each summary entry. Icon models get the compact icon template, and
 * Item entries are matched by their Template string against this selector's template properties,
 * which callers assign. Anything unmatched falls back to the base selector.
 */
using static Dornebex.Noah.Portable.Controls.Common.CharacteristicsSummary;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Common
{
    public class CharacteristicsSummaryDataTemplateSelector : DataTemplateSelector
    {
		#region DataTemplates

		public DataTemplate AccessionSegregate { get; set; }
		public DataTemplate AccessionNoSegregate { get; set; }
		public DataTemplate DataDefinitionValue { get; set; }
		public DataTemplate DataDefinitionValueGotHomozygous { get; set; }
		public DataTemplate DataDefinitionValueWarning { get; set; }
		public DataTemplate DataDefinitionName { get; set; }
		public DataTemplate FullDataDefinition { get; set; }
		public DataTemplate CompactIcon { get; set; }

		/// <summary>
		/// Only assignable inside this assembly. When it is non-null, it takes precedence over
		/// FullDataDefinition for "FullDataDefinition" items.
		/// </summary>
		public DataTemplate TemplateFullDataDefinition { get; internal set; }

		#endregion

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Checked before Item, so an icon model always gets CompactIcon.
            if (item is IconDataModel)
            {
                return CompactIcon;
            }
            if (item is Item element)
            {
                // Matching is exact and case-sensitive: "compacticon" or a null Template matches
                // no case and falls through to the base call.
                switch (element.Template)
                {
                    case "AccessionSegregate":
                        return AccessionSegregate;

                    case "AccessionNoSegregate":
                        return AccessionNoSegregate;

                    case "DataDefinitionValue":
                        return DataDefinitionValue;

                    case "DataDefinitionValueGotHomozygous":
                        return DataDefinitionValueGotHomozygous;

                    case "DataDefinitionValueWarning":
                        return DataDefinitionValueWarning;

                    case "DataDefinitionName":
                        return DataDefinitionName;

                    case "FullDataDefinition":
                        return TemplateFullDataDefinition ?? FullDataDefinition;

                    case "CompactIcon":
                        return CompactIcon;
                }
            }
            // A matched case whose property was never set returns null rather than reaching this
            // fallback.
            return base.SelectTemplate(item, container);
        }

    }
}
