/*
 * Drives the germination tasks screen's view model with no server. Load sets the code, runs the
 * load command and spins until IsLoading falls; Select adds a row of 50 seeds and makes it
 * current. Errors show through GetErrors on the bound property's name, while a failed list of
 * items shows in Progress. A result is checked as a whole count from 0 to the row's seeds before
 * anything is sent, and a failed save leaves the row unchanged.
 */
using System;
using System.Linq;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.GerminationTasks;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.GerminationTasks
{
    /// <summary>
    /// The screen's view model as the window drives it. No server answers here (the endpoint is a
    /// closed port): what is cached stands for an earlier load, and a call that reaches the
    /// service fails.
    /// </summary>
    [Collection("Global")]
    public class DialogViewModelTests
    {
        private static void Load(DialogViewModel vm, string code)
        {
            vm.GerminationTaskToLoad = code;
            vm.LoadGerminationTaskCommand.Execute(null);
            // The load finishes off the calling thread; the wait is bounded at 30 seconds.
            Assert.True(SpinWait.SpinUntil(() => !vm.IsLoading, 30000));
        }

        private static DialogViewModel.GerminationTaskItem Select(DialogViewModel vm)
        {
            // The 50 seeds are the upper bound a result is checked against.
            var row = new DialogViewModel.GerminationTaskItem("G-1", new GerminationItem { Id = Guid.NewGuid(), IdGermination = Guid.NewGuid(), Seeds = 50 });
            vm.List.Add(row);
            vm.SelectedItem = row;
            return row;
        }

        [Fact]
        public void AWrongCodeSaysSo()
        {
            var vm = new DialogViewModel();

            // A random code is neither cached nor answered by the service.
            Load(vm, "GT-" + Guid.NewGuid().ToString("N"));

            Assert.Equal(new[] { "Not exists" }, vm.GetErrors("GerminationTaskToLoad").Cast<string>());
            Assert.Null(vm.GerminationTaskLoaded);
            Assert.Empty(vm.List);
            // A missing task is an error on the code box, not in the progress.
            Assert.False(vm.Progress.Error);
        }

        [Fact]
        public void ACachedTaskIsServedWithoutTheServiceAndAFailedListOfItemsShowsInTheProgress()
        {
            var code = "GT-" + Guid.NewGuid().ToString("N");
            var task = new GerminationTask { Id = Guid.NewGuid(), Code = code, Subject = "Spring lots", State = GerminationTaskState.Pending, IdsGerminations = new[] { Guid.NewGuid() } };
            // Cached under the code, standing for an earlier load.
            Global.Cache.Add("GerminationTask." + code, task, task.Id.ToString("N"));
            var vm = new DialogViewModel();

            Load(vm, code);

            Assert.Equal(code, vm.GerminationTaskLoaded);
            Assert.Equal("Spring lots", vm.Subject);
            Assert.Empty(vm.GetErrors("GerminationTaskToLoad").Cast<string>());
            // The germination's items come from the service alone.
            Assert.True(vm.Progress.Error);
            Assert.False(string.IsNullOrEmpty(vm.Progress.Description));
            Assert.Empty(vm.List);
        }

        [Fact]
        public void AResultIsAWholeCountNoMoreThanTheSeedsSownAndAWrongOneIsNotSent()
        {
            var vm = new DialogViewModel();
            var row = Select(vm);

            // 51 is more than the 50 seeds, -1 is negative, 4.5 is not whole and "many" is not a
            // number; each is refused.
            foreach (var value in new[] { "51", "-1", "4.5", "many" })
            {
                vm.CurrentGerminatedString = value;
                vm.SaveGerminationItemCommand.Execute(null);
                Assert.Equal(new[] { "Invalid value" }, vm.GetErrors("CurrentGerminatedString").Cast<string>());
            }
            Assert.Null(row.Germinated);
        }

        [Fact]
        public void AValidResultGoesToTheServiceAndAFailedSaveLeavesTheItemAsItWas()
        {
            var vm = new DialogViewModel();
            var row = Select(vm);
            // The surrounding spaces do not make the value invalid: the error below is "Not
            // saved", not "Invalid value".
            vm.CurrentGerminatedString = " 42 ";
            vm.CurrentNotes = "mould on two seeds";

            vm.SaveGerminationItemCommand.Execute(null);

            Assert.Equal(new[] { "Not saved" }, vm.GetErrors("CurrentGerminatedString").Cast<string>());
            Assert.Null(row.Germinated);
            Assert.Null(row.Notes);
            // The task's percent stays at 0, since no item was saved.
            Assert.Equal(0, vm.StatePercent);
        }
    }
}
