// Stand-in for WPF's PresentationCore, for the tests under Mono only: see
// stubs/PresentationFramework/PresentationFramework.cs.
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility : byte { Visible, Hidden, Collapsed }
    public enum TextAlignment { Left, Right, Center, Justify }

    // The editor's static ColumnDataIntProperty registers with a UIPropertyMetadata.
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata(PropertyChangedCallback propertyChangedCallback) : base(propertyChangedCallback) { }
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
