using System.Windows;

namespace Dornebex.Noah.Lib.Tools
{
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// Looks the key up in the application's resources, for code that has no element at hand;
        /// null when it is not there.
        /// </summary>
        public static object TryFindResource(string key)
        {
            return Application.Current?.TryFindResource(key);
        }
    }
}
