// Stand-in for WPF's PresentationFramework, for the tests under Mono only. Mono has no WPF, and a
// class that merely holds a field of a WPF type (a view model's Window, a DataTemplate) cannot even
// be loaded there. These are bare shells with WPF's names, in an assembly of WPF's name and public
// key, copied beside the test assembly: they let such classes load so that their rules can run.
// Nothing here works as WPF; on Windows the framework's own assembly is loaded instead.
namespace System.Windows
{
    public class Window : FrameworkElement
    {
        // Named by the editor's save (its "CloseAfterSave"), so that the save's code loads.
        public void Close() { }
    }
    public class DataTemplate { }
}

// For the characterization editor's view model and what its rules touch: its base interface is
// nested in a Behavior<DataGrid>; its cells hold a Thickness, its custom columns a Style and a
// DataGridLength; its commands call dialogs whose named elements are fields (message box,
// progress overlay, scan box).
namespace System.Windows
{
    public class FrameworkElement : DependencyObject
    {
        // The editor looks its cell templates up in its window (GetTemplate).
        public object TryFindResource(object resourceKey) => null;
    }

    public class Style { }

    public struct Thickness
    {
        // WPF's layout: four doubles.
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
        // WPF's layout.
        private double unitValue;
        private DataGridLengthUnitType unitType;
        private double desiredValue, displayValue;
    }

    public enum Orientation { Horizontal, Vertical }
    public class UserControl : DependencyObject { }
    public class TextBlock : FrameworkElement { }
    public class TextBox : FrameworkElement { }
    public class Button : FrameworkElement { }
    public class Border : FrameworkElement { }
    public class Canvas : FrameworkElement { }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement { }
}
