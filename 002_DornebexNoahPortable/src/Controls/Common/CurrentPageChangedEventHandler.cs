/*
 * Declares the handler signature for events that report a change of the current page.
 */
namespace Dornebex.Noah.Portable.Controls.Common {
    public delegate void CurrentPageChangedEventHandler( object sender, CurrentPageChangedEventArgs e );
}
