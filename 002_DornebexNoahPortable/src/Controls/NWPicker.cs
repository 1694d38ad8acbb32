using System;
using System.Windows.Controls;

namespace Dornebex.Noah.Portable.Controls
{
    /// <summary>
    /// A drop-down picker: its items show DisplayMemberPath, their value is read at ValuePath, and
    /// SelectionChanged tells when another one is picked.
    /// </summary>
    public class NWPicker : ComboBox
    {
        public string ValuePath
        {
            get { return SelectedValuePath; }
            set { SelectedValuePath = value; }
        }

        /// <summary>
        /// The picked item's value as a whole number; null when none is picked.
        /// </summary>
        public int? Value => SelectedValue as int?;

        public new event EventHandler<DualLabelTreeViewPickerSelectionChangedEventArgs> SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new DualLabelTreeViewPickerSelectionChangedEventArgs());
        }
    }

    public class DualLabelTreeViewPickerSelectionChangedEventArgs : EventArgs
    {
    }
}
