/*
 * Drives the germination screen's view model the way the window does, using a prefilled
 * Global.Cache: load a research by code, pick its only phase, then edit, validate and save sample
 * rows. The constructor seeds each cache entry the load reads, keyed by an entity name plus a Guid
 * in "N" form, so no service call is needed until the save, and the save's call fails. Run waits
 * for IsBusy to fall after each command, and Loaded chains the two steps that every test starts
 * from.
 */
using System;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Researches.ResearchGermination;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.ResearchGermination
{
    /// <summary>
    /// The screen as the window drives it. No server answers here: what is cached stands for
    /// what the service gave before, and the save's call fails.
    /// </summary>
    [Collection("Global")]
    public class ResearchGerminationTests
    {
        private readonly ResearchPhase phase = new ResearchPhase { Id = Guid.NewGuid(), Number = 1 };
        private readonly ResearchPhaseSample sown = new ResearchPhaseSample { Id = Guid.NewGuid(), Position = 2, IdPackageExtraction = Guid.NewGuid(), Germinated = 5, Plants = 3 };
        private readonly ResearchPhaseSample unsown = new ResearchPhaseSample { Id = Guid.NewGuid(), Position = 1 };
        /// <summary>
        /// An upper-case R followed by eight lower-case hex digits. Loaded lowers it, so a
        /// successful load shows that "r…" still finds the research coded "R…".
        /// </summary>
        private readonly string code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ResearchGerminationTests()
        {
            Global.ThreadPool.Start("Tests");
            var research = new Research { Id = Guid.NewGuid(), Code = code };
            var states = string.Join(",", Enum.GetValues(typeof(ResearchState)).Cast<ResearchState>());
            // The research listing holds two ids with a total of 2. Only the second id has a
            // cached research, and that research carries the code.
            Global.Cache.Add($"Research.List.All.False.{states}.NULL", Tuple.Create(new[] { Guid.NewGuid(), research.Id }, 2));
            Global.Cache.Add("Research." + research.Id.ToString("N"), research);
            Global.Cache.Add("ResearchPhases.List." + research.Id.ToString("N"), new[] { phase.Id });
            Global.Cache.Add("ResearchPhase." + phase.Id.ToString("N"), phase);
            Global.Cache.Add("LoadResearchPhaseSamples." + phase.Id.ToString("N"), new[] { sown, unsown });
            // Amount 10 becomes the row's ExtractedSeeds, which is the ceiling that Germinated is
            // validated against.
            var extraction = new PackageExtraction { Id = sown.IdPackageExtraction.Value, Amount = 10 };
            Global.Cache.Add("PackageExtraction." + extraction.Id.ToString("N"), extraction);
        }

        private static void Run(DialogViewModel vm, Action action)
        {
            action();
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
        }

        private DialogViewModel Loaded()
        {
            var vm = new DialogViewModel { ResearchCode = code.ToLower() };
            Run(vm, () => vm.LoadResearchCommand.Execute(null));
            Run(vm, () => vm.SelectedPhase = vm.Phases.Single());
            return vm;
        }

        [Fact]
        public void AResearchByItsCodeGivesItsPhaseAndTheSamplesWithTheirExtractedSeeds()
        {
            var vm = Loaded();

            Assert.Same(phase, vm.SelectedPhase);
            // The samples were cached as sown then unsown, yet the rows come back in Position
            // order, 1 before 2.
            Assert.Equal(new[] { unsown.Id, sown.Id }, vm.Items.Select(x => x.Id));
            var row = vm.Items[1];
            Assert.Equal(new[] { "10", "5", "3" }, new[] { row.ExtractedSeeds, row.Germinated, row.Plants });
            Assert.True(row.GerminatedIsEnabled);
            Assert.False(vm.Items[0].GerminatedIsEnabled);
            Assert.All(vm.Items, x => Assert.Equal(0, x.GerminatedIsChanged + x.PlantsIsChanged));

            // Prefixing NO gives a code that no cached research has, so the load ends with no
            // research and an error on ResearchCode.
            var wrong = new DialogViewModel { ResearchCode = "NO" + code };
            Run(wrong, () => wrong.LoadResearchCommand.Execute(null));
            Assert.Null(wrong.Research);
            Assert.NotEmpty(wrong.GetErrors(nameof(wrong.ResearchCode)));
        }

        [Fact]
        public void GerminatedAboveTheExtractedSeedsAndPlantsAboveGerminatedAreNotValid()
        {
            var row = Loaded().Items[1];

            // With 10 extracted seeds, 11 germinated is one too many, and 10 is the edge that
            // passes.
            row.Germinated = "11";
            Assert.NotEmpty(row.GetErrors(nameof(row.Germinated)));
            row.Germinated = "10";
            Assert.Empty(row.GetErrors(nameof(row.Germinated)));

            row.Plants = "11";
            Assert.NotEmpty(row.GetErrors(nameof(row.Plants)));
            row.Plants = "10";
            Assert.False(row.HasErrors);
        }

        [Fact]
        public void EditsAreMarkedAsNewOrChangedAndOnlyValidChangesCanBeSaved()
        {
            var vm = Loaded();
            var row = vm.Items[1];
            Assert.False(vm.SaveCommand.CanExecute(null));

            // Changing an existing 5 marks the row 2, as changed. Filling the unsown row's empty
            // Plants marks it 1, as new.
            row.Germinated = "6";
            Assert.Equal(2, row.GerminatedIsChanged);
            vm.Items[0].Plants = "1";
            Assert.Equal(1, vm.Items[0].PlantsIsChanged);
            // No germinated in that row: one plant is more than germinated.
            Assert.False(vm.SaveCommand.CanExecute(null));

            // Clearing the new value and restoring the old one bring both marks back to 0.
            vm.Items[0].Plants = null;
            row.Germinated = "5";
            Assert.Equal(0, row.GerminatedIsChanged + vm.Items[0].PlantsIsChanged);
            row.Plants = "4";
            Assert.True(vm.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void AFailedSaveKeepsTheEditsMarkedAndTheSamplesAsTheServiceGaveThem()
        {
            var vm = Loaded();
            var row = vm.Items[1];
            row.Germinated = "7";

            Run(vm, () => vm.SaveCommand.Execute(null));

            Assert.StartsWith("The samples were not saved", vm.Status);
            Assert.Equal(2, row.GerminatedIsChanged);
            // The row still holds the cached sample, whose Germinated keeps the service's 5 rather
            // than the edited 7. The edit stays marked for another save.
            Assert.Same(sown, row.Sample);
            Assert.Equal(5, sown.Germinated);
            Assert.True(vm.SaveCommand.CanExecute(null));
        }
    }
}
