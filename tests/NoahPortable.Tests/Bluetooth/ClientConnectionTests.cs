/*
 * Exercises the Bluetooth Listener end to end through a Phone, which sends it blocks and reads its
 * replies. Each test builds a fresh Listener, hooks the events it needs (file requests, concept
 * lists, logs), then plays out a block exchange. A file transfer is a start block, acknowledged
 * chunks and an end block carrying an MD5 hash; its outcome arrives separately through
 * OnFileTransferComplete. Those outcomes are queued in a BlockingCollection and taken with a
 * timeout, and closed connections are polled until the listener's count reaches zero.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Dornebex.Velnelin.BluetoothServices;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Xunit;

namespace NoahPortable.Tests.Bluetooth
{
    public class ClientConnectionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own listener, and
        /// Dispose closes it.
        /// </summary>
        private readonly Listener listener = new Listener();
        private readonly BlockingCollection<ClientConnectionFileTransferCompleteEventArgs> completed = new BlockingCollection<ClientConnectionFileTransferCompleteEventArgs>();

        public ClientConnectionTests()
        {
            // The completion event may fire on a listener thread. Queuing it here lets the test
            // thread block in NextCompleted until it arrives.
            listener.OnFileTransferComplete += (sender, e) => completed.Add(e);
        }

        public void Dispose()
        {
            listener.Dispose();
        }

        /// <summary>
        /// Claims every file request. The name set here is returned to the phone in
        /// StartSendFileResultBlock.Name.
        /// </summary>
        private void AcceptFiles(string name)
        {
            listener.OnNewFileRequest += (sender, e) =>
            {
                e.Handled = true;
                e.Name = name;
            };
        }

        private ClientConnectionFileTransferCompleteEventArgs NextCompleted()
        {
            // TryTake waits up to 10 seconds. A transfer that never reports completion fails with
            // this message instead of hanging.
            Assert.True(completed.TryTake(out var e, 10000), "no transfer completed");
            return e;
        }

        /// <summary>
        /// Polls up to 100 times at 50 ms, about 5 seconds, for the listener to drop closed
        /// connections, then asserts that none remain.
        /// </summary>
        private void WaitNoConnection()
        {
            for (int i = 0; i < 100 && listener.ConnectionsCount > 0; i++)
            {
                Thread.Sleep(50);
            }
            Assert.Equal(0, listener.ConnectionsCount);
        }

        /// <summary>
        /// Gives the lowercase hex MD5, 32 characters, that the end block carries. The listener
        /// compares it with what it received.
        /// </summary>
        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(data).Select(x => x.ToString("x2")));
            }
        }

        /// <summary>
        /// Starts a transfer of data and sends its chunks, each acknowledged with its offset.
        /// </summary>
        private static StartSendFileResultBlock StartAndSendChunks(Phone phone, Guid id, byte[] data, int chunkSize = 3)
        {
            phone.Send(new StartSendFileBlock() { IdTask = id, Filename = "photo.jpg", Length = data.Length });
            var started = phone.Receive<StartSendFileResultBlock>();
            // With the default size, 8 bytes go as offsets 0, 3 and 6 in chunks of 3, 3 and 2
            // bytes.
            for (int offset = 0; offset < data.Length; offset += chunkSize)
            {
                phone.Send(new SendFileChunkBlock() { IdTask = id, Offset = offset, Data = data.Skip(offset).Take(chunkSize).ToArray() });
                var ack = phone.Receive<SendFileChunkResultBlock>();
                Assert.Equal(offset, ack.Offset);
                // A rejected transfer still acknowledges every chunk, but with Success false like
                // its start result.
                Assert.Equal(started.Success, ack.Success);
            }
            return started;
        }

        [Fact]
        public void ReceivesAFileUnderTheTaskIdAndAnswersTheNameTheRequestGave()
        {
            AcceptFiles("Accession A-1");
            var data = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            var id = Guid.NewGuid();
            using (var phone = new Phone(listener))
            {
                var started = StartAndSendChunks(phone, id, data);
                Assert.True(started.Success);
                Assert.Equal("Accession A-1", started.Name);

                phone.Send(new EndSendFileBlock() { IdTask = id, Hash = Md5(data) });
                Assert.True(phone.Receive<EndSendFileResultBlock>().Success);

                var e = NextCompleted();
                Assert.True(e.Success);
                Assert.Equal(id, e.ReceiveFileTask.Id);
                // The file is stored in the temp directory under the task id, keeping the
                // extension of the phone's file name ("photo.jpg" gives .jpg).
                Assert.Equal(Path.Combine(Path.GetTempPath(), id.ToString("N") + ".jpg"), e.Filename);
                Assert.Equal(data, File.ReadAllBytes(e.Filename));
                Assert.Equal("photo.jpg", e.ReceiveFileTask.StartSendFileBlock.Filename);
                File.Delete(e.Filename);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RejectsAFileThatTheRequestRejectsOrNoHandlerClaims(bool handled)
        {
            // true rejects through a handler; false leaves the request with no handler at all.
            // Both must fail the same way.
            if (handled)
            {
                listener.OnNewFileRequest += (sender, e) =>
                {
                    e.Handled = true;
                    e.RejectFile = true;
                };
            }
            var logTypes = new ConcurrentQueue<string>();
            listener.OnLog += (source, e) => logTypes.Enqueue(e.Type);
            var data = new byte[] { 1, 2, 3 };
            var id = Guid.NewGuid();
            using (var phone = new Phone(listener))
            {
                Assert.False(StartAndSendChunks(phone, id, data).Success);

                phone.Send(new EndSendFileBlock() { IdTask = id, Hash = Md5(data) });
                Assert.False(phone.Receive<EndSendFileResultBlock>().Success);

                var e = NextCompleted();
                Assert.False(e.Success);
                Assert.Null(e.Filename);
                // A rejection must take the normal failure path, not surface as an exception entry
                // in the log.
                Assert.DoesNotContain("Exception", logTypes);
            }
        }

        [Fact]
        public void ATransferWhoseHashDoesNotMatchFailsAndLeavesNoFile()
        {
            AcceptFiles("Trial T-1");
            var data = new byte[] { 9, 8, 7, 6 };
            var id = Guid.NewGuid();
            using (var phone = new Phone(listener))
            {
                StartAndSendChunks(phone, id, data);
                // Only the last byte differs from the sent data, so the hashes do not match.
                phone.Send(new EndSendFileBlock() { IdTask = id, Hash = Md5(new byte[] { 9, 8, 7, 5 }) });
                Assert.False(phone.Receive<EndSendFileResultBlock>().Success);

                Assert.False(NextCompleted().Success);
                var name = Path.Combine(Path.GetTempPath(), id.ToString("N") + ".jpg");
                Assert.False(File.Exists(name));
                // Neither the final name nor the same name with .tmp may be left behind.
                Assert.False(File.Exists(name + ".tmp"));
            }
        }

        [Fact]
        public void ATaskIdReceivedBeforeIsRejected()
        {
            AcceptFiles("Accession A-2");
            var finished = new ManualResetEventSlim();
            // The second handler only watches for the task's end. AcceptFiles' handler still sets
            // the name.
            listener.OnNewFileRequest += (sender, e) => e.ReceiveFileTask.OnFinish += t => finished.Set();
            var data = new byte[] { 1, 2 };
            var id = Guid.NewGuid();
            using (var phone = new Phone(listener))
            {
                StartAndSendChunks(phone, id, data);
                phone.Send(new EndSendFileBlock() { IdTask = id, Hash = Md5(data) });
                phone.Receive<EndSendFileResultBlock>();
                File.Delete(NextCompleted().Filename);
                // The finished task no longer takes blocks: the repeat meets the connection alone.
                Assert.True(finished.Wait(10000));

                // Reusing a finished task's id gets a failed start, and its chunks are
                // acknowledged as failed.
                Assert.False(StartAndSendChunks(phone, id, data).Success);
            }
        }

        [Fact]
        public void TheSendFileAllowedCheckIsAnsweredAndTheStatusIsPushed()
        {
            listener.OnCheckSendFileAllowed += (sender, e) =>
            {
                // Whatever the handler writes into e.Status is what the phone receives as the
                // answer to its check.
                e.Status.IsAllowed = true;
                e.Status.Label = "Accession A-3";
                e.Status.FilenamePattern = "A-3_*.jpg";
            };
            using (var phone = new Phone(listener))
            {
                phone.Send(new CheckSendFileAllowedBlock());
                var status = phone.Receive<SendFileAllowedStatusBlock>();
                Assert.True(status.IsAllowed);
                Assert.Equal("Accession A-3", status.Label);
                Assert.Equal("A-3_*.jpg", status.FilenamePattern);

                // A status can also be pushed unasked. A FilenamePattern left unset arrives as
                // null.
                listener.SendFileAllowedStatusBlock(new SendFileAllowedStatusBlock() { IsAllowed = false, Label = "none" });
                var pushed = phone.Receive<SendFileAllowedStatusBlock>();
                Assert.False(pushed.IsAllowed);
                Assert.Equal("none", pushed.Label);
                Assert.Null(pushed.FilenamePattern);
            }
        }

        [Fact]
        public void ListAndSelectConceptsReachTheListenerLastHandlerFirst()
        {
            var selected = new BlockingCollection<Guid?>();
            var earlierHandlerCalled = false;
            // Registered first, so it should run last. The later handler sets Handled, and the
            // assertion below shows this one is then never called.
            listener.OnListConcepts += (sender, e) => earlierHandlerCalled = true;
            listener.OnListConcepts += (sender, e) =>
            {
                e.Handled = true;
                // The reply goes through the connection passed as sender, not through the
                // listener.
                sender.EnqueueSend(new ListConceptsResultBlock()
                {
                    Name = "Trials",
                    Items = new System.Collections.Generic.List<ListConceptsItem>() { new ListConceptsItem() { Id = Guid.NewGuid(), Name = "T-1", AllowUploadFiles = true } }
                });
            };
            listener.OnSelectConcept += (sender, e) => selected.Add(e.Id);
            using (var phone = new Phone(listener))
            {
                phone.Send(new ListConceptsBlock());
                var list = phone.Receive<ListConceptsResultBlock>();
                Assert.Equal("Trials", list.Name);
                Assert.Null(list.IdSelected);
                Assert.Equal("T-1", Assert.Single(list.Items).Name);
                Assert.False(earlierHandlerCalled);

                var id = list.Items[0].Id;
                phone.Send(new SelectConceptBlock() { Id = id });
                // A null id is passed through as is. The two selections must arrive in the order
                // sent.
                phone.Send(new SelectConceptBlock() { Id = null });
                Assert.True(selected.TryTake(out var first, 10000));
                Assert.Equal(id, first);
                Assert.True(selected.TryTake(out var second, 10000));
                Assert.Null(second);
            }
        }

        [Fact]
        public void APingIsAnsweredWithItsIdAndTimestamp()
        {
            // The phone's culture counts the years of another era.
            var culture = CultureInfo.CurrentCulture;
            // The Thai Buddhist calendar numbers years 543 ahead of the Gregorian one. A timestamp
            // written or read with the current culture would come back shifted, and the equality
            // check below would fail.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try
            {
                using (var phone = new Phone(listener))
                {
                    var ping = new PingBlock() { Id = Guid.NewGuid(), IsResponse = false, Timestamp = new DateTime(2026, 12, 13, 10, 11, 12, 345) };
                    phone.Send(ping);
                    var pong = phone.Receive<PingBlock>();
                    Assert.True(pong.IsResponse);
                    Assert.Equal(ping.Id, pong.Id);
                    Assert.Equal(ping.Timestamp, pong.Timestamp);
                }
            }
            finally
            {
                // The culture is restored even when an assertion fails, since it is process-wide
                // state that other tests see.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void APingLeftUnansweredEndsTheConnection()
        {
            using (var phone = new Phone(listener, c =>
            {
                // Short ping intervals make the unanswered-ping timeout happen within the test's
                // waits.
                c.PingTask.Frequency = 100;
                c.PingTask.Timeout = 300;
            }))
            {
                // The connection is registered by the time the Phone is built. It must then close
                // on its own and leave the listener.
                Assert.Equal(1, listener.ConnectionsCount);
                Assert.True(phone.WaitClosed());
                WaitNoConnection();
            }
        }

        [Fact]
        public void AnAbortFromThePhoneEndsOnlyItsOwnTransfer()
        {
            AcceptFiles("Accession A-4");
            var data = new byte[] { 1, 2, 3, 4 };
            var aborted = Guid.NewGuid();
            var kept = Guid.NewGuid();
            using (var phone = new Phone(listener))
            {
                // The kept transfer uses 2-byte chunks (offsets 0 and 2) and the aborted one
                // 3-byte chunks (0 and 3). Both are left open before the abort.
                StartAndSendChunks(phone, kept, data, 2);
                StartAndSendChunks(phone, aborted, data);

                phone.Send(new AbortTaskBlock() { IdTask = aborted });
                // The first completion must be the aborted task. The kept one completes only after
                // its end block below.
                var e = NextCompleted();
                Assert.Equal(aborted, e.ReceiveFileTask.Id);
                Assert.False(e.Success);
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), aborted.ToString("N") + ".jpg.tmp")));

                phone.Send(new EndSendFileBlock() { IdTask = kept, Hash = Md5(data) });
                Assert.True(phone.Receive<EndSendFileResultBlock>().Success);
                var done = NextCompleted();
                Assert.Equal(kept, done.ReceiveFileTask.Id);
                Assert.True(done.Success);
                File.Delete(done.Filename);
            }
        }

        [Fact]
        public void AnInactiveTransferIsAbortedTowardsThePhone()
        {
            AcceptFiles("Accession A-5");
            var id = Guid.NewGuid();
            // Only an inactivity timeout is set. The transfer below never sends its end block, so
            // the listener aborts it on its own.
            using (var phone = new Phone(listener, c => c.InactivityTimeout = 300))
            {
                StartAndSendChunks(phone, id, new byte[] { 1, 2, 3, 4 });

                Assert.Equal(id, phone.Receive<AbortTaskBlock>().IdTask);
                var e = NextCompleted();
                Assert.Equal(id, e.ReceiveFileTask.Id);
                Assert.False(e.Success);
                // The task records that it was aborted, as well as reporting failure.
                Assert.True(e.ReceiveFileTask.IsAborted);
            }
        }

        [Fact]
        public void ABlockTypeThatDoesNotExistEndsTheConnection()
        {
            using (var phone = new Phone(listener))
            {
                // 99 matches no block type. The listener closes the connection instead of skipping
                // the block.
                phone.SendRaw(99);
                Assert.True(phone.WaitClosed());
                WaitNoConnection();
            }
        }
    }
}
