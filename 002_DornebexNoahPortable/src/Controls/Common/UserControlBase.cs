using System.Windows;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Base of the program's own controls. Tag2 is a second tag, attachable to any element, for
    /// what the code keeps on it (the photo gallery keeps there the storyboard that runs on a bar).
    /// </summary>
    public class UserControlBase : UserControl
    {
        public static readonly DependencyProperty Tag2Property =
            DependencyProperty.RegisterAttached("Tag2", typeof(object), typeof(UserControlBase));
    }
}
