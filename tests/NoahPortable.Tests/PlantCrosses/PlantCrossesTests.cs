/*
 * Exercises the plant crosses view model, with its data placed in the shared cache under the keys
 * the service calls read. Loading a research and its phase, listing crosses, grouping them by
 * filial and showing fruits then need no server. Each test loads the screen, waits until
 * background work is done, and checks the list order, the labels, the register command or the
 * status text left by a failed save.
 */
using System;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Researches.PlantCrosses;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.PlantCrosses
{
    /// <summary>
    /// The screen as the window drives it. No server answers here: what is cached stands for
    /// what the service gave before, and the saves' calls fail.
    /// </summary>
    [Collection("Global")]
    public class PlantCrossesTests
    {
        /// <summary>
        /// A fresh id and code per instance keep this research apart from other tests' cache
        /// entries.
        /// </summary>
        private readonly Research research = new Research { Id = Guid.NewGuid(), Code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8) };
        private readonly ResearchPhase phase = new ResearchPhase { Id = Guid.NewGuid(), Number = 1 };
        private readonly ResearchPlantCross[] crosses;
        private readonly ResearchPlantCrossFruit fruit;

        public PlantCrossesTests()
        {
            Global.ThreadPool.Start("Tests");
            // The list entry's key names every ResearchState value, joined by commas, so it
            // matches a request for all of them.
            var states = string.Join(",", Enum.GetValues(typeof(ResearchState)).Cast<ResearchState>());
            Global.Cache.Add($"Research.List.All.False.{states}.NULL", Tuple.Create(new[] { research.Id }, 1));
            Global.Cache.Add("Research." + research.Id.ToString("N"), research);
            Global.Cache.Add("ResearchPhases.List." + research.Id.ToString("N"), new[] { phase.Id });
            Global.Cache.Add("ResearchPhase." + phase.Id.ToString("N"), phase);

            // Plants of A (an F3) and B (an F2); N is the accession a cross was registered as.
            var a = new Accession { Id = Guid.NewGuid(), Code = "A" };
            var b = new Accession { Id = Guid.NewGuid(), Code = "B" };
            var n = new Accession { Id = Guid.NewGuid(), Code = "N" };
            foreach (var accession in new[] { a, b, n })
                Global.Cache.Add("Accession." + accession.Id.ToString("N"), accession);
            // The filial numbers sit under the accession's key with Filial appended: A is 3 and B
            // is 2.
            Global.Cache.Add("Accession." + a.Id.ToString("N") + "Filial", 3);
            Global.Cache.Add("Accession." + b.Id.ToString("N") + "Filial", 2);
            ResearchPlant Plant(Accession accession, int number)
            {
                var plant = new ResearchPlant { Id = Guid.NewGuid(), IdAccession = accession.Id, Number = number };
                Global.Cache.Add("ResearchPlant." + plant.Id.ToString("N"), plant);
                return plant;
            }
            var a1 = Plant(a, 1);
            var a2 = Plant(a, 2);
            var b1 = Plant(b, 1);
            ResearchPlantCross Cross(ResearchPlant female, ResearchPlant male, Guid? idAccession) =>
                new ResearchPlantCross { Id = Guid.NewGuid(), IdResearchPlantFemale = female.Id, IdResearchPlantMale = male.Id, IdAccession = idAccession };
            // Three crosses: A1×B1 and B1×A2 are not registered, and A2×B1 is registered as N.
            crosses = new[] { Cross(a1, b1, null), Cross(b1, a2, null), Cross(a2, b1, n.Id) };
            Global.Cache.Add("ResearchPlantsCrosses.List." + phase.Id.ToString("N"), crosses);

            fruit = new ResearchPlantCrossFruit { Id = Guid.NewGuid(), IdResearchPlantCross = crosses[2].Id, Code = "F-1" };
            // Only the registered cross has a fruit, F-1.
            Global.Cache.Add("ResearchPlantCrossFruit.List." + crosses[2].Id.ToString("N"), new[] { fruit.Id });
            Global.Cache.Add("ResearchPlantCrossFruit." + fruit.Id.ToString("N"), fruit);
        }

        /// <summary>
        /// Runs an action that starts background work and waits up to ten seconds for the screen to
        /// stop being busy, failing the test otherwise.
        /// </summary>
        private static void Run(DialogViewModel vm, Action action)
        {
            action();
            Assert.True(SpinWait.SpinUntil(() => !vm.IsBusy, 10000));
        }

        private DialogViewModel Loaded()
        {
            var vm = new DialogViewModel { ResearchCode = research.Code };
            Run(vm, () => vm.LoadResearchCommand.Execute(null));
            // Choosing the only phase loads its crosses.
            Run(vm, () => vm.SelectedPhase = vm.Phases.Single());
            return vm;
        }

        [Fact]
        public void CrossesAreListedInTheServicesOrderOrByTheFilialOfTheFemale()
        {
            var vm = Loaded();

            // Numbers follow the order in which the cache holds the crosses.
            Assert.Equal(new[] { 1, 2, 3 }, vm.Items.Select(x => x.Number));
            Assert.Equal(new[] { "A #1 × B #1", "B #1 × A #2", "A #2 × B #1" }, vm.Items.Select(x => x.Female + " × " + x.Male));
            Assert.All(vm.Items, x => Assert.Null(x.FilialLabel));

            Run(vm, () => vm.Mode = PlantCrossesMode.ByFilial);

            // By filial, the female's filial orders the crosses. B's cross (F2) comes first, then
            // A's two F3 crosses in their earlier order, and FirstOfFilial marks the first row of
            // each group.
            Assert.Equal(new[] { 2, 1, 3 }, vm.Items.Select(x => x.Number));
            Assert.Equal(new[] { "F2", "F3", "F3" }, vm.Items.Select(x => x.FilialLabel));
            Assert.Equal(new[] { true, true, false }, vm.Items.Select(x => x.FirstOfFilial));
        }

        [Fact]
        public void ARegisteredCrossShowsItsAccessionAndFruitsAndIsNotRegisteredAgain()
        {
            var vm = Loaded();
            vm.AccessionCode = "NEW";

            vm.SelectedItem = vm.Items[0];
            // An unregistered cross with a code entered can be registered.
            Assert.True(vm.RegisterCommand.CanExecute(null));

            vm.SelectedItem = vm.Items[2];
            Assert.Equal("N", vm.SelectedItem.AccessionCode);
            // A cross that already has an accession cannot be registered again.
            Assert.False(vm.RegisterCommand.CanExecute(null));
            // Fruits load in the background after the selection, so the test waits for them.
            Assert.True(SpinWait.SpinUntil(() => vm.Fruits.Length == 1, 10000));
            Assert.Equal("F-1", vm.Fruits[0].Code);
        }

        [Fact]
        public void ARegistrationOrFruitTheServiceDoesNotSaveLeavesTheCrossAsItWas()
        {
            var vm = Loaded();
            var row = vm.Items[0];
            vm.SelectedItem = row;
            vm.AccessionCode = "NEW";

            // The save fails without a service.
            Run(vm, () => vm.RegisterCommand.Execute(null));

            Assert.StartsWith("The cross was not registered", vm.Status);
            // The row still holds the same cross object, unchanged, with no accession code, and it
            // can be registered again.
            Assert.Same(crosses[0], row.Cross);
            Assert.Null(crosses[0].IdAccession);
            Assert.Null(row.AccessionCode);
            Assert.True(vm.RegisterCommand.CanExecute(null));

            // Adding a fruit fails the same way and sets its own status text.
            Run(vm, () => vm.AddFruitCommand.Execute(null));

            Assert.StartsWith("The fruit was not recorded", vm.Status);
        }
    }
}
