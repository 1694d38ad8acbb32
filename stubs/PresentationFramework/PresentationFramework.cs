// Stand-in for WPF's PresentationFramework, for the tests under Mono only. Mono has no WPF, and a
// class that merely holds a field of a WPF type (a view model's Window, a DataTemplate) cannot even
// be loaded there. These are bare shells with WPF's names, in an assembly of WPF's name and public
// key, copied beside the test assembly: they let such classes load so that their rules can run.
// Nothing here works as WPF; on Windows the framework's own assembly is loaded instead.
namespace System.Windows
{
    public class Window { }
    public class DataTemplate { }
}

namespace System.Windows.Controls
{
    public class UserControl { }
    public class DataGrid : DependencyObject { }
    public class TextBlock { }
    public class Button { }
}
