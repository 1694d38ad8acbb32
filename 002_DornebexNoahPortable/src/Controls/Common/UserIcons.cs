/*
 * Declares the delegate and event data for an icons-changed event, where handlers read the icon
 * string from Icons as the raiser set it.
 */
using Dornebex.Noah.Lib.Tools;
using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Common {
    public delegate void UserIconsInputIconsChangedEventHandler( object sender, UserIconsInputIconsChangedEventArgs e );

    /// <summary>
    /// The icons that the user gave.
    /// </summary>
    public class UserIconsInputIconsChangedEventArgs : System.EventArgs
    {
        public string Icons { get; set; }
    }
}
