/*
 * Drives pieces of the trials screen one at a time, with no server: the tree node built for a
 * field, the mapping from a group code to a known characterization type, the split of a field's
 * items by check state, and the bulk-edit Add command. The Global collection keeps these tests
 * from running alongside the other tests that share Global.Cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Trials;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using TreeItem = Dornebex.Noah.Portable.Controls.Trials.DialogViewModel.TrialTreeItem;
using Type = Dornebex.Noah.Portable.NoahWebService.SpeciesCharacterizationType;
using Tables = System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<Dornebex.Noah.Portable.NoahWebService.SpeciesCharacterizationType, Dornebex.Noah.Portable.NoahWebService.CharacterizationTableRow>>;

namespace NoahPortable.Tests.Trials
{
    /// <summary>
    /// The load by code: a field's node built from the trial and the species' tables as the load
    /// gathers them (the accessions and the species in the cache as CacheObject keeps them), the
    /// characterization types read off the rows' group codes, the checks the bulk edit splits and
    /// the values it adds.
    /// </summary>
    [Collection("Global")]
    public class TrialTablesTests
    {
        [Fact]
        public void AFieldShowsItsVarietiesByPositionEachWithItsSpeciesDefinitionsOnce()
        {
            // Cache keys are the type name, a dot, and the Guid in "N" form, with no hyphens.
            var tomato = new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Tomato" };
            Global.Cache.Add("TypeSpecies." + tomato.Id.ToString("N"), tomato);
            var accession = new Accession { Id = Guid.NewGuid(), Code = "A1" };
            Global.Cache.Add("Accession." + accession.Id.ToString("N"), accession);
            var field = new TrialItem { Id = Guid.NewGuid() };
            // The varieties are Late with no position and no plants, Second at 2 with 3 plants,
            // and First at 1. The node lists them by position, with the unplaced one last.
            field.TrialItemVarieties = new[] { ("Late", (int?)null, 0), ("Second", 2, 3), ("First", 1, 0) }
                .Select(x => new TrialItemVariety { Id = Guid.NewGuid(), IdTrialItem = field.Id, IdSpecies = tomato.Id, IdAccession = accession.Id, Position = x.Item2, Plants = x.Item3, Info = new TrialItemVarietyInfo { Code = x.Item1 } }).ToArray();
            var trial = new ObservableTrial(new Trial { Id = Guid.NewGuid(), Code = "T1", Items = new[] { field } });
            // Only the first label belongs to the tomato, so only that label may reach the
            // tomato's definitions.
            var labels = new[]
            {
                new SpeciesLabelLite { IdSpecies = tomato.Id, CharacterizationTypeLite = Type.MorphologicalDescriptors, IdSpeciesCharacterization = Guid.NewGuid() },
                new SpeciesLabelLite { IdSpecies = Guid.NewGuid(), CharacterizationTypeLite = Type.Pedigree, IdSpeciesCharacterization = Guid.NewGuid() },
            };
            var tables = new Dictionary<Guid, Tables> { [tomato.Id] = new Tables() };
            var definitions = new Dictionary<SpeciesLite, SpeciesDataDefinitions>();
            var vm = new DialogViewModel();

            // The constructor builds the variety children and fills the shared definitions
            // dictionary as it goes.
            var node = new TreeItem(new ProgressDialogViewModel(), Guid.NewGuid(), vm, null, trial.Items[0], trial, true, tables, new Type[0], new Type[0], null, false, false, false, trial,
                new HashSet<TrialItem> { field }, definitions, labels, new HashSet<Guid> { accession.Id }, new HashSet<Guid>(), new HashSet<Guid>(), new HashSet<Guid>(),
                new Dictionary<Type, SpeciesLabelLite>(), new Dictionary<Type, SpeciesLabelLite>(), new Dictionary<Type, SpeciesLabelLite>(),
                new Dictionary<Guid, TreeItem>(), new Dictionary<Guid, TreeItem>(), new Dictionary<Guid, TreeItem>(), new ObservableCollection<TreeItem>());

            Assert.True(node.IsClient);
            Assert.Equal(new[] { "First", "Second", "Late" }, node.Items.Select(x => x.Name));
            // A position shows as "#" and the number; a variety with no position shows none.
            Assert.Equal(new[] { "#1", "#2", null }, node.Items.Select(x => x.VarietyPosition));
            Assert.All(node.Items, x => Assert.True(x.IsVariety && x.IsChecked == true && x.Parent == node));
            // All three varieties share the same species, so the shared dictionary ends with a
            // single definitions object, and every variety refers to that one instance.
            var species = Assert.Single(definitions.Values);
            Assert.All(node.Items, x => Assert.Same(species, x.SpeciesDataDefinitions));
            Assert.Equal("Tomato", species.Species.Name);
            Assert.Same(labels[0], Assert.Single(species.Labels));
            Assert.Equal(labels[0].IdSpeciesCharacterization, species.IdCharacterization);
            // The definitions keep the very table dictionary given for the species, without taking
            // a copy.
            Assert.Same(tables[tomato.Id], species.Data);
            // Indexing the definitions with another species' SpeciesLite yields null.
            Assert.Null(species[new SpeciesLite { Id = labels[1].IdSpecies }]);
            Assert.True(vm.HasPlants);
        }

        [Fact]
        public void ARowsGroupCodeGivesItsKnownTypeWhateverItsCaseAndAnyOtherCodeNone()
        {
            // Parsing ignores case, and the conversion hands back the same static instance, which
            // is why Assert.Same passes.
            Type.TryParse("peelproperties", out var parsed);
            Assert.Same(Type.PeelProperties, DialogViewModel.ConvertCTStructToEnum(parsed));
            Assert.Equal(parsed, Type.PeelProperties);

            Assert.False(Type.TryParse(null, out var none));
            // A failed parse, or a code that is not a known type such as "Leaves", converts to
            // null.
            Assert.Null(DialogViewModel.ConvertCTStructToEnum(none));
            Type.TryParse("Leaves", out var other);
            Assert.Null(DialogViewModel.ConvertCTStructToEnum(other));
        }

        [Fact]
        public void TheItemsBelowAFieldAreSplitByTheirCheckAndAMixedOneGoesInNeither()
        {
            var vm = new DialogViewModel();
            var field = new TreeItem(vm, Guid.NewGuid()) { IsClient = true };
            var mixed = new TreeItem(vm, Guid.NewGuid()) { Parent = field };
            var unchecked1 = new TreeItem(vm, Guid.NewGuid()) { Parent = field };
            // The field holds a mixed item with two plants, and an item named unchecked1. Of
            // these, only the first plant gets checked.
            var plants = new[] { new TreeItem(vm, Guid.NewGuid()) { Parent = mixed }, new TreeItem(vm, Guid.NewGuid()) { Parent = mixed } };
            field.Items.Add(mixed);
            field.Items.Add(unchecked1);
            mixed.Items.Add(plants[0]);
            mixed.Items.Add(plants[1]);
            plants[0].IsChecked = true;
            var itemsChecked = new List<TreeItem>();
            var itemsUnchecked = new List<TreeItem>();

            // Only leaves go into the lists, walked depth-first, so the mixed item's second plant
            // comes before unchecked1.
            vm.SeparateCheckedUnchecked(field, itemsChecked, itemsUnchecked);

            // One checked child out of two leaves the parent indeterminate, which reads as null.
            Assert.Null(mixed.IsChecked);
            Assert.Equal(new[] { plants[0] }, itemsChecked);
            Assert.Equal(new[] { plants[1], unchecked1 }, itemsUnchecked);
        }

        [Fact]
        public void TheBulkEditAddsOnceADataDefinitionIsChosenAValueItsTypeReads()
        {
            var vm = new EditCharacterizationDialogViewModel();
            var raised = 0;
            vm.AddCommand.CanExecuteChanged += (s, e) => raised++;
            // With no data definition chosen, Add cannot run.
            Assert.False(vm.AddCommand.CanExecute(null));

            // The Add button asks again once a definition is chosen.
            vm.SelectedDataDefinition = new DataDefinition { Id = Guid.NewGuid(), Name = "Plants", Type = DataType.Int };
            // Choosing a definition raises CanExecuteChanged exactly once.
            Assert.Equal(1, raised);
            Assert.True(vm.AddCommand.CanExecute(null));

            vm.Value = "many";
            vm.AddCommand.Execute(null);
            // "many" cannot be read as an Int, so Add sets an error on Value and adds nothing to
            // the history.
            Assert.NotEmpty(vm.GetErrors("Value"));
            Assert.Empty(vm.History);

            vm.Value = "12";
            vm.AddCommand.Execute(null);
            Assert.Empty(vm.GetErrors("Value"));
            var entry = Assert.Single(vm.History);
            // An Int value is stored as a long, and its entry reads as the definition name, a
            // colon and the value.
            Assert.Equal(12L, entry.Value);
            Assert.Equal("Plants: 12", entry.Text);
        }
    }
}
