/*
 * Picks a DataTemplate for an item that holds a NoahWebService.AccessionType, so each accession
 * type can be shown with its own icon template assigned from XAML. SelectTemplate answers only
 * when the container is a FrameworkElement and the item is that enum type, and it maps each of the
 * fourteen listed members to the matching template property. Any other item or container, or an
 * enum value not listed, returns null. A listed member whose property was never set also returns
 * null.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Converters
{
    public class AccessionTypeIconDataTemplateSelector : DataTemplateSelector
    {
        #region Portable
        /// <summary>
        /// Templates for the first group of accession types. Each one stays null until it is set in
        /// XAML, and SelectTemplate returns that null as is.
        /// </summary>
        public DataTemplate UnknownTemplate
        {
            get;
            set;
        }
        public DataTemplate SeedTemplate
        {
            get;
            set;
        }
        public DataTemplate RootTemplate
        {
            get;
            set;
        }
        public DataTemplate PlantTemplate
        {
            get;
            set;
        }
        public DataTemplate TreeTemplate
        {
            get;
            set;
        }
        public DataTemplate BulbTemplate
        {
            get;
            set;
        }
        public DataTemplate BacteriaTemplate
        {
            get;
            set;
        }
        public DataTemplate AnimalTemplate
        {
            get;
            set;
        }
        #endregion

        #region Genebank
        /// <summary>
        /// Templates for the processed product types, such as flours, oil and extracts. They follow
        /// the same null rule as the group above.
        /// </summary>
        public DataTemplate DegreasedSeedFlourTemplate
        {
            get;
            set;
        }
        public DataTemplate SeedFlourTemplate
        {
            get;
            set;
        }
        public DataTemplate OilTemplate
        {
            get;
            set;
        }
        public DataTemplate EthanolicExtractTemplate
        {
            get;
            set;
        }
        public DataTemplate HydrolyzedProteinTemplate
        {
            get;
            set;
        }
        public DataTemplate FruitTemplate
        {
            get;
            set;
        }
        #endregion

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement && item != null)
            {
                if (item is NoahWebService.AccessionType)
                {
                    // The boxed enum is cast to a nullable so the switch can match its constants;
                    // the outer type check guarantees it is not null here.
                    switch ((NoahWebService.AccessionType?)item)
                    {
                        case NoahWebService.AccessionType.Unknown:
                            return UnknownTemplate;
                        case NoahWebService.AccessionType.Seed:
                            return SeedTemplate;
                        case NoahWebService.AccessionType.Root:
                            return RootTemplate;
                        case NoahWebService.AccessionType.Tree:
                            return TreeTemplate;
                        case NoahWebService.AccessionType.Plant:
                            return PlantTemplate;
                        case NoahWebService.AccessionType.Bulb:
                            return BulbTemplate;
                        // The enum member is Bacterium, but it maps to the property named
                        // BacteriaTemplate.
                        case NoahWebService.AccessionType.Bacterium:
                            return BacteriaTemplate;
                        case NoahWebService.AccessionType.Animal:
                            return AnimalTemplate;
                        case NoahWebService.AccessionType.DegreasedSeedFlour:
                            return DegreasedSeedFlourTemplate;
                        case NoahWebService.AccessionType.SeedFlour:
                            return SeedFlourTemplate;
                        case NoahWebService.AccessionType.Oil:
                            return OilTemplate;
                        case NoahWebService.AccessionType.EthanolicExtract:
                            return EthanolicExtractTemplate;
                        case NoahWebService.AccessionType.HydrolyzedProtein:
                            return HydrolyzedProteinTemplate;
                        case NoahWebService.AccessionType.Fruit:
                            return FruitTemplate;
                    }
                }
            }
            // Reached for a null item, a container that is not a FrameworkElement, a
            // non-AccessionType item, or an enum value outside the cases above.
            return null;
        }
    }
}
