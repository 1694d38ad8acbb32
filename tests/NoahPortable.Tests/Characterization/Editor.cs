using System;
using System.Linq;
using System.Windows.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using static Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel;
using CharacterizationConcept = Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationConcept;

namespace NoahPortable.Tests.Characterization
{
    /// <summary>
    /// The characterization editor as its load leaves it: a row per concept, a cell per data
    /// definition, each cell given the day's (here empty) value by ReloadData. Under Mono the load
    /// itself cannot run: Mono's WindowsBase does not implement PropertyChangedEventManager, with
    /// which the view model listens to its rows, so no test counts on that listening. The test's
    /// thread is the editor's UI thread: the day's values that the view model starts loading when it
    /// is made come back through its dispatcher and wait there, as they would while a command runs,
    /// instead of racing the test. The tests set the dispatcher back (null) when they end.
    /// </summary>
    internal static class Editor
    {
        public static CharacterizationDialogViewModel Open(DataDefinition[] definitions, params string[] rows)
        {
            Global.Dispatcher = Dispatcher.CurrentDispatcher;
            var editor = new CharacterizationDialogViewModel { DataDefinitions = definitions.ToList(), IdDataDefinitions = definitions.Select(x => x.Id).ToArray() };
            editor.Concepts = rows.Select(x => new CharacterizationConcept { Name = x, CharacterizationGroup = new CharacterizationGroup { Id = Guid.NewGuid() } }).ToArray();
            editor.Items = editor.Concepts.Select(concept =>
            {
                var item = new CharacterizationItem(editor) { Concept = concept };
                item.Data = definitions.Select(x => new CharacterizationItemData { Row = item, DataDefinition = x }).ToArray();
                foreach (var data in item.Data)
                {
                    data.ReloadData(null);
                }
                return item;
            }).ToList();
            return editor;
        }

        public static DataDefinition Definition(string name, DataType type, DataDefinitionValidation validation = null, params DataEnumValue[] enumValues)
        {
            var id = Guid.NewGuid();
            for (int i = 0; i < enumValues.Length; i++)
            {
                enumValues[i].Id = Guid.NewGuid();
                enumValues[i].IdDataDefinition = id;
                enumValues[i].Value = 1L << i;
                enumValues[i].Enabled = true;
            }
            return new DataDefinition { Id = id, Name = name, Type = type, Validation = validation, EnumValues = enumValues };
        }

        /// <summary>
        /// Runs a job up to the message it shows: a message box is a WPF window, which Mono lacks.
        /// True when the job got there.
        /// </summary>
        public static bool UpToItsMessage(Action job)
        {
            try
            {
                job();
                return false;
            }
            catch (TypeLoadException ex) when (ex.Message.Contains("System.Windows.Application"))
            {
                return true;
            }
        }
    }
}
