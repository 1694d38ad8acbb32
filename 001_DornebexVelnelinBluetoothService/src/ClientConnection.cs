/*
 * Serves one client over its stream, with one thread per job. The read thread turns each tag byte
 * into a block and queues it. The process thread hands each block to the ping task, to a running
 * transfer task, or to the event handlers, and replies go through the send queue to the send
 * thread. The running-task list and the send queue are shared across threads under their own
 * locks. Handlers should be attached before Start, and Dispose may be reached from any of these
 * threads but runs only once.
 */
using InTheHand.Net.Sockets;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Dornebex.Velnelin.BluetoothServices.Protocol;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// One connected client. A read thread takes each block off the stream, a process thread
    /// handles them in order, a send thread writes the send queue, and a timer runs the ping and
    /// the running tasks' maintenance. All the work runs on the client's stream alone.
    /// </summary>
    public class ClientConnection : ILog, IDisposable
    {
        /// <summary>
        /// Both the timer's first delay and its period, so ping and task timeouts are checked about
        /// four times a second (1000 / 250).
        /// </summary>
        private const int MaintenanceInterval = 250;

        /// <summary>
        /// Holds the task ids already seen, which StartReceiveFile consults before accepting a
        /// transfer.
        /// </summary>
        private readonly Listener owner;
        /// <summary>
        /// Null when the connection was built from a bare stream; Dispose then closes only the
        /// stream.
        /// </summary>
        private readonly BluetoothClient client;
        private readonly Stream stream;

        /// <summary>
        /// A linked list so EnqueueSendNow can put a block in front. It is also the monitor that
        /// the send thread waits on and that Enqueue and Dispose pulse.
        /// </summary>
        private readonly LinkedList<SendBlockItem> sendQueue = new LinkedList<SendBlockItem>();
        /// <summary>
        /// Filled only by the read thread and drained only by the process thread; CompleteAdding in
        /// Dispose lets the draining loop end.
        /// </summary>
        private readonly BlockingCollection<IncomingBlockItem> incomingQueue = new BlockingCollection<IncomingBlockItem>();
        /// <summary>
        /// Guarded by a lock on itself. Loops go over the copy from ListRunningTasks, since a
        /// finishing task removes itself while the loop may still run.
        /// </summary>
        private readonly List<RunningTask> runningTasks = new List<RunningTask>();

        /// <summary>
        /// Kept so Dispose can wait for the queued blocks to be written.
        /// </summary>
        private Thread sendThread;
        private Timer maintenanceTimer;
        /// <summary>
        /// Taken with TryEnter, so a tick that overlaps a slow earlier tick is skipped instead of
        /// piling up.
        /// </summary>
        private readonly object maintenanceLock = new object();

        /// <summary>
        /// Volatile because every thread reads it without a lock; it is set once, inside the
        /// send-queue lock.
        /// </summary>
        private volatile bool isClosing = false;
        /// <summary>
        /// An int for Interlocked.Exchange: 0 until the first Dispose, then 1.
        /// </summary>
        private int isDisposed = 0;

        public string RemoteMachineName { get; private set; }

        /// <summary>
        /// Milliseconds a running task may go without a block before it is aborted.
        /// </summary>
        public int InactivityTimeout { get; set; } = 30000;

        /// <summary>
        /// Created with the connection; its timeout disposes the connection.
        /// </summary>
        public PingTask PingTask { get; private set; }

        public event LogEventHandler OnLog;
        public event ClientConnectionDisposedEventHandler OnDisposed;
        public event ClientConnectionNewFileRequestEventHandler OnNewFileRequest;
        public event ClientConnectionFileTransferCompleteEventHandler OnFileTransferComplete;
        public event CheckSendFileAllowedEventHandler OnCheckSendFileAllowed;
        public event ListConceptsEventHandler OnListConcepts;
        public event SelectConceptEventHandler OnSelectConcept;

        /// <summary>
        /// GetStream runs before client is stored, so the chained constructor sees only the stream.
        /// </summary>
        public ClientConnection(Listener owner, BluetoothClient client)
            : this(owner, client.GetStream(), client.RemoteMachineName)
        {
            this.client = client;
        }

        /// <summary>
        /// Leaves client null, so only the stream is ever closed.
        /// </summary>
        internal ClientConnection(Listener owner, Stream stream, string remoteMachineName)
        {
            this.owner = owner;
            this.stream = stream;
            RemoteMachineName = remoteMachineName;

            PingTask = new PingTask(this);
            PingTask.OnLog += Child_OnLog;
            PingTask.OnPingTimeout += PingTask_OnPingTimeout;
        }

        /// <summary>
        /// Blocks may be processed as soon as the threads start, so events raised before a handler
        /// is attached are missed.
        /// </summary>
        public void Start()
        {
            StartThread(ReadThreadProcess, "read");
            StartThread(ProcessThreadProcess, "process");
            sendThread = StartThread(SendThreadProcess, "send");
            maintenanceTimer = new Timer(DoMaintenance, null, MaintenanceInterval, MaintenanceInterval);
        }

        /// <summary>
        /// Background threads do not keep the process alive. The name joins the class name, the
        /// role and the remote machine name.
        /// </summary>
        private Thread StartThread(ThreadStart start, string name)
        {
            var thread = new Thread(start);
            thread.Name = GetType().Name + " " + name + " " + RemoteMachineName;
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// A tag byte that no block has, or a block that cannot be read, ends the connection:
        /// blocks carry no length, so the stream cannot be read on past it.
        /// </summary>
        private void ReadThreadProcess()
        {
            // A failing read, including the one caused by Dispose closing the stream, ends the
            // loop. It is logged only when the connection is not already closing.
            try
            {
                while (!isClosing)
                {
                    // ReadByte gives -1 at the end of the stream, otherwise 0 to 255.
                    int tag = stream.ReadByte();
                    if (tag < 0)
                    {
                        RaiseOnLog(new LogEventArgs(GetType().Name, "Info", "End of stream: {0}", RemoteMachineName));
                        break;
                    }

                    // Any byte casts to BlockType, and values CreateBlock does not list come back
                    // null.
                    IBlock block = CreateBlock((BlockType)tag);
                    if (block == null)
                    {
                        RaiseOnLog(new LogEventArgs(GetType().Name, "Error", "Unknown block type: {0}", tag));
                        break;
                    }

                    // The tag is handed back through TaggedStream because the block's Read expects
                    // to see it first.
                    block.Read(new TaggedStream(stream, (byte)tag));
                    // After CompleteAdding, Add throws InvalidOperationException, which the catch
                    // below takes.
                    incomingQueue.Add(new IncomingBlockItem() { Block = block });
                }
            }
            catch (Exception ex)
            {
                if (!isClosing)
                {
                    RaiseOnLog(new LogEventArgs(GetType().Name, "Exception", ex.Message));
                }
            }

            // Every way out of the loop ends the whole connection. Calling Dispose again does
            // nothing.
            Dispose();
        }

        private static IBlock CreateBlock(BlockType type)
        {
            switch (type)
            {
                case BlockType.StartSendFile: return new StartSendFileBlock();
                case BlockType.StartSendFileResult: return new StartSendFileResultBlock();
                case BlockType.SendFileChunk: return new SendFileChunkBlock();
                case BlockType.SendFileChunkResult: return new SendFileChunkResultBlock();
                case BlockType.EndSendFile: return new EndSendFileBlock();
                case BlockType.EndSendFileResult: return new EndSendFileResultBlock();
                case BlockType.Abort: return new AbortTaskBlock();
                case BlockType.Ping: return new PingBlock();
                case BlockType.CheckSendFileAllowed: return new CheckSendFileAllowedBlock();
                case BlockType.SendFileAllowedStatus: return new SendFileAllowedStatusBlock();
                case BlockType.ListConcepts: return new ListConceptsBlock();
                case BlockType.ListConceptsResult: return new ListConceptsResultBlock();
                case BlockType.SelectConcept: return new SelectConceptBlock();
                case BlockType.RestoreListConceptsResult: return new RestoreListConceptsResultBlock();
                default: return null;
            }
        }

        /// <summary>
        /// Blocks until a block arrives, and ends once adding is complete and the queue is empty.
        /// Blocks are handled strictly in arrival order.
        /// </summary>
        private void ProcessThreadProcess()
        {
            foreach (var item in incomingQueue.GetConsumingEnumerable())
            {
                try
                {
                    // If ProcessBlock throws, the after event is skipped and the exception is
                    // logged. The loop then goes on with the next block.
                    item.RaiseOnBeforeProcessBlock();
                    ProcessBlock(item.Block);
                    item.RaiseOnAfterProcessBlock();
                }
                catch (Exception ex)
                {
                    RaiseOnLog(new LogEventArgs(GetType().Name, "Exception", ex.Message));
                }
            }
        }

        /// <summary>
        /// Tests run in this order, so a block that matched more than one type would take the first
        /// branch.
        /// </summary>
        private void ProcessBlock(IBlock block)
        {
            if (block is PingBlock pingBlock)
            {
                PingTask.ProcessBlock(pingBlock);
            }
            else if (block is ITaskBlock taskBlock)
            {
                ProcessTaskBlock(taskBlock);
            }
            else if (block is CheckSendFileAllowedBlock)
            {
                // Status starts as an empty status block, so a reply is sent even when no handler
                // is attached. A handler that sets Status to null sends nothing.
                var e = new CheckSendFileAllowedEventArgs() { Status = new SendFileAllowedStatusBlock() };
                OnCheckSendFileAllowed?.Invoke(this, e);
                EnqueueSend(e.Status);
            }
            else if (block is ListConceptsBlock)
            {
                // Nothing is sent back here, and Handled is not read; any answer comes from the
                // handler.
                OnListConcepts?.Invoke(this, new ListConceptsEventArgs());
            }
            else if (block is SelectConceptBlock selectConceptBlock)
            {
                OnSelectConcept?.Invoke(this, new SelectConceptEventArgs() { Id = selectConceptBlock.Id });
            }
            else
            {
                RaiseOnLog(new LogEventArgs(GetType().Name, "Warn", "Unexpected block: {0}", block.GetType().Name));
            }
        }

        /// <summary>
        /// A block goes to the first running task that takes it; a StartSendFile that none takes
        /// starts a new transfer.
        /// </summary>
        private void ProcessTaskBlock(ITaskBlock block)
        {
            // The copy is taken once, so a task added during this loop is not asked.
            foreach (var task in ListRunningTasks())
            {
                if (task.ProcessBlock(block))
                {
                    return;
                }
            }

            // Only an unclaimed StartSendFile starts a task; any other unclaimed task block is
            // only logged.
            if (block is StartSendFileBlock startSendFileBlock)
            {
                StartReceiveFile(startSendFileBlock);
            }
            else
            {
                RaiseOnLog(new LogEventArgs(GetType().Name, "Warn", "No running task {0} for {1}", block.IdTask, block.GetType().Name));
            }
        }

        /// <summary>
        /// The file is rejected when no handler claims the request, when the handler rejects it,
        /// or when its task id has been received before.
        /// </summary>
        private void StartReceiveFile(StartSendFileBlock block)
        {
            var task = new ReceiveFileTask(this)
            {
                Id = block.IdTask,
                StartSendFileBlock = block
            };

            task.OnLog += Child_OnLog;
            task.OnFinish += RunningTask_OnFinish;

            var newFileRequest = new ClientConnectionNewFileRequestEventArgs() { ReceiveFileTask = task };
            // A repeated id skips the event, so handlers never see that request.
            bool isRepeated = owner.CheckRunningTaskId(block.IdTask);
            if (!isRepeated)
            {
                owner.AddRunningTaskId(block.IdTask);
                OnNewFileRequest?.Invoke(this, newFileRequest);
            }

            // A fresh request whose handler sets Handled and leaves RejectFile false is accepted.
            // With no handler Handled stays false, so it is rejected; a repeated id is rejected in
            // any case.
            task.RejectFile = isRepeated || !newFileRequest.Handled || newFileRequest.RejectFile;
            // Stays null when no handler sets it.
            task.Name = newFileRequest.Name;

            // The task is listed before it gets its start block, so later blocks for its id find
            // it, and an immediate finish finds it to remove.
            lock (runningTasks)
            {
                runningTasks.Add(task);
            }

            task.ProcessBlock(block);
        }

        /// <summary>
        /// Unsubscribing drops the connection's handlers from the task so it can be collected.
        /// </summary>
        private void RunningTask_OnFinish(RunningTask sender)
        {
            sender.OnLog -= Child_OnLog;
            sender.OnFinish -= RunningTask_OnFinish;
            lock (runningTasks)
            {
                runningTasks.Remove(sender);
            }
        }

        private List<RunningTask> ListRunningTasks()
        {
            lock (runningTasks)
            {
                return new List<RunningTask>(runningTasks);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, apart from the process thread.
        /// </summary>
        private void DoMaintenance(object state)
        {
            // Skipped while closing or while an earlier tick still holds the lock.
            if (isClosing || !Monitor.TryEnter(maintenanceLock))
            {
                return;
            }

            try
            {
                // The ping check runs first; its timeout can dispose the connection in the middle
                // of this tick.
                PingTask.DoMaintenance();

                foreach (var task in ListRunningTasks())
                {
                    task.DoMaintenance();
                }
            }
            catch (Exception ex)
            {
                RaiseOnLog(new LogEventArgs(GetType().Name, "Exception", ex.Message));
            }
            finally
            {
                Monitor.Exit(maintenanceLock);
            }
        }

        /// <summary>
        /// A ping timeout is handled like a lost stream.
        /// </summary>
        private void PingTask_OnPingTimeout()
        {
            RaiseOnLog(new LogEventArgs(GetType().Name, "Warn", "Ping timeout, closing: {0}", RemoteMachineName));
            Dispose();
        }

        /// <summary>
        /// Appends behind every block already queued.
        /// </summary>
        public void EnqueueSend(IBlock block, SendBlockItemOnAfterSendEventHandler onAfterSend = null)
        {
            Enqueue(block, onAfterSend, false);
        }

        /// <summary>
        /// Puts the block at the front of the queue, before every block waiting to be sent.
        /// </summary>
        public void EnqueueSendNow(IBlock block, SendBlockItemOnAfterSendEventHandler onAfterSend = null)
        {
            Enqueue(block, onAfterSend, true);
        }

        /// <summary>
        /// A null block (a status that was never set) is not sent.
        /// </summary>
        private void Enqueue(IBlock block, SendBlockItemOnAfterSendEventHandler onAfterSend, bool now)
        {
            if (block == null)
            {
                return;
            }

            var item = new SendBlockItem() { Block = block };
            if (onAfterSend != null)
            {
                item.OnAfterSendBlock += onAfterSend;
            }

            lock (sendQueue)
            {
                if (now)
                {
                    sendQueue.AddFirst(item);
                }
                else
                {
                    sendQueue.AddLast(item);
                }
                // Only the send thread waits on this monitor, so a single Pulse is enough.
                Monitor.Pulse(sendQueue);
            }
        }

        /// <summary>
        /// Each block is written whole in one write. Once closing, what is queued is still sent.
        /// </summary>
        private void SendThreadProcess()
        {
            try
            {
                while (true)
                {
                    SendBlockItem item;
                    lock (sendQueue)
                    {
                        // Looping on the condition guards against waking with nothing to do.
                        // Closing ends the wait even when the queue is empty.
                        while (sendQueue.Count == 0 && !isClosing)
                        {
                            Monitor.Wait(sendQueue);
                        }
                        // Reached only while closing, once the queue has been emptied.
                        if (sendQueue.Count == 0)
                        {
                            break;
                        }
                        // The block is taken under the lock but written outside it, so callers of
                        // Enqueue do not wait on the stream.
                        item = sendQueue.First.Value;
                        sendQueue.RemoveFirst();
                    }

                    item.RaiseOnBeforeSendBlock();
                    using (var buffer = new MemoryStream())
                    {
                        item.Block.Write(buffer);
                        buffer.WriteTo(stream);
                    }
                    // Flushed after every block, so a reply is not held back waiting for later
                    // ones.
                    stream.Flush();
                    item.RaiseOnAfterSendBlock();
                }
            }
            catch (Exception ex)
            {
                if (!isClosing)
                {
                    RaiseOnLog(new LogEventArgs(GetType().Name, "Exception", ex.Message));
                }
            }

            Dispose();
        }

        /// <summary>
        /// Lets the transfer tasks raise the connection's event, with the connection as sender.
        /// </summary>
        internal void RaiseOnFileTransferComplete(ClientConnectionFileTransferCompleteEventArgs fileTransferComplete)
        {
            OnFileTransferComplete?.Invoke(this, fileTransferComplete);
        }

        /// <summary>
        /// A child's log keeps the child as its source.
        /// </summary>
        private void Child_OnLog(ILog source, LogEventArgs e)
        {
            OnLog?.Invoke(source, e);
        }

        private void RaiseOnLog(LogEventArgs e)
        {
            OnLog?.Invoke(this, e);
        }

        /// <summary>
        /// Aborts the running tasks, lets the send thread write what is queued (their abort
        /// blocks among it), then closes the stream and the client.
        /// </summary>
        public void Dispose()
        {
            // Only the first caller, on any thread, goes past this point.
            if (Interlocked.Exchange(ref isDisposed, 1) != 0)
            {
                return;
            }

            // Stops new ticks; a tick already running still sees isClosing and is not stopped.
            maintenanceTimer?.Dispose();

            foreach (var task in ListRunningTasks())
            {
                task.Abort(AbortMode.AbortedLocalManual);
            }

            lock (sendQueue)
            {
                // Set under the queue lock so the send thread cannot miss it between its check and
                // its wait. PulseAll then wakes it to drain the queue and exit.
                isClosing = true;
                Monitor.PulseAll(sendQueue);
            }
            // The send thread may itself be disposing, and cannot join itself. The wait is at most
            // one second, after which the stream is closed anyway.
            if (sendThread != null && sendThread != Thread.CurrentThread)
            {
                sendThread.Join(1000);
            }

            // Lets the process thread finish the blocks already queued and end.
            incomingQueue.CompleteAdding();
            // Closing the stream makes a pending read fail, which ends the read thread. Its
            // exception is not logged because isClosing is already true.
            stream.Close();
            client?.Close();

            // Raised last, after the stream and client are closed.
            OnDisposed?.Invoke(this);
        }

        /// <summary>
        /// Hands back the tag byte that the read loop took off the stream, then reads on from
        /// the stream, so that each block's Read sees the whole block.
        /// </summary>
        internal class TaggedStream : Stream
        {
            private readonly Stream stream;
            /// <summary>
            /// An int so that -1 marks the tag as already given.
            /// </summary>
            private int tag;

            public TaggedStream(Stream stream, byte tag)
            {
                this.stream = stream;
                this.tag = tag;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                // A zero-length read passes through, so the tag is not spent on it.
                if (tag < 0 || count == 0)
                {
                    return stream.Read(buffer, offset, count);
                }
                // Only the tag byte is returned by this call; Stream.Read may return fewer bytes
                // than asked, so callers read again for the rest.
                buffer[offset] = (byte)tag;
                tag = -1;
                return 1;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
