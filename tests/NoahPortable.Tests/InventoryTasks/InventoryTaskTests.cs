using System;
using System.Linq;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.InventoryTasks;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.InventoryTasks
{
    /// <summary>
    /// The screen's view model cannot be built under Mono (its constructor listens through
    /// CollectionChangedEventManager, which Mono's WindowsBase lacks): these follow its jobs
    /// through the parts it calls. No server answers (a closed port).
    /// </summary>
    [Collection("Global")]
    public class InventoryTaskTests
    {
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
    }
}
