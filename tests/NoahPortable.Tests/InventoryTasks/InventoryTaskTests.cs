using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.InventoryTasks;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Commands;
using Xunit;

namespace NoahPortable.Tests.InventoryTasks
{
    /// <summary>
    /// The screen's view model cannot be built under Mono (its constructor listens through
    /// CollectionChangedEventManager, which Mono's WindowsBase lacks): these follow its jobs
    /// through the parts it calls. No server answers (a closed port).
    /// </summary>
    [Collection("Global")]
    public class InventoryTaskTests : IDisposable
    {
        public void Dispose() => Global.Dispatcher = null;

        [Fact]
        public void ATaskCodeTheServiceCannotAnswerIsNotFoundAndTheFailureIsNotKept()
        {
            // The screen marks the code box "Not exists" when this is null.
            Assert.Null(CacheObject.LoadInventoryTask("IT-404"));
            Assert.Null(Global.Cache["InventoryTask.IT-404"]);
        }

        [Fact]
        public void TheInfoDialogsFailedSaveLeavesTheLoadedTaskAsTheServerGaveIt()
        {
            var id = Guid.NewGuid();
            var task = new InventoryTask { Id = id, Code = "IT-7", Subject = "Spring count", State = InventoryTaskState.Pending };
            Global.Cache.Add("InventoryTask." + id.ToString("N"), task, id.ToString("N"));
            Global.Cache.Add("InventoryTask.IT-7", task, id.ToString("N"));
            var info = new InfoDialogViewModel { IdInventoryTask = id, Subject = "Autumn count" };
            info.CurrentState = info.States.First(x => x.Item2 == task.State);

            Assert.False(info.Save());
            // What the screen reloads when the dialog closes.
            Assert.Equal("Spring count", CacheObject.LoadInventoryTask("IT-7").Subject);
        }

        [Fact]
        public void ASavedPackageWhoseInfoWasClearedShowsTheWeightsTheCacheGives()
        {
            // What the save leaves: the copy's info cleared, the package's info in the cache afresh.
            var idPackage = Guid.NewGuid();
            Global.Cache.Add("PackageInfo." + idPackage.ToString("N"), new PackageInfo { IdPackage = idPackage, RemainingWeight = 0.4M, LockedWeight = 0.1M });
            var copy = new InventoryTaskPackage { Id = Guid.NewGuid(), IdPackage = idPackage, State = InventoryTaskPackageState.Ok, Package = new Package { Id = idPackage, CodeName = "P-1", WeightPerEnvelope = 0.05M } };
            copy.Package.Info = null;
            // The row's owner as the screen builds it, short of the constructor Mono cannot run.
            var row = new DialogViewModel.InventoryTaskItem((DialogViewModel)FormatterServices.GetUninitializedObject(typeof(DialogViewModel)));

            row.Load(copy);

            Assert.Equal(500M, row.WeightG);
            Assert.Equal(10M, row.Items);
        }

        [Fact]
        public void APropertyChangedOnAWorkerRefreshesItsCommandsOnTheUIThread()
        {
            Dispatcher ui = null;
            var ready = new ManualResetEventSlim();
            var uiThread = new Thread(() => { ui = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
            uiThread.Start();
            ready.Wait();
            var info = new InfoDialogViewModel();
            var command = new SimpleCommand(o => info.Subject != null, o => { });
            command.AddPropertyDependency("Subject", info);
            Thread raisedOn = null;
            var raised = new ManualResetEventSlim();
            command.CanExecuteChanged += (s, e) => { raisedOn = Thread.CurrentThread; raised.Set(); };
            Global.Dispatcher = ui;

            // Mono's dispatcher runs what another thread invokes but never returns to that thread: the worker stays behind.
            new Thread(() => info.Subject = "Spring count") { IsBackground = true }.Start();

            Assert.True(raised.Wait(5000));
            Assert.Same(uiThread, raisedOn);
        }
    }
}
