// Stand-in for WPF's PresentationCore, for the tests under Mono only: see
// stubs/PresentationFramework/PresentationFramework.cs.
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
}

// For the characterization editor's view model and its rows: its static ColumnDataIntProperty
// registers with a UIPropertyMetadata, it aligns numbers (TextAlignment), a row has a background.
namespace System.Windows
{
    public class UIPropertyMetadata : PropertyMetadata
    {
        public UIPropertyMetadata(PropertyChangedCallback propertyChangedCallback) : base(propertyChangedCallback) { }
    }

    public enum TextAlignment { Left, Right, Center, Justify }
}

namespace System.Windows.Media
{
    public abstract class Brush { }
    public sealed class SolidColorBrush : Brush { }

    public sealed class Brushes
    {
        // A row's starting background (CharacterizationItem); nothing is drawn under Mono.
        public static SolidColorBrush Transparent => null;
    }
}
