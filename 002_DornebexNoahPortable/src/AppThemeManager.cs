using System;
using System.Windows;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Swaps the theme dictionary among the application's resources. A theme is named by its
    /// dictionary's URI; "Default" (the corporate theme) stands for Themes/Default.xaml.
    /// </summary>
    public class AppThemeManager
    {
        public const string BlueGrayWarmTheme = "/NoahPortable;component/src/Themes/BlueGrayWarm.xaml";
        public const string BlueGrayColdTheme = "/NoahPortable;component/src/Themes/BlueGrayCold.xaml";
        private const string DefaultTheme = "/NoahPortable;component/src/Themes/Default.xaml";

        private ResourceDictionary current;

        public void ChangeTheme(string uri)
        {
            var theme = new ResourceDictionary { Source = new Uri(string.IsNullOrEmpty(uri) || uri == "Default" ? DefaultTheme : uri, UriKind.Relative) };
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (current != null)
                dictionaries.Remove(current);
            dictionaries.Add(theme);
            current = theme;
        }
    }
}
