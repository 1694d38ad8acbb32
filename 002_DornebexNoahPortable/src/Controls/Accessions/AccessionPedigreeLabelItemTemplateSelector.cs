/*
 * Chooses the DataTemplate for each pedigree label item by its runtime type, with one settable
 * template per item kind. Types are tested in a fixed order, and any other object falls back to
 * the base selector.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Accessions
{
    public class AccessionPedigreeLabelItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IconTemplate { get; set; }
        public DataTemplate SpaceTemplate { get; set; }
        public DataTemplate AccessionTemplate { get; set; }
        public DataTemplate LabelTemplate { get; set; }
        public DataTemplate OriginsTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A template left unset returns null for its item type rather than falling through to
            // the base selector.
            if (item is AccessionPedigreeLabel.ItemIcon)
                return IconTemplate;
            else if (item is AccessionPedigreeLabel.ItemSpace)
                return SpaceTemplate;
            else if (item is AccessionPedigreeLabel.ItemAccession)
                return AccessionTemplate;
            else if (item is AccessionPedigreeLabel.ItemLabel)
                return LabelTemplate;
            else if (item is AccessionPedigreeLabel.ItemOrigins)
                return OriginsTemplate;
            else
                return base.SelectTemplate(item, container);
        }
    }
}
