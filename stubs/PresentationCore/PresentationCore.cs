// Stand-in for WPF's PresentationCore, for the tests under Mono only: see
// stubs/PresentationFramework/PresentationFramework.cs.
namespace System.Windows
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }
    public enum Visibility : byte { Visible, Hidden, Collapsed }
}
namespace System.Windows.Media
{
    public class Brush { }
    public class MatrixTransform { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource { }
}
