/*
 * Opens a characterization editor with rows Plot 1 and Plot 2 and counts the notifications it
 * raises. It tracks the filter command's CanExecuteChanged as the current row and that row's
 * concept change, and ErrorsChanged as row searches fail and then succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using static Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel;
using CharacterizationConcept = Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationConcept;
using static NoahPortable.Tests.Characterization.Editor;

namespace NoahPortable.Tests.Tools
{
    /// <summary>
    /// SimpleCommand and BaseModel as the characterization editor uses them.
    /// </summary>
    [Collection("Global")]
    public class EditorCommandTests : IDisposable
    {
        /// <summary>
        /// Clears Global.Dispatcher after each test so it is not carried into later tests of the
        /// collection.
        /// </summary>
        public void Dispose() => Global.Dispatcher = null;

        [Fact]
        public void TheParentalFilterIsReofferedWhenTheCurrentRowOrItsConceptChanges()
        {
            var editor = Open(new[] { Definition("Plants", DataType.Int) }, "Plot 1", "Plot 2");
            var raised = 0;
            editor.FilterParental.CanExecuteChanged += (s, e) => raised++;
            // No row is current yet, so the filter cannot run.
            Assert.False(editor.FilterParental.CanExecute("Female"));

            // Both of its dependencies start at CurrentItem: the row, and the row's Concept.
            editor.CurrentItemIndex = 0;
            Assert.Equal(2, raised);
            Assert.True(editor.FilterParental.CanExecute("Female"));

            editor.Items[0].Concept = new CharacterizationConcept { Name = "Plot 1b" };
            // Replacing the current row's concept raises the event once more.
            Assert.Equal(3, raised);

            // The path follows the row that is current now, not the one it started on.
            editor.CurrentItemIndex = 1;
            raised = 0;
            editor.Items[0].Concept = new CharacterizationConcept { Name = "Plot 1c" };
            // Row 0 is no longer current, so its concept no longer affects the command.
            Assert.Equal(0, raised);
            editor.Items[1].Concept = new CharacterizationConcept { Name = "Plot 2b" };
            Assert.Equal(1, raised);
        }

        [Fact]
        public void ARowSearchThatFindsNothingLeavesOneErrorUntilASearchFindsARow()
        {
            var editor = Open(new[] { Definition("Notes", DataType.String) }, "Plot 1", "Plot 2");
            var changes = new List<string>();
            editor.ErrorsChanged += (s, e) => changes.Add(e.PropertyName);

            editor.SearchRow = "Plot 9";
            editor.SearchRowCommand.Execute(null);
            // A second failed search keeps the same single error rather than adding another.
            editor.SearchRowCommand.Execute(null);
            Assert.True(editor.HasErrors);
            Assert.Equal(new[] { "Not found" }, editor.GetErrors("SearchRow").Cast<string>());

            editor.SearchRow = "plot 2";
            // The lower-case text still finds Plot 2, selects that row and clears the error.
            editor.SearchRowCommand.Execute(null);
            Assert.False(editor.HasErrors);
            Assert.True(editor.Items[1].IsSelected);
            Assert.Equal(new[] { "SearchRow", "SearchRow", "SearchRow", "SearchRow" }, changes);
        }
    }
}
