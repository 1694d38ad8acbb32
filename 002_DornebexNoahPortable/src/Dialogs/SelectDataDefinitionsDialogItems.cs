/*
 * A group's tri-state tick and its definitions' ticks keep each other in step. Setting the group
 * to true or false pushes that value onto every definition. Each definition's change raises
 * CheckedChanged, which AppendDataDefinition wires to UpdateIsChecked; that method recounts the
 * definitions and sets the group. The shared updating flag breaks the loop between the two
 * directions. A definition's tick is stored in UICache under its Id, so one never set here reads
 * its remembered value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs
    {
    /// <summary>
    /// A data group of the selector: its definitions and a tri-state tick that follows them (null
    /// when only some are ticked); ticking the group ticks or unticks all of them.
    /// </summary>
    public class SelectDataDefinitionsDialogDataGroupItem : BaseModel
        {
        /// <summary>
        /// True while the group pushes a tick down or recounts its own; it keeps each direction
        /// from triggering the other.
        /// </summary>
        bool updating;

        public Guid Id { get; set; }
        public String Name { get; set; }
        public AccessionType[] AccessionTypes { get; set; }
        public Brush UIColorBrush { get; set; }
        public ObservableCollection<SelectDataDefinitionsDialogDataDefinitionItem> DataDefinitions { get; } = new ObservableCollection<SelectDataDefinitionsDialogDataDefinitionItem>();

        bool? isChecked;
        public bool? IsChecked
            {
            get
                {
                return isChecked;
                }
            set
                {
                if (isChecked != value)
                    {
                    isChecked = value;
                    // Null (only some ticked) is never pushed down, and a recount's new value is
                    // not pushed back onto the definitions it came from.
                    if (value.HasValue && !updating)
                        {
                        updating = true;
                        foreach (var item in DataDefinitions)
                            item.IsChecked = value.Value;
                        updating = false;
                        }
                    RaisePropertyChanged(nameof(IsChecked));
                    }
                }
            }

        public void AppendDataDefinition(SelectDataDefinitionsDialogDataDefinitionItem item)
            {
            DataDefinitions.Add(item);
            // Only definitions added through this method move the group's tick; ones added to
            // DataDefinitions directly do not.
            item.CheckedChanged += (sender, e) =>
                {
                if (!updating)
                    UpdateIsChecked();
                };
            }

        public void UpdateIsChecked()
            {
            updating = true;
            int count = DataDefinitions.Count(x => x.IsChecked);
            // With 3 definitions: 0 ticked gives false, 3 gives true, 2 gives null. An empty group
            // counts 0 and is false.
            IsChecked = count == 0 ? false : count == DataDefinitions.Count ? true : (bool?)null;
            updating = false;
            }
        }

    /// <summary>
    /// A data definition of the selector. Its tick is remembered per definition (UICache), which
    /// GetDataDefinitionsSelecteds reads to select without opening the dialog.
    /// </summary>
    public class SelectDataDefinitionsDialogDataDefinitionItem : BaseModel
        {
        public event EventHandler CheckedChanged;

        public Guid Id { get; set; }
        public String Name { get; set; }
        public DataType Type { get; set; }
        public Guid? IdDirectory { get; set; }
        public SimpleCommand OpenDocumentationCommand { get; set; }

        bool? isChecked;
        public bool IsChecked
            {
            get
                {
                // Until set here, the tick is the one remembered for this Id, or false when none
                // is remembered.
                return isChecked ?? UICache.Get<bool?>($"SelectDataDefinitionsDialogDataDefinitionItem.IsChecked.{Id.ToString("N")}").GetValueOrDefault();
                }
            set
                {
                if (isChecked != value)
                    {
                    isChecked = value;
                    UICache.Set($"SelectDataDefinitionsDialogDataDefinitionItem.IsChecked.{Id.ToString("N")}", value);
                    RaisePropertyChanged(nameof(IsChecked));
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
