/*
 * Lists the icon choices for a state indicator: none, a skull or an exclamation mark.
 */
using Dornebex.Noah.Lib.Tools;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Dornebex.Noah.Portable.Controls.Common {
    public enum StateIconImage {
        None,
        Skull,
        Exclamation
    }

}
