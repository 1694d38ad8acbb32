/*
 * Drives the characterization editor's view model as Editor.Open builds it. The tests cover
 * validation of typed values for each data type, enum options set by number or by the voice
 * handlers, copying and pasting rows and cells, toggling segregation, opening a row's files, and
 * saves that cannot reach the service. The class is in the Global collection because it sets
 * Global state: the dispatcher, the connection test and cache entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Xunit;
using static NoahPortable.Tests.Characterization.Editor;

namespace NoahPortable.Tests.Characterization
{
    /// <summary>
    /// The editor's rules on its rows and cells. Under Mono its view model loads beside the WPF
    /// shells (stubs/); what shows a window stops at its message box.
    /// </summary>
    [Collection("Global")]
    public class EditorRulesTests : IDisposable
    {
        public void Dispose() => Global.Dispatcher = null;

        [Fact]
        public void ACellHoldsOneErrorForAValueItsDataTypeRejectsUntilAValidOne()
        {
            var editor = Open(new[]
            {
                Definition("Plants", DataType.Int, new DataDefinitionValidation { Integer = new DataDefinitionValidationInteger { Minimum = 1, Maximum = 10 } }),
                Definition("Brix", DataType.Decimal, new DataDefinitionValidation { Decimal = new DataDefinitionValidationDecimal { Minimum = 2.5m } }),
                Definition("Code", DataType.String, new DataDefinitionValidation { String = new DataDefinitionValidationString { RegexPattern = "^[A-Z]{2}[0-9]+$" } }),
                Definition("Colour", DataType.Enum, null, new DataEnumValue { Name = "Red", DisplayName = "Red" }, new DataEnumValue { Name = "White", DisplayName = "White" }),
                Definition("Flowering", DataType.Date),
            }, "Plot 1");
            var cells = editor.Items[0].Data;
            // Each check expects exactly one message, so a new value replaces the cell's earlier
            // error instead of adding to it.
            string[] Errors(int i) => cells[i].GetErrors("CurrentValue").Cast<string>().ToArray();

            // 7.5 is not a whole number, so the Int cell reports "Invalid value" rather than a
            // range message. 11 then parses but exceeds Maximum 10.
            cells[0].CurrentValue = "7.5";
            Assert.Equal(new[] { "Invalid value" }, Errors(0));
            cells[0].CurrentValue = "11";
            Assert.Equal(new[] { "Value too big, max: 10" }, Errors(0));
            cells[0].CurrentValue = "10";
            // 10 equals Maximum, so the bound is inclusive and the error clears.
            Assert.False(cells[0].HasErrors);

            cells[1].CurrentValue = "2.4";
            Assert.Equal(new[] { "Value too small, min: 2.5" }, Errors(1));
            cells[2].CurrentValue = "ab12";
            Assert.Equal(new[] { "Invalid format" }, Errors(2));
            // 4000 capitals match the pattern, so "Too long" comes from a length limit on strings,
            // not from the regex that "ab12" failed.
            cells[2].CurrentValue = new string('A', 4000);
            Assert.Equal(new[] { "Too long" }, Errors(2));

            // An option typed or spoken as its number is that option; a number no option has is no
            // value. A date is taken as it comes.
            cells[3].CurrentValue = "2";
            // Definition gives option i the value 1 << i, so Red is 1 and White is 2. The string
            // "2" picks EnumValues[1], while 8 matches no option and leaves the cell empty.
            Assert.Same(cells[3].EnumValues[1], cells[3].CurrentValue);
            cells[3].CurrentValue = 8L;
            Assert.Null(cells[3].CurrentValue);
            cells[4].CurrentValue = new DateTime(2024, 5, 1);
            // Neither the emptied enum cell nor the date cell carries an error.
            Assert.False(cells[3].HasErrors || cells[4].HasErrors);
        }

        [Fact]
        public void AnOptionSpokenIntoAnEnumCellIsTheOptionTheDropDownHoldsAndSaves()
        {
            var colour = Definition("Colour", DataType.Enum, null, new DataEnumValue { Name = "Red", DisplayName = "Red" }, new DataEnumValue { Name = "White", DisplayName = "White" });
            var size = Definition("Size", DataType.Enum, null, new DataEnumValue { Name = "Small", DisplayName = "Small" }, new DataEnumValue { Name = "Big", DisplayName = "Big" });
            var editor = Open(new[] { colour, size }, "Plot 1");
            var row = editor.Items[0];
            row.IsSelected = true;
            // Selecting the row and focusing its Colour cell gives the value handler a cell to
            // fill.
            editor.LastFocused = row.Data[0];
            // The voice control's handlers: "valor <value>" into the focused cell, "<field> <value>" (the option's number).
            bool Heard(string handler, params object[] args) => (bool)typeof(CharacterizationDialogViewModel).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { null }.Concat(args).ToArray());

            // Heard calls the private handler by reflection with null first as the sender and
            // returns its bool. The lower-case "white" still lands on the White option.
            Assert.True(Heard("VoiceControl_OnSetValue", "white"));
            // For Size, "2" is the value of Big, the second option (1 << 1).
            Assert.True(Heard("VoiceControl_OnSetCommand", size.Id, "2"));

            Assert.Same(row.Data[0].EnumValues[1], row.Data[0].CurrentValue);
            Assert.Same(row.Data[1].EnumValues[1], row.Data[1].CurrentValue);
            // As an offline work's save gathers them (an online one also looks up their data ids).
            var values = new List<CharacterizationDataValue>();
            row.GetValues(values, null, false, 1, DateTime.UtcNow.Date);
            // UIValue holds each enum cell's option number: "2" for White and "2" for Big.
            Assert.Equal(new[] { "2", "2" }, values.Select(x => x.UIValue));
        }

        [Fact]
        public void TheCopiedRowPastesIntoTheSelectedEditableRowsAndOneCellIntoItsPlace()
        {
            var editor = Open(new[] { Definition("Plants", DataType.Int), Definition("Notes", DataType.String) }, "Plot 1", "Plot 2", "Plot 3");
            var rows = editor.Items;
            rows[0].Data[0].CurrentValue = "7";
            rows[0].Data[0].IsSegregate = true;
            rows[0].Data[1].CurrentValue = "tall";
            // Plot 3's concept is read-only, so pasting must leave it alone.
            rows[2].Concept.IsReadOnly = true;

            rows[0].IsSelected = true;
            editor.CopyCommand.Execute(null);
            Assert.True(rows[0].IsSelectedForCopy);
            // Paste stays disabled while the copied row is the only one selected.
            Assert.False(editor.PasteCommand.CanExecute(null));

            rows[1].IsSelected = rows[2].IsSelected = true;
            Assert.True(editor.PasteCommand.CanExecute(null));
            editor.PasteCommand.Execute(null);
            // Both values and the segregate flag reach Plot 2, and read-only Plot 3 keeps its
            // empty cells.
            Assert.Equal(new object[] { "7", "tall" }, rows[1].Data.Select(x => x.CurrentValue));
            Assert.True(rows[1].Data[0].IsSegregate);
            Assert.All(rows[2].Data, x => Assert.Null(x.CurrentValue));

            rows[1].Data[1].CurrentValue = "short";
            // Given a cell, paste overwrites only that cell from the copied row's matching column:
            // "short" becomes "tall" again, and the read-only row's cell stays null.
            editor.PasteCommand.Execute(rows[1].Data[1]);
            Assert.Equal("tall", rows[1].Data[1].CurrentValue);
            editor.PasteCommand.Execute(rows[2].Data[1]);
            Assert.Null(rows[2].Data[1].CurrentValue);

            // Copy again with the marked row alone selected takes the mark off.
            rows[1].IsSelected = rows[2].IsSelected = false;
            editor.CopyCommand.Execute(null);
            Assert.False(rows[0].IsSelectedForCopy);
        }

        [Fact]
        public void SegregationTogglesOnACellUnlessItsOptionFixesIt()
        {
            var colour = Definition("Colour", DataType.Enum, null, new DataEnumValue { Name = "Red", DisplayName = "Red" }, new DataEnumValue { Name = "Mixed", DisplayName = "Mixed", IsSegregate = true });
            var editor = Open(new[] { colour }, "Plot 1");
            var cell = editor.Items[0].Data[0];

            // With no option fixing it, each toggle flips IsSegregate.
            editor.ToggleIsSegregateCommand.Execute(cell);
            Assert.True(cell.IsSegregate);
            editor.ToggleIsSegregateCommand.Execute(cell);
            Assert.False(cell.IsSegregate);

            // Mixed has IsSegregate set, so choosing it sets the cell's flag and disables the
            // toggle. Choosing Red enables the toggle again.
            cell.CurrentValue = cell.EnumValues[1];
            Assert.True(cell.IsSegregate);
            Assert.False(editor.ToggleIsSegregateCommand.CanExecute(cell));
            cell.CurrentValue = cell.EnumValues[0];
            Assert.True(editor.ToggleIsSegregateCommand.CanExecute(cell));
        }

        [Fact]
        public void ARowsFilesOpenWithAGivenFileOnlyWhileTheFileExists()
        {
            var editor = Open(new[] { Definition("Plants", DataType.Int) }, "Plot 1");
            var row = editor.Items[0];
            row.Concept.FileBrowser = new CharacterizationDialogViewModel.CharacterizationConceptFileBrowser();
            // GetTempFileName creates the file, so it exists for the first check. Refresh drops
            // FileInfo's cached state so the deletion shows.
            var file = new System.IO.FileInfo(System.IO.Path.GetTempFileName());
            // The execute handler's form: row, file, its name, progress, whether it came by Bluetooth.
            var given = Tuple.Create(row, file, "photo.jpg", (Dornebex.Noah.Lib.Tools.ProgressBarViewModel.SubTask)null, true);

            Assert.True(editor.OpenFilesCommand.CanExecute(given));
            file.Delete();
            file.Refresh();
            Assert.False(editor.OpenFilesCommand.CanExecute(given));
        }

        [Fact]
        public void ASaveWithoutTheServerKeepsTheChangesToSaveAgain()
        {
            var editor = Open(new[] { Definition("Plants", DataType.Int) }, "Plot 1", "Plot 2");
            var cell = editor.Items[0].Data[0];
            cell.CurrentValue = "12";
            var raised = 0;
            // Counts how often CanExecuteChanged is raised during the save.
            editor.SaveCommand.CanExecuteChanged += (s, e) => raised++;

            // As the program's start leaves it: a test of the service's port.
            Global.TestInternetConnectionToNoah = new TestInternetConnection(Global.ServiceAddress.Host, Global.ServiceAddress.Port);
            // Resetting in finally keeps this port test from outliving the test in the shared
            // Global, even if the save throws.
            try
            {
                // It ends telling that there is no connection.
                UpToItsMessage(() => editor.SaveCommand.Execute(null));
            }
            finally
            {
                Global.TestInternetConnectionToNoah = null;
            }

            Assert.True(editor.Items[0].IsChanged);
            Assert.Null(cell.OldValue);
            // Plot 1, which has a value, counts as 1 evaluated and the empty Plot 2 as 0.
            Assert.Equal(new int?[] { 1, 0 }, editor.Items.Select(x => x.NumberOfEvaluated));
            // Raised once, after the save, not for each row it touched.
            Assert.Equal(1, raised);
        }

        [Fact]
        public void TheOnlineSaveThatTheServerDoesNotTakeSaysSoAndKeepsTheChanges()
        {
            var editor = Open(new[] { Definition("Plants", DataType.Int) }, "Plot 1");
            var cell = editor.Items[0].Data[0];
            cell.CurrentValue = "12";
            // Stands for the data id that an online save looks up for the value 12, so the failure
            // comes from the save call itself.
            Global.Cache.Add("DataIntId.12", (Guid?)Guid.NewGuid());
            // The save's steps run on the pool, as from the save command's worker.
            Global.Dispatcher = null;

            // SendDataClickedAsync, which the save command runs online: the call fails.
            Assert.True(UpToItsMessage(() => editor.SendDataClickedAsync().GetAwaiter().GetResult()));

            // The refused online save leaves the value, the changed mark and the empty OldValue as
            // they were, so the changes can be sent again.
            Assert.True(editor.Items[0].IsChanged);
            Assert.Null(cell.OldValue);
            Assert.Equal("12", cell.CurrentValue);
        }
    }
}
