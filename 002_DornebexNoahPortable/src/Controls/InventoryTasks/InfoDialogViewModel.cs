using System;
using System.Collections.Generic;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.InventoryTasks
{
    /// <summary>
    /// The task's info (subject, description, state) as the info dialog edits it; Save sends it to
    /// the service and drops the cached task, so the screen reloads the edited one.
    /// </summary>
    public class InfoDialogViewModel : BaseModel {
        public Guid IdInventoryTask { get; set; }

        private string subject;
        public string Subject {
            get {
                return subject;
            }
            set {
                if (subject != value) {
                    subject = value;
                    RaisePropertyChanged("Subject");
                }
            }
        }

        private string description;
        public string Description {
            get {
                return description;
            }
            set {
                if (description != value) {
                    description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        public List<Tuple<string, InventoryTaskState>> States { get; } = Enum.GetValues(typeof(InventoryTaskState)).Cast<InventoryTaskState>()
            .Select(x => new Tuple<string, InventoryTaskState>(x.ToString(), x)).ToList();

        private Tuple<string, InventoryTaskState> currentState;
        public Tuple<string, InventoryTaskState> CurrentState {
            get {
                return currentState;
            }
            set {
                if (currentState != value) {
                    currentState = value;
                    RaisePropertyChanged("CurrentState");
                }
            }
        }

        /// <summary>
        /// False when the task cannot be loaded or the service does not save it; the server's
        /// refusal (FaultException) reaches the caller, which shows its text.
        /// </summary>
        public bool Save() {
            var inventoryTask = CacheObject.LoadInventoryTask(IdInventoryTask);
            if (inventoryTask == null) {
                return false;
            }
            var copy = new InventoryTask();
            Global.CopyProperties(inventoryTask, copy);
            copy.Subject = Subject;
            copy.Description = Description;
            copy.State = CurrentState.Item2;
            if (!Global.CallAPI(x => x.SaveInventoryTask(out _, copy), true)) {
                return false;
            }
            Global.Cache.InvalidateDependency(copy.Id.ToString("N"));
            return true;
        }
    }
}
