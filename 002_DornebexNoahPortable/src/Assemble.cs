/*
 * Declares a generic interface for objects that raise an ObjectUpdated event, along with its
 * matching handler delegate.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

namespace Dornebex.Noah.Portable {
    public interface IObjectUpdated<T> {
        event ObjectUpdatedEventHandler<T> ObjectUpdated;
    }
    public delegate void ObjectUpdatedEventHandler<T>(object sender, ObjectUpdatedEventArgs<T> e);
}
