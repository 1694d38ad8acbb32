using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;
using File = System.IO.File;

namespace Dornebex.Noah.Portable.Controls.Trials
{
    /// <summary>
    /// The bulk edit of the characterization of the checked items: values of a species' data
    /// definitions. MyDialogResult is true when they are to be written.
    /// </summary>
    public partial class EditCharacterizationDialog : NoahWindow
    {
        public EditCharacterizationDialogViewModel ViewModel { get; } = new EditCharacterizationDialogViewModel();

        public bool? MyDialogResult { get; private set; }

        public EditCharacterizationDialog()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel.History.Count == 0)
                return;
            MyDialogResult = true;
            Close();
        }
    }

    public class EditCharacterizationDialogViewModel : BaseModel
    {
        /// <summary>
        /// The trial's species that can be edited.
        /// </summary>
        public ObservableCollection<SpeciesDataDefinitions> ListDataDefinitions { get; set; }

        private SpeciesDataDefinitions selectedDataDefinitions;
        /// <summary>
        /// The species chosen; its characterization's data definitions are offered.
        /// </summary>
        public SpeciesDataDefinitions SelectedDataDefinitions
        {
            get
            {
                return this.selectedDataDefinitions;
            }

            set
            {
                this.selectedDataDefinitions = value;
                DataDefinitions = value == null ? new DataDefinition[0] : CacheObject.ListDataGroupLoaded(new[] { value.Species.Id }, ScopeType.Characterization, null);
                History.Clear();
                RaisePropertyChanged("SelectedDataDefinitions");
                RaisePropertyChanged("DataDefinitions");
            }
        }

        /// <summary>
        /// The species whose values are edited.
        /// </summary>
        public SpeciesLite LabelsSpecies => SelectedDataDefinitions?.Species;

        public DataDefinition[] DataDefinitions { get; private set; }

        private DataDefinition selectedDataDefinition;
        /// <summary>
        /// The data definition whose value Add puts in the list.
        /// </summary>
        public DataDefinition SelectedDataDefinition
        {
            get
            {
                return this.selectedDataDefinition;
            }

            set
            {
                this.selectedDataDefinition = value;
                RaisePropertyChanged("SelectedDataDefinition");
            }
        }

        public string Value { get; set; }

        /// <summary>
        /// The values to write, in the order they were added.
        /// </summary>
        public ObservableCollection<Entry> History { get; } = new ObservableCollection<Entry>();

        public SimpleCommand AddCommand { get; }

        public EditCharacterizationDialogViewModel()
        {
            // The value is read as the definition's type asks (a number for an enum's value, a
            // date …); one that cannot be read is refused.
            AddCommand = new SimpleCommand(o => SelectedDataDefinition != null, o =>
            {
                RemoveError("Value");
                object value;
                try
                {
                    value = string.IsNullOrEmpty(Value) ? null : Global.Parse(Value, ValueType(SelectedDataDefinition.Type));
                }
                catch (Exception)
                {
                    AddError("Value", "Not valid");
                    return;
                }
                History.Add(new Entry { DataDefinition = SelectedDataDefinition, Value = value, Text = SelectedDataDefinition.Name + ": " + Value });
            });
            AddCommand.AddPropertyDependency("SelectedDataDefinition", this);
        }

        private static Type ValueType(DataType type)
        {
            switch (type)
            {
                case DataType.Bit:
                case DataType.Boolean:
                    return typeof(bool);
                case DataType.Int:
                case DataType.Integer:
                case DataType.Enum:
                    return typeof(long);
                case DataType.Decimal:
                case DataType.Double:
                    return typeof(decimal);
                case DataType.Date:
                case DataType.DateTime:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// Adds the values to the user's log of the bulk edits, a line each: the trials screen's
        /// signature, the time, the user, the species and the value.
        /// </summary>
        public void SaveAllHistory()
        {
            var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            File.AppendAllLines(DialogViewModel.ColumnHistories.LogPath, History.Select(x => string.Join("\t", DialogViewModel.CACHE_SIGNATURE, time, Global.User.Login, LabelsSpecies?.Name, x.Text)));
        }

        public class Entry
        {
            public DataDefinition DataDefinition { get; set; }

            public object Value { get; set; }

            public string Text { get; set; }
        }
    }
}
