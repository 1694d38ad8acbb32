using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Trials;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;
using TreeItem = Dornebex.Noah.Portable.Controls.Trials.DialogViewModel.TrialTreeItem;

namespace NoahPortable.Tests.Trials
{
    /// <summary>
    /// The trials screen's rules as the window drives them. No server answers here: what is cached
    /// stands for what the service gave; the tree's progress dialog is WPF, so the field's varieties
    /// are built as the load builds each field.
    /// </summary>
    [Collection("Global")]
    public class TrialsTests
    {
        private readonly Trial trial;
        private readonly Guid accessionA = Guid.NewGuid(), accessionB = Guid.NewGuid(), accessionC = Guid.NewGuid();

        public TrialsTests()
        {
            var species = new TypeSpecies { Id = Guid.NewGuid(), CommonName = "Tomato" };
            Global.Cache.Add("TypeSpecies." + species.Id.ToString("N"), species);
            var varieties = new[] { accessionA, accessionB, accessionC }.Select((id, i) => new TrialVariety { Id = Guid.NewGuid(), IdAccession = id, Position = i + 1 }).ToArray();
            foreach (var id in new[] { accessionA, accessionB, accessionC })
                Global.Cache.Add("Accession." + id.ToString("N"), new Accession { Id = id, Code = "A" + id.ToString("N").Substring(0, 4) });
            // The field's varieties at 3, none (Beta: shown at its trial position, 2, but sorted
            // last) and 1.
            var field = new TrialItem { Id = Guid.NewGuid() };
            field.TrialItemVarieties = new[]
            {
                Variety(field, varieties[0], "Alpha", 3),
                Variety(field, varieties[1], "Beta", null),
                Variety(field, varieties[2], "Gamma", 1),
            };
            field.TrialItemVarieties[2].Plants = 3;
            trial = new Trial
            {
                Id = Guid.NewGuid(), Code = "T" + Guid.NewGuid().ToString("N").Substring(0, 8), IdSpecies = species.Id, Season = "2024", Crop = 7, State = "Open",
                Configuration = new TrialConfiguration { AllowPlants = true, AllowFruits = true },
                TrialVarieties = varieties,
                Items = new[] { field, new TrialItem { Id = Guid.NewGuid(), TrialItemVarieties = new TrialItemVariety[0] } },
            };
            Global.Cache.Add("Trial." + trial.Code, trial);
        }

        private static TrialItemVariety Variety(TrialItem field, TrialVariety variety, string code, int? position)
        {
            return new TrialItemVariety { Id = Guid.NewGuid(), IdTrialItem = field.Id, IdTrialVariety = variety.Id, IdAccession = variety.IdAccession, Position = position, Info = new TrialItemVarietyInfo { Code = code, IdAccession = variety.IdAccession } };
        }

        /// <summary>
        /// The trial loaded by its code, its first field's varieties with their plants (P10, P2 and
        /// P1 on Gamma, P1 on Alpha) as the tree, the second field empty.
        /// </summary>
        private DialogViewModel Loaded()
        {
            var vm = new DialogViewModel { IsLoading = true, ShowPlants = true };
            vm.InitializeAsync(null, trial.Code, null, null, null).Wait();
            var fields = trial.Items.Select(x => new TreeItem(vm, x.Id) { IsClient = true, Item = x, Name = "Field" }).ToArray();
            var gamma = trial.Items[0].TrialItemVarieties[2];
            var plants = new[] { "P10", "P2", "P1" }.Select(x => new TrialItemVarietyPlant { Id = Guid.NewGuid(), Code = x, IdTrialItemVariety = gamma.Id })
                .Concat(new[] { new TrialItemVarietyPlant { Id = Guid.NewGuid(), Code = "P1", IdTrialItemVariety = trial.Items[0].TrialItemVarieties[0].Id } }).ToArray();
            vm.LoadTreeTrialVarietyLevel(fields[0], Tuple.Create(plants, new TrialItemVarietyFruit[0], new TrialItemVarietyDataCollection[0]), null).Wait();
            vm.TreeItems = new ObservableCollection<TreeItem>(fields);
            return vm;
        }

        /// <summary>
        /// The load by code as the window starts it (Enter, Load, or a trial picked from the list):
        /// it needs a code and no load running, and fills the tree that the window shows from the
        /// start. Its progress dialog is WPF (it looks into the window's content), which Mono lacks:
        /// the load runs here up to it, before it asks the service for the trial.
        /// </summary>
        [Fact]
        public void TheLoadByCodeNeedsACodeFillsTheTreeTheWindowShowsAndRunsHereUpToItsProgressDialog()
        {
            var vm = new DialogViewModel();
            Assert.Empty(vm.TreeItems);
            Assert.False(vm.LoadTrialCommand.CanExecute(null));
            Assert.True(vm.LoadTrialCommand.CanExecute(trial.Code));

            vm.TrialToLoad = trial.Code;
            var error = Record.Exception(() => vm.LoadTrialCommand.Execute(null));

            Assert.Contains("ContentControl.get_Content", Assert.IsType<MissingMethodException>(error).Message);
            Assert.True(vm.IsLoading);
            Assert.False(vm.LoadTrialCommand.CanExecute(null));
            Assert.False(vm.OpenListTrialsCommand.CanExecute(null));
        }

        [Fact]
        public void CheckingGoesDownToEveryItemBelowAndUpAsMixedUntilAllAreChecked()
        {
            var vm = Loaded();
            var field = vm.TreeItems[0];
            var gamma = field.Items[0];

            gamma.Items[1].IsChecked = true;
            Assert.Null(gamma.IsChecked);
            Assert.Null(field.IsChecked);

            gamma.IsChecked = true;
            Assert.All(gamma.Items, x => Assert.True(x.IsChecked));
            Assert.Null(field.IsChecked);

            field.Items[1].IsChecked = true;
            field.Items[2].IsChecked = true;
            Assert.True(field.IsChecked);

            field.IsChecked = false;
            Assert.All(vm.GetPlainList(field.Items).ToList(), x => Assert.False(x.IsChecked));
        }

        [Fact]
        public void SearchChecksAndSelectsTheFirstVarietyOfTheFieldByNameOrPosition()
        {
            var vm = Loaded();
            vm.SelectedTrialItem = trial.Items[0];
            var varieties = vm.TreeItems[0].Items;
            varieties[0].IsChecked = true;

            vm.Search = "ET";
            vm.SearchCommand.Execute(null);
            Assert.Same(varieties[2], vm.SelectedItem);
            Assert.Equal(new bool?[] { false, false, true }, varieties.Select(x => x.IsChecked));

            vm.Search = "#3";
            vm.SearchCommand.Execute(null);
            Assert.Same(varieties[1], vm.SelectedItem);

            vm.Search = "Delta";
            vm.SearchCommand.Execute(null);
            Assert.Null(vm.SelectedItem);
            Assert.NotEmpty(vm.GetErrors("Search"));
        }

        [Fact]
        public void PlantsAreCheckedByTheirExactNameAndWithAutocheckTheOnesBeforeThemToo()
        {
            var vm = Loaded();
            vm.SelectedTrialItem = trial.Items[0];
            var gammaPlants = vm.TreeItems[0].Items[0].Items;

            vm.SelectPlants = "P2";
            vm.SelectPlantsCommand.Execute(null);
            Assert.Equal(new bool?[] { false, true, false }, gammaPlants.Select(x => x.IsChecked));
            Assert.Same(gammaPlants[1], vm.SelectedItem);

            vm.SelectPlants = "P10";
            vm.PreviousAutocheck = true;
            vm.SelectPlantsCommand.Execute(null);
            Assert.All(gammaPlants, x => Assert.True(x.IsChecked));
            Assert.False(vm.TreeItems[0].Items[1].Items[0].IsChecked);

            vm.SelectPlants = "p1";
            vm.SelectPlantsCommand.Execute(null);
            Assert.NotEmpty(vm.GetErrors("SelectPlants"));
        }

        /// <summary>
        /// Select same: the grade search (the second service's, for the grade picked in the
        /// window's picker) answers with the candidates' accessions that have the grade; the tree
        /// then shows those varieties checked and the others not, and a grade that none has is the
        /// select-same panel's error.
        /// </summary>
        [Fact]
        public void SelectSameChecksTheVarietiesWhoseAccessionsHaveTheGradeAndSaysWhenNoneHas()
        {
            var vm = Loaded();
            var varieties = vm.TreeItems[0].Items;
            varieties[2].IsChecked = true;

            vm.SelectSameGrade(vm.ListSelectionItems, new List<Guid> { accessionC, accessionA });
            Assert.Equal(new bool?[] { true, true, false }, varieties.Select(x => x.IsChecked));
            Assert.Empty(vm.GetErrors(nameof(vm.IsSelectionListBoxVisible)));

            vm.SelectSameGrade(vm.ListSelectionItems, new List<Guid>());
            Assert.All(varieties, x => Assert.False(x.IsChecked));
            Assert.NotEmpty(vm.GetErrors(nameof(vm.IsSelectionListBoxVisible)));
        }

        [Fact]
        public void SelectSameLeavesAVarietyWithoutAnAccessionUncheckedAmongOnesThatHaveTheGrade()
        {
            var vm = Loaded();
            var varieties = vm.TreeItems[0].Items;
            // Beta as a denomination's variety, with no accession of its own.
            varieties[2].Data.IdAccession = null;

            vm.SelectSameGrade(vm.ListSelectionItems, new List<Guid> { accessionC, accessionA, accessionB });
            Assert.Equal(new bool?[] { true, true, false }, varieties.Select(x => x.IsChecked));
        }

        /// <summary>
        /// Follow the male of Beta (Alpha's accession, sown in both fields): the tree becomes the
        /// fields where the male is sown, each with its varieties, and shows the male's alone,
        /// checked; following again builds the plants shown already once more. The pedigree and
        /// the trial's plants come from the cache, as the service left them; the progress dialog
        /// around the follow is WPF.
        /// </summary>
        [Fact]
        public void FollowingTheMaleShowsEveryFieldWhereItIsSownWithOnlyItsVarietiesCheckedAgainAndAgain()
        {
            var vm = Loaded();
            trial.Items[1].TrialItemVarieties = new[] { Variety(trial.Items[1], trial.TrialVarieties[0], "Alpha", 1) };
            Global.Cache.Add("AccessionPedigreeInfo." + accessionB.ToString("N"), new AccessionPedigreeInfo { IdAccession = accessionB, IdAccessionMale = accessionA });
            var plants = vm.GetPlainList(vm.TreeItems).Where(x => x.IsPlant).Select(x => x.Plant).ToArray();
            Global.Cache.Add($"ListTrialItemsTreeLoaded.{trial.Id:N}.True.False.False", Tuple.Create(plants, new TrialItemVarietyFruit[0], new TrialItemVarietyDataCollection[0]));
            Global.Cache.Add($"ListTrialItemsTreeLoaded.{trial.Id:N}.False.True.False", Tuple.Create(new TrialItemVarietyPlant[0], new TrialItemVarietyFruit[0], new TrialItemVarietyDataCollection[0]));

            for (var i = 0; i < 2; i++)
            {
                vm.FollowAsync(CacheObject.LoadAccession(accessionB), "Male", Guid.NewGuid()).Wait();

                Assert.Equal(trial.Items.Select(x => x.Id), vm.TreeItems.Select(x => x.Id));
                Assert.Equal(new[] { "Gamma", "Alpha", "Beta" }, vm.TreeItems[0].Items.Select(x => x.Name));
                Assert.All(vm.TreeItems, field => Assert.Equal(accessionA, Assert.Single(field.ItemsUI).Data.IdAccession));
                Assert.All(vm.TreeItems, field => Assert.True(field.ItemsUI[0].IsChecked));
                Assert.Equal(new[] { "P1" }, vm.TreeItems[0].Items[1].Items.Select(x => x.Name));
            }
        }

        [Fact]
        public void TheCheckedOnlyFilterShowsTheFieldsCheckedVarietiesUntilItIsUndone()
        {
            var vm = Loaded();
            var field = vm.TreeItems[0];
            field.Items[0].Items[0].IsChecked = true;
            field.Items[2].IsChecked = true;

            vm.FilterCheckedVarieties(field);
            Assert.True(vm.IsFiltered);
            Assert.Equal(new[] { "Beta" }, field.ItemsUI.Select(x => x.Name));

            vm.UndoFilteringCommand.Execute(null);
            Assert.False(vm.IsFiltered);
            Assert.Same(field.Items, field.ItemsUI);
        }

        [Fact]
        public void TheAccessionsOfATrialAndOfATreeAreEnumeratedFromTheirVarieties()
        {
            var vm = Loaded();

            Assert.Equal(new[] { accessionA, accessionB, accessionC, accessionA, accessionB, accessionC }, vm.EnumerateAccessions(trial));
            Assert.Equal(new[] { accessionC, accessionA, accessionB }, vm.EnumerateAccessions(vm.TreeItems));
            Assert.Empty(vm.EnumerateAccessions((Trial)null));
        }

        [Fact]
        public void TheCharacterizationTakesTheCheckedItemsBelowTheFieldsWithTheirAccessions()
        {
            var vm = Loaded();
            var varieties = vm.TreeItems[0].Items;
            varieties[0].Items[0].IsChecked = true;
            varieties[2].IsChecked = true;
            vm.ExcludeVarietyRow = true;
            var selecteds = new List<TreeItem>();
            var accessions = new List<Accession>();

            var collect = typeof(DialogViewModel).GetMethod("CollectCheckedTreeItemsAsync", BindingFlags.Instance | BindingFlags.NonPublic);
            Assert.True(((Task<bool>)collect.Invoke(vm, new object[] { selecteds, accessions })).Result);

            // Gamma is only partly checked: with plants shown it counts, its checked plant too;
            // the variety rows are left out but their accessions are taken.
            Assert.Equal(new[] { varieties[0].Items[0] }, selecteds);
            Assert.Equal(new[] { accessionC, accessionB }, accessions.Select(x => x.Id));
        }
    }
}
