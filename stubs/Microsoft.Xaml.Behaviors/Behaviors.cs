// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package (not served here): Behavior<T>, BehaviorCollection
// and Interaction.GetBehaviors, with only what the program calls. Adding a behaviour to an element's
// collection attaches it to that element; removing it detaches it.
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : DependencyObject
    {
        internal DependencyObject Target { get; private set; }

        /// <summary>
        /// Unlike the library, which throws when a behaviour already attached to another object is
        /// attached again, this stub only overwrites Target and calls OnAttached.
        /// </summary>
        internal void Attach(DependencyObject target)
        {
            Target = target;
            OnAttached();
        }

        internal void Detach()
        {
            OnDetaching();
            Target = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)Target;
    }

    public sealed class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject owner;

        internal BehaviorCollection(DependencyObject owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(owner);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
