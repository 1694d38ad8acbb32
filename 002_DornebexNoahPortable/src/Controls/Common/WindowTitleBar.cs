using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Controls.Common {
    /// <summary>
    /// Handler for the window title bar's close event.
    /// </summary>
    public delegate void WindowTitleBarOnCloseEventHandler( object sender, WindowTitleBarOnCloseEventArgs e );

    /// <summary>
    /// Set Cancel to keep the window open.
    /// </summary>
    public class WindowTitleBarOnCloseEventArgs : System.EventArgs
    {
        public bool Cancel { get; set; }
    }
}
