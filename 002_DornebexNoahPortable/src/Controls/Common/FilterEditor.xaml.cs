using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// The values of a column to filter on (its DataContext is a FilterEditorViewModel), shown in
    /// the column header's popup.
    /// </summary>
    public partial class FilterEditor : UserControl
    {
        public FilterEditor()
        {
            InitializeComponent();
        }
    }
}
