using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// What a ProgressDialog shows: the texts, the bar and the cancel. A run that the user may stop
    /// carries a cancel signal (CancelSignal); the same id goes to the service's calls, so that the
    /// user's cancel stops them on the server too.
    /// </summary>
    public class ProgressDialogViewModel : BaseModel
    {
        private readonly HashSet<Guid> cancelled = new HashSet<Guid>();

        private string title;
        private string subTitle;
        private string text;
        private string description;
        private decimal value;
        private decimal maximum = 100;
        private bool isIndeterminate;
        private bool allowClose = true;
        private bool error;
        private bool isClosed;

        public string Title { get => title; set => Set(ref title, value); }
        public string SubTitle { get => subTitle; set => Set(ref subTitle, value); }
        public string Text { get => text; set => Set(ref text, value); }
        public string Description { get => description; set => Set(ref description, value); }
        public decimal Value { get => value; set => Set(ref this.value, value); }
        public decimal Maximum { get => maximum; set => Set(ref maximum, value); }

        /// <summary>
        /// A step of unknown length; it also cannot be cancelled.
        /// </summary>
        public bool IsIndeterminate { get => isIndeterminate; set => Set(ref isIndeterminate, value, nameof(CanCancel)); }
        public bool AllowClose { get => allowClose; set => Set(ref allowClose, value, nameof(CanCancel)); }

        /// <summary>
        /// The run failed: Title and Description tell why, and the button closes the dialog.
        /// </summary>
        public bool Error { get => error; set => Set(ref error, value, nameof(CanCancel)); }

        /// <summary>
        /// Set by the user's cancel; the dialog showing this view model then closes.
        /// </summary>
        public bool IsClosed { get => isClosed; set => Set(ref isClosed, value); }

        public bool CanCancel => AllowClose && !IsIndeterminate || Error;

        /// <summary>
        /// The signal of the run shown now; null when it cannot be cancelled on the server, or once
        /// it has been cancelled.
        /// </summary>
        public Guid? CancelSignal { get; set; }

        /// <summary>
        /// The entry selected in the dialog, if any; Tag is what it stands for.
        /// </summary>
        public Item SelectedItem { get; set; }

        /// <summary>
        /// True once the user has cancelled the run of this signal.
        /// </summary>
        public bool IsCancellationRequested(Guid cancelSignal)
        {
            lock (cancelled)
            {
                return cancelled.Contains(cancelSignal);
            }
        }

        /// <summary>
        /// A run's news for the dialog, from any thread; a cancelled run's come too late and are
        /// dropped.
        /// </summary>
        public void SignalUpdate(Guid cancelSignal, string text)
        {
            if (!IsCancellationRequested(cancelSignal))
            {
                Text = text;
            }
        }

        /// <summary>
        /// The user's cancel: the signal's run counts as cancelled from now on, the service is told
        /// to stop the calls that carry it, and the dialog closes.
        /// </summary>
        public void Cancel()
        {
            var signal = CancelSignal;
            if (signal.HasValue)
            {
                lock (cancelled)
                {
                    cancelled.Add(signal.Value);
                }
                CancelSignal = null;
                System.Threading.Tasks.Task.Run(() => Global.CallAPI(x => { x.CancelCommand(signal.Value); return true; }, true));
            }
            IsClosed = true;
        }

        private void Set<T>(ref T field, T value, string alsoChanged = null, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            RaisePropertyChanging(propertyName);
            field = value;
            RaisePropertyChanged(propertyName);
            if (alsoChanged != null)
                RaisePropertyChanged(alsoChanged);
        }

        public class Item
        {
            public object Tag { get; set; }
        }
    }
}
