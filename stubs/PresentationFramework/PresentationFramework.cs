// Stand-in for WPF's PresentationFramework, for the tests under Mono only. Mono has no WPF, and a
// class that merely holds a field of a WPF type (a view model's Window, a DataTemplate) cannot even
// be loaded there. These are bare shells with WPF's names, in an assembly of WPF's name and public
// key, copied beside the test assembly: they let such classes load so that their rules can run.
// Nothing here works as WPF; on Windows the framework's own assembly is loaded instead.
// Structs keep WPF's layout. The characterization editor's view model needs the most: its base
// interface is nested in a Behavior<DataGrid>; its cells hold a Thickness, its custom columns a
// Style and a DataGridLength; its commands call dialogs whose named elements are fields.
namespace System.Windows
{
    public class FrameworkElement : DependencyObject
    {
        // The editor looks its cell templates up in its window (GetTemplate).
        public object TryFindResource(object resourceKey) => null;
    }

    public class Window : FrameworkElement
    {
        // Named by the editor's save (its "CloseAfterSave"), so that the save's code loads.
        public void Close() { }
    }

    public class DataTemplate { }
    public class Style { }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
    }
}

namespace System.Windows.Controls
{
    public class DataGrid : DependencyObject { }
    public class DataGridColumn : DependencyObject { }
    public enum DataGridLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }

    public struct DataGridLength
    {
        private double unitValue;
        private DataGridLengthUnitType unitType;
        private double desiredValue, displayValue;
    }

    public enum Orientation { Horizontal, Vertical }
    public class UserControl : DependencyObject { }
    public class TextBlock : FrameworkElement { }
    public class TextBox : FrameworkElement { }
    public class PasswordBox : FrameworkElement { }
    public class Button : FrameworkElement { }
    public class Border : FrameworkElement { }
    public class Canvas : FrameworkElement { }
    public class ContentControl : FrameworkElement { }
    public class ContentPresenter : FrameworkElement { }
    public class Grid : FrameworkElement { }
    public class Image : FrameworkElement { }
    public class ItemsControl : FrameworkElement { }
    public class Panel : FrameworkElement { }
    public class ProgressBar : FrameworkElement { }
    public class ScrollViewer : FrameworkElement { }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}
