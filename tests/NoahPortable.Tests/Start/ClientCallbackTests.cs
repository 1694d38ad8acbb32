/*
 * Checks that ClientCallback hands each of the service's calls on to the listeners registered
 * through StaticEventNotifications, and that for a cache invalidation it first drops the matching
 * Global.Cache entries. Listeners record what they receive in concurrent queues or
 * TaskCompletionSources. The assertions read those with a timeout wherever delivery may happen on
 * the thread pool.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.Start
{
    /// <summary>
    /// The service's calls to the client, handed on to the program's notifications.
    /// </summary>
    [Collection("Global")]
    public class ClientCallbackTests
    {
        private readonly ClientCallback callback = new ClientCallback();

        public ClientCallbackTests()
        {
            Global.ThreadPool.Start("Tests");
        }

        [Fact]
        public void AnInvalidationDropsTheEntriesThatDependOnItBeforeListenersHear()
        {
            var dependency = Guid.NewGuid().ToString("N");
            // A depends on the invalidated key and B on a different one, so only A should go.
            Global.Cache.Add("A." + dependency, "a", dependency);
            Global.Cache.Add("B." + dependency, "b", "other" + dependency);
            var expired = new ConcurrentQueue<string>();
            Global.Cache.AddExpiration("A." + dependency, (key, value) => expired.Enqueue(key));

            var heard = new TaskCompletionSource<object>();
            // Reads A's entry at the moment the listener is notified. A null there shows the entry
            // was removed before listeners were told.
            StaticEventNotifications.CacheInvalidatedNotifier listener = (key, data) => heard.TrySetResult(Global.Cache["A." + dependency]);
            StaticEventNotifications.AddCacheInvalidated(new[] { dependency }, listener);
            Thread.Sleep(200); // the listener is registered on the thread pool

            callback.InvalidateCacheDependencies(new[] { dependency });

            Assert.True(heard.Task.Wait(5000));
            Assert.Null(heard.Task.Result);
            Assert.Null(Global.Cache["A." + dependency]);
            Assert.Equal("b", Global.Cache["B." + dependency]);
            // The expiration callback ran once, for A alone.
            Assert.Equal(new[] { "A." + dependency }, expired);
            // Keeps the listener reachable until the assertions are done.
            GC.KeepAlive(listener);
        }

        [Fact]
        public void ProgressAndStreamedBuffersReachTheirListenersAndAListenersErrorStaysHere()
        {
            var progress = new TaskCompletionSource<ProgressChangedNotifier>();
            StaticEventNotifications.ProgressChangedHandler onProgress = p => progress.TrySetResult(p);
            StaticEventNotifications.AddProgressChanged(onProgress);
            var buffers = new ConcurrentQueue<Tuple<string, long, byte[]>>();
            StaticEventNotifications.ReceiveBufferStreamHandler onBuffer = (name, offset, data) => buffers.Enqueue(Tuple.Create(name, offset, data));
            StaticEventNotifications.AddReceiveBufferStream(onBuffer);
            try
            {
                var notifier = new ProgressChangedNotifier();
                callback.ProgressChanged(notifier);
                Assert.True(progress.Task.Wait(5000));
                Assert.Same(notifier, progress.Task.Result);

                callback.ReceiveBufferStream("bin/x.dll", 65536, new byte[] { 1, 2 });
                // Dequeued at once with no wait, so the buffer reached its listener before
                // ReceiveBufferStream returned.
                Assert.True(buffers.TryDequeue(out var buffer));
                Assert.Equal(Tuple.Create("bin/x.dll", 65536L), Tuple.Create(buffer.Item1, buffer.Item2));
                Assert.Equal(new byte[] { 1, 2 }, buffer.Item3);

                StaticEventNotifications.ReceiveBufferStreamHandler failing = (name, offset, data) => throw new InvalidOperationException();
                StaticEventNotifications.AddReceiveBufferStream(failing);
                // A listener that throws does not make the callback throw.
                Assert.Null(Record.Exception(() => callback.ReceiveBufferStream("bin/x.dll", 0, new byte[0])));
                StaticEventNotifications.RemoveReceiveBufferStream(failing);
            }
            finally
            {
                // The registrations are static, so they are removed even when an assertion fails,
                // keeping them away from the other tests.
                StaticEventNotifications.RemoveProgressChanged(onProgress);
                StaticEventNotifications.RemoveReceiveBufferStream(onBuffer);
            }
        }
    }
}
