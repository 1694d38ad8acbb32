/*
 * Checks the plants screen's view model and its rows against a Global.Cache seeded with one
 * research, one phase, three accessions and four plants, so loading needs no service call. Loaded
 * sets the research objective and phase number, loads by code, waits for the single phase, selects
 * it, then waits until there is one row per plant. The tests read the labels, states and origin
 * letters the rows derive. They also change a state online, where the save fails, and offline,
 * where each change is queued on the row.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Researches.ResearchPlants;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Xunit;

namespace NoahPortable.Tests.ResearchPlants
{
    /// <summary>
    /// The screen as the window drives it and its rows. No server answers here: what is cached
    /// stands for what the service gave before, and the saves' calls fail.
    /// </summary>
    [Collection("Global")]
    public class ResearchPlantsTests
    {
        private readonly Research research = new Research { Id = Guid.NewGuid(), Code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8) };
        private readonly ResearchPhase phase = new ResearchPhase { Id = Guid.NewGuid(), Number = 2 };
        private readonly Accession[] accessions = Enumerable.Range(1, 3).Select(x => new Accession { Id = Guid.NewGuid(), Code = "A" + x }).ToArray();
        private readonly ResearchPlant[] plants;

        public ResearchPlantsTests()
        {
            Global.ThreadPool.Start("Tests");
            ResearchPlant Plant(int accession, int number, ResearchPlantState state, int? selection, string label) =>
                new ResearchPlant { Id = Guid.NewGuid(), Accession = accessions[accession], IdAccession = accessions[accession].Id, Number = number, State = state, SelectionNumber = selection, SelectionLabel = label };
            // There are two plants in the first accession and one in each of the others, which
            // exercises both the first-of-accession flag and the alternating row colour.
            plants = new[]
            {
                Plant(0, 1, ResearchPlantState.Unselected, null, null),
                Plant(0, 2, ResearchPlantState.Selected, -1, DialogViewModel.defaultLabelForBulk),
                Plant(1, 1, ResearchPlantState.Selected, -2, "Tall"),
                Plant(2, 4, ResearchPlantState.Selected, 3, null)
            };
            var states = string.Join(",", Enum.GetValues(typeof(ResearchState)).Cast<ResearchState>());
            Global.Cache.Add($"Research.List.All.False.{states}.NULL", Tuple.Create(new[] { research.Id }, 1));
            Global.Cache.Add("Research." + research.Id.ToString("N"), research);
            Global.Cache.Add("ResearchPhases.List." + research.Id.ToString("N"), new[] { phase.Id });
            Global.Cache.Add("ResearchPhase." + phase.Id.ToString("N"), phase);
            // Plant ids are grouped by accession in this order. That order gives each accession's
            // position, the first part of every PositionLabel.
            Global.Cache.Add("ResearchPlants.List." + phase.Id.ToString("N"), new[]
            {
                Tuple.Create(accessions[0].Id, new[] { plants[0].Id, plants[1].Id }),
                Tuple.Create(accessions[1].Id, new[] { plants[2].Id }),
                Tuple.Create(accessions[2].Id, new[] { plants[3].Id })
            });
            // The plants are looked up under their ids sorted and joined, so this key lists them
            // in that order whatever order the array holds.
            Global.Cache.Add("ResearchPlants." + string.Join(",", plants.Select(x => x.Id).OrderBy(x => x).Select(x => x.ToString("N"))), plants);
            // The first and the third accession come from the same parents.
            Global.Cache.Add("ListAccessionsCodeStartsWithAsync.List." + string.Join(",", accessions.Select(x => x.Id.ToString("N"))), new[]
            {
                Tuple.Create(accessions[0].Id, "p1p2"), Tuple.Create(accessions[1].Id, "p1p3"), Tuple.Create(accessions[2].Id, "p1p2")
            });
        }

        private DialogViewModel Loaded(ResearchObjective objective = 0, int phaseNumber = 2)
        {
            // Set on the instances already cached, before the load, so each test picks its own
            // objective and phase. The defaults are objective 0 and phase 2.
            research.Objective = objective;
            phase.Number = phaseNumber;
            var vm = new DialogViewModel { ResearchCode = research.Code };
            vm.LoadResearchCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy && vm.Phases.Length == 1, 10000));
            vm.SelectedPhase = vm.Phases[0];
            Assert.True(SpinWait.SpinUntil(() => vm.Items.Length == plants.Length, 10000));
            return vm;
        }

        [Fact]
        public void APhasesPlantsAreListedByAccessionWithTheirPositionsStatesAndOriginLetters()
        {
            var vm = Loaded();
            var rows = vm.Items;

            // Each label is the accession position followed by the plant number: the fourth plant
            // is accession 3, number 4, giving 3.4. The summary label keeps only the accession
            // position.
            Assert.Equal(new[] { "1.1", "1.2", "2.1", "3.4" }, rows.Select(x => x.PositionLabel));
            Assert.Equal(new[] { "1", "1", "2", "3" }, rows.Select(x => x.CharacteristicsSummaryPositionLabel));
            Assert.Equal(new[] { true, false, true, true }, rows.Select(x => x.FirstPlant));
            // FirstPlant marks the first row of each accession. The colour alternates per
            // accession: 0 for the first, 1 for the second, and 0 again for the third.
            Assert.Equal(new[] { 0, 0, 1, 0 }, rows.Select(x => x.RowColor));
            // A negative selection number is a bulk: a plain one with the default label, or one
            // with a label of its own.
            Assert.Equal(new[] { "Unselected", "SelectedForBulk", "SelectedForBulkWithLabel", "Selected" }, rows.Select(x => x.State));
            // Accessions of the same parents share a letter.
            Assert.True(SpinWait.SpinUntil(() => rows[3].OriginInfo != null, 10000));
            // Parents p1p2 are met first and get A, p1p3 gets B, and the third accession's p1p2
            // reuses A.
            Assert.Equal(new[] { "A", "A", "B", "A" }, rows.Select(x => x.OriginInfo));
        }

        [Fact]
        public void APopulationsFirstPhaseShowsTheResearchAndNoAccessionToOpenOrSummarize()
        {
            var vm = Loaded(ResearchObjective.Population, 1);
            var row = vm.Items[0];

            // In a population's first phase the rows show the research code instead of an
            // accession. There is then no accession to open or summarize and no first-plant mark,
            // while choosing a row still selects it.
            Assert.Equal(research.Code, row.ResearchLabel);
            Assert.Null(row.PlantAcessionCode);
            Assert.False(row.FirstPlant);
            Assert.False(vm.OpenAccessionCommand.CanExecute(row));
            Assert.False(vm.ShowAccessionLineSummaryCommand.CanExecute(row));

            vm.ChooseCommand.Execute(row);
            Assert.True(row.IsSelected);
        }

        [Fact]
        public void AStateTheServiceCannotSaveIsNotAllowedAndThePlantStaysAsItWas()
        {
            var row = Loaded().Items[0];
            // The row's revert goes to WPF's dispatcher a second later, which Mono's does not run:
            // the job is dropped once it is queued.
            var jobs = (IList)typeof(JobSchedule).GetField("list", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Global.JobSchedule);
            Global.JobSchedule.Dispatcher = Dispatcher.CurrentDispatcher;
            try
            {
                row.State = "Question";

                // The online save fails. The row reports it as the single error Not allowed, and
                // the plant keeps Unselected.
                Assert.True(SpinWait.SpinUntil(() => row.HasErrors, 10000));
                Assert.Equal(new[] { "Not allowed" }, row.GetErrors("State").Cast<string>());
                Assert.Equal(ResearchPlantState.Unselected, row.Plant.State);
            }
            finally
            {
                // Waits for the revert job to be queued, then empties the list under its lock and
                // unsets the dispatcher. The shared schedule is left with no pending job and no
                // dispatcher for the next test.
                SpinWait.SpinUntil(() => { lock (jobs) return jobs.Count > 0; }, 5000);
                lock (jobs)
                    jobs.Clear();
                Global.JobSchedule.Dispatcher = null;
            }
        }

        [Fact]
        public void OfflineEveryStateChangeIsQueuedInOrderAndTakenAsSaved()
        {
            var row = Loaded().Items[0];
            // A set offline work id takes the offline path: no service call is made, and each
            // change is applied to the plant at once.
            row.IdOfflineWork = 1;

            row.State = "Rejected";
            Assert.True(SpinWait.SpinUntil(() => row.Plant.State == ResearchPlantState.Rejected, 10000));
            row.State = "Question";
            Assert.True(SpinWait.SpinUntil(() => row.Plant.State == ResearchPlantState.Question, 10000));

            Assert.Equal(new[] { ResearchPlantState.Rejected, ResearchPlantState.Question }, row.OfflineSaveData.Select(x => x.State).ToArray());
            Assert.All(row.OfflineSaveData, x => Assert.Equal(plants[0].Id, x.IdResearchPlant));
            Assert.False(row.HasErrors);
        }
    }
}
