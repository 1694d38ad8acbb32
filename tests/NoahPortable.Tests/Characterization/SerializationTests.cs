/*
 * Round-trips the characterization editor's state through Json.NET with the offline database's
 * settings. It checks that a cell's value keeps its runtime type under a culture with a comma
 * decimal separator, and that a row's custom column contexts keep their positions, nulls included.
 * It also checks that Serialize splits the editor into one work document and one JSON string per
 * row. The last test reopens that output by hand: it deserializes the view model, then a row,
 * reattaches the row to the reopened editor and calls FixViewModel on each cell with the
 * definition at the same index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Newtonsoft.Json;
using Xunit;
using static Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel;
using CharacterizationConcept = Dornebex.Noah.Portable.Dialogs.CharacterizationDialogViewModel.CharacterizationConcept;
using static NoahPortable.Tests.Characterization.Editor;

namespace NoahPortable.Tests.Characterization
{
    /// <summary>
    /// The editor's JSON: the offline work and the online auto-save keep the view model and its rows
    /// in it. (Mono has no System.Speech: its shell in stubs/ lets the serializer look the view
    /// model's voice handlers through.)
    /// </summary>
    [Collection("Global")]
    public class SerializationTests : IDisposable
    {
        /// <summary>
        /// Clears the global dispatcher after every test, so one set during a test does not carry
        /// over to the next test of the shared Global collection.
        /// </summary>
        public void Dispose() => Global.Dispatcher = null;

        private static readonly JsonSerializerSettings Settings = CharacterizationOfflineDatabase.JsonSerializerSettingsIgnoreDefaults;

        [Fact]
        public void ACellsValueComesBackAsTheTypeItWasInAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Spanish writes the decimal separator as a comma, so a culture-dependent write or
            // read of the decimal or the date would not round-trip.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try
            {
                var cell = new CharacterizationItemData();
                // One value per kind a cell holds: boolean, 64-bit integer, decimal, UTC date and
                // string.
                foreach (var value in new object[] { true, 42L, 1234.5m, new DateTime(2024, 5, 6, 0, 0, 0, DateTimeKind.Utc), "tall" })
                {
                    cell.CurrentValue = value;
                    var back = JsonConvert.DeserializeObject<CharacterizationItemData>(JsonConvert.SerializeObject(cell, Settings), Settings).CurrentValue;
                    Assert.Equal(value, back);
                    // Equality alone is not enough, so the type is checked too: a value restored
                    // as another type, such as the decimal as a double or the date as a string,
                    // would fail here.
                    Assert.IsType(value.GetType(), back);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ARowsCustomColumnContextsComeBackInTheirSlots()
        {
            // The first slot is null on purpose: a dropped null would shift the selector into slot
            // 0 and shorten the list.
            var concept = new CharacterizationConcept
            {
                Name = "Plot 1",
                CustomColumnDataContext = new List<object> { null, new DataDefinitionCustomColumnMultipleClientsSelector { IsChanged = true } },
            };

            var back = JsonConvert.DeserializeObject<CharacterizationConcept>(JsonConvert.SerializeObject(concept, Settings), Settings).CustomColumnDataContext;

            Assert.Equal(2, back.Count);
            Assert.Null(back[0]);
            // The selector comes back as its own type, not as a plain JSON object, and it keeps
            // IsChanged.
            Assert.True(Assert.IsType<DataDefinitionCustomColumnMultipleClientsSelector>(back[1]).IsChanged);
        }

        [Fact]
        public void TheOfflineWorkKeepsTheEditorAndItsRowsWithTheirUnsavedChanges()
        {
            var colour = Definition("Colour", DataType.Enum, null, new DataEnumValue { Name = "Red", DisplayName = "Red" }, new DataEnumValue { Name = "White", DisplayName = "White" });
            var editor = Open(new[] { Definition("Plants", DataType.Int), colour }, "Plot 1", "Plot 2", "Plot 3");
            editor.WindowTitle = "Trial 7";
            // Only the second row is edited: the integer cell gets the text as typed, and the enum
            // cell gets the second DataEnumValue object itself.
            var cells = editor.Items[1].Data;
            cells[0].CurrentValue = "12";
            cells[1].CurrentValue = cells[1].EnumValues[1];
            var progress = new List<double>();

            // True asks for the work document as well; progress reports five fractions, 0 and then
            // a quarter more per step up to 1.
            var rows = editor.Serialize(true, out string workData, null, progress.Add);

            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1 }, progress);
            // The result maps row index to that row's JSON; a null row list serializes every row.
            Assert.Equal(new[] { 0, 1, 2 }, rows.Keys);
            // With false and a list holding only index 1, only that row is serialized, and the
            // work document comes back empty.
            Assert.Equal(new[] { 1 }, editor.Serialize(false, out string none, new List<int> { 1 }).Keys);
            Assert.Equal(string.Empty, none);

            // Read back as the offline work opens (Deserialize, up to the listening Mono lacks).
            var reopened = JsonConvert.DeserializeObject<CharacterizationDialogViewModel>(workData, Settings);
            Assert.Equal("Trial 7", reopened.WindowTitle);
            // The work document carries no rows; they are read separately below.
            Assert.Empty(reopened.Items);
            var row = JsonConvert.DeserializeObject<CharacterizationItem>(rows[1], Settings);
            // The row must be reattached and each cell fixed against its column's definition
            // before its values are compared.
            row.DialogViewModel = reopened;
            for (int i = 0; i < row.Data.Length; i++)
            {
                row.Data[i].FixViewModel(row, reopened.DataDefinitions[i], false);
            }
            Assert.Equal("Plot 2", row.Concept.Name);
            Assert.Equal("12", row.Data[0].CurrentValue);
            // A cell's IsChanged is a number here; any non-zero value means unsaved.
            Assert.NotEqual(0, row.Data[0].IsChanged);
            // The enum cell gets back the same instance the original cell offered, not an equal
            // copy.
            Assert.Same(cells[1].EnumValues[1], row.Data[1].CurrentValue);
            Assert.True(row.IsChanged);
        }
    }
}
