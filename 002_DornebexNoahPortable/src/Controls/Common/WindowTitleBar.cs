using System.Windows;
using Dornebex.Noah.Portable.Attribute;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Model;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Controls.Common {
    /// <summary>
    /// Handler for the window title bar's close event.
    /// </summary>
    public delegate void WindowTitleBarOnCloseEventHandler( object sender, WindowTitleBarOnCloseEventArgs e );
}
