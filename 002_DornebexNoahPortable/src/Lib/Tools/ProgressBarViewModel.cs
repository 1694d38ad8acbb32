using System.Collections.Generic;
using System.Linq;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// One progress bar for several pieces of background work: each piece is a SubTask, and the bar
    /// shows the sum of the unfinished ones. A finished SubTask leaves the bar.
    /// </summary>
    public class ProgressBarViewModel : BaseModel
    {
        private readonly List<SubTask> subTasks = new List<SubTask>();

        public double Value
        {
            get { lock (subTasks) return subTasks.Sum(x => x.Value); }
        }

        public double Maximum
        {
            get { lock (subTasks) return subTasks.Sum(x => x.Maximum); }
        }

        public SubTask AppendSubtask()
        {
            var subTask = new SubTask(this);
            lock (subTasks)
            {
                subTasks.Add(subTask);
            }
            Changed();
            return subTask;
        }

        private void Finish(SubTask subTask)
        {
            lock (subTasks)
            {
                subTasks.Remove(subTask);
            }
            Changed();
        }

        private void Changed()
        {
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(Maximum));
        }

        public class SubTask
        {
            private readonly ProgressBarViewModel owner;
            private double value;
            private double maximum = 1;
            private bool isFinished;

            internal SubTask(ProgressBarViewModel owner)
            {
                this.owner = owner;
            }

            public double Value
            {
                get => value;
                set { this.value = value; owner.Changed(); }
            }

            public double Maximum
            {
                get => maximum;
                set { maximum = value; owner.Changed(); }
            }

            /// <summary>
            /// Setting it takes the sub-task off the bar; it cannot be undone.
            /// </summary>
            public bool IsFinished
            {
                get => isFinished;
                set
                {
                    if (value && !isFinished)
                    {
                        isFinished = true;
                        owner.Finish(this);
                    }
                }
            }
        }
    }
}
