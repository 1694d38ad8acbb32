/*
 * Gives view models property-change events and a per-property store of validation messages that
 * bindings query through INotifyDataErrorInfo. Derived classes call AddError and RemoveError,
 * which update the shared dictionary under a lock and then raise ErrorsChanged outside it.
 * HasErrors and GetErrors read the same dictionary under that lock. Property notifications take
 * the caller's member name when none is given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// Base of the view models: change notifications, and validation errors per property that
    /// bindings read through INotifyDataErrorInfo.
    /// </summary>
    public abstract class BaseModel : INotifyPropertyChanged, INotifyPropertyChanging, INotifyDataErrorInfo
    {
        /// <summary>
        /// Keyed by property name. A key is present only while its list holds at least one message,
        /// since AddError always adds one and RemoveError drops the whole key.
        /// </summary>
        private readonly Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// The application's dispatcher, for work that must run on the UI thread.
        /// </summary>
        protected Dispatcher Dispatcher => Application.Current.Dispatcher;

        public bool HasErrors
        {
            get { lock (errors) return errors.Count > 0; }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            lock (errors)
            {
                // A null name is looked up as the empty string. A copy is returned, so enumerating
                // it does not see messages added later.
                return errors.TryGetValue(propertyName ?? string.Empty, out var list) ? list.ToArray() : new string[0];
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>
        /// The message is added to those the property already has; RemoveError drops them all.
        /// </summary>
        protected void AddError(string propertyName, string message)
        {
            lock (errors)
            {
                if (!errors.TryGetValue(propertyName, out var list))
                {
                    errors[propertyName] = list = new List<string>();
                }
                list.Add(message);
            }
            RaiseErrorsChanged(propertyName);
        }

        protected void RemoveError(string propertyName)
        {
            bool removed;
            lock (errors)
            {
                removed = errors.Remove(propertyName);
            }
            // ErrorsChanged is raised only when a key was actually removed, so clearing a property
            // that had no errors notifies nobody.
            if (removed)
            {
                RaiseErrorsChanged(propertyName);
            }
        }

        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
