// Stand-in for WPF's PresentationCore, for the tests under Mono only: see
// stubs/PresentationFramework/PresentationFramework.cs.
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility : byte { Visible, Hidden, Collapsed }
    public enum TextAlignment { Left, Right, Center, Justify }

    // The editor's static ColumnDataIntProperty and the accession labels' properties register with a UIPropertyMetadata.
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata(PropertyChangedCallback propertyChangedCallback) : base(propertyChangedCallback) { }
        public UIPropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) : base(defaultValue, propertyChangedCallback) { }
    }

    // The pedigree label's items carry a weight (WPF's layout: the weight less 400, so the default is Normal).
    public struct FontWeight
    {
        private int _weight;
        internal FontWeight(int weight) { _weight = weight - 400; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal => new FontWeight(400);
        public static FontWeight Bold => new FontWeight(700);
    }
}

namespace System.Windows.Media
{
    public abstract class Brush { }
    public sealed class SolidColorBrush : Brush { }
    public class MatrixTransform { }

    public sealed class Brushes
    {
        // A row's starting background (CharacterizationItem); nothing is drawn under Mono.
        public static SolidColorBrush Transparent => null;
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource { }
}
