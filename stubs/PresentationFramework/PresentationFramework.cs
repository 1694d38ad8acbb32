// Stand-in for WPF's PresentationFramework, for the tests under Mono only. Mono has no WPF, and a
// class that merely holds a field of a WPF type (a view model's Window, a DataTemplate) cannot even
// be loaded there. These are bare shells with WPF's names, in an assembly of WPF's name and public
// key, copied beside the test assembly: they let such classes load so that their rules can run.
// Nothing here works as WPF; on Windows the framework's own assembly is loaded instead.
namespace System.Windows
{
    public class Window { }
    public class DataTemplate { }
    public struct Thickness { double left, top, right, bottom; }
}
namespace System.Windows.Controls
{
    public class DataGrid : DependencyObject { }
    public class TextBlock { }
    public class TextBox { }
    public class PasswordBox { }
    public class Button { }
    public class DataGridColumn { }
    public class UserControl { }
    public enum Orientation { Horizontal, Vertical }
    public class Border { }
    public class Canvas { }
    public class ContentControl { }
    public class Grid { }
    public class Image { }
    public class ItemsControl { }
    public class Panel { }
    public class ProgressBar { }
    public class ScrollViewer { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
