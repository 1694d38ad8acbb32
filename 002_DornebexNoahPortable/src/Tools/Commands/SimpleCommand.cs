using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Dornebex.Noah.Portable.Tools.Commands
{
    /// <summary>
    /// A command made of two delegates. CanExecuteChanged is raised again by hand
    /// (RaiseCanExecuteChanged) or whenever a property the command depends on changes, on the
    /// UI thread whichever thread changed it: a control re-queries CanExecute in the handler.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        private readonly Func<object, bool> canExecute;
        private readonly Action<object> execute;
        private readonly List<Action> dependencies = new List<Action>();

        public event EventHandler CanExecuteChanged;

        public SimpleCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            this.canExecute = canExecute;
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            Global.Action(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        public void AddPropertyDependency(string property, INotifyPropertyChanged source)
        {
            AddPath(source, property);
        }

        /// <summary>
        /// A path: the command follows source.property, and subProperty of whatever object that
        /// property holds at the time.
        /// </summary>
        public void AddPropertyDependency(string property, string subProperty, INotifyPropertyChanged source)
        {
            AddPath(source, property, subProperty);
        }

        public void AddPropertyDependency(string property, string subProperty, string subSubProperty, INotifyPropertyChanged source)
        {
            AddPath(source, property, subProperty, subSubProperty);
        }

        public void ClearDependencies()
        {
            lock (dependencies)
            {
                dependencies.ForEach(unhook => unhook());
                dependencies.Clear();
            }
        }

        private void AddPath(INotifyPropertyChanged source, params string[] path)
        {
            lock (dependencies)
            {
                dependencies.Add(Watch(source, path, 0));
            }
        }

        /// <summary>
        /// Follows path[index] on source and the rest of the path on its current value, which is
        /// watched afresh each time it changes. Returns what undoes it.
        /// </summary>
        private Action Watch(object source, string[] path, int index)
        {
            if (index == path.Length || !(source is INotifyPropertyChanged notifier))
            {
                return () => { };
            }

            Action unhookRest = Watch(ValueOf(source, path[index]), path, index + 1);
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == path[index])
                {
                    unhookRest();
                    unhookRest = Watch(ValueOf(source, path[index]), path, index + 1);
                    RaiseCanExecuteChanged();
                }
            };
            notifier.PropertyChanged += handler;
            return () =>
            {
                notifier.PropertyChanged -= handler;
                unhookRest();
            };
        }

        private static object ValueOf(object source, string property)
        {
            return source.GetType().GetProperty(property)?.GetValue(source);
        }
    }
}
