/*
 * Advertises a Bluetooth service under a fixed GUID, accepts incoming clients on a background
 * thread and wraps each one in a ClientConnection. Each connection's log, file-transfer,
 * send-permission and concept events are relayed to the Listener's own public events, and four of
 * these relays let the most recently subscribed handler answer first. Outgoing blocks are
 * broadcast to every live connection. The clientsConnected list, guarded by its own lock, is
 * shared by the accept thread, the disposal callbacks and the broadcasts. Start must be called
 * before any connection is accepted, and Dispose ends the accept loop and closes every connection.
 */
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Dornebex.Velnelin.BluetoothServices.Protocol;

namespace Dornebex.Velnelin.BluetoothServices
{
    public class Listener: ILog, IDisposable
    {
        /// <summary>
        /// Created in Start before the accept thread is launched and read by that thread on every
        /// pass, so a later Start call gives the existing thread a fresh listener.
        /// </summary>
        private BluetoothListener bluetoothListener;
        /// <summary>
        /// Live connections; the list is also the lock object for every read or change of it and
        /// for broadcasts, so a client is never added or removed while Send iterates.
        /// </summary>
        private readonly List<ClientConnection> clientsConnected = new List<ClientConnection>();
        /// <summary>
        /// Ids recorded by AddRunningTaskId and queried by CheckRunningTaskId; nothing in this
        /// class removes an entry, so an id stays known for the Listener's lifetime.
        /// </summary>
        private readonly HashSet<Guid> allRunningTasks = new HashSet<Guid>();

        private readonly List<RunningTask> runningTasks = new List<RunningTask>();

        /// <summary>
        /// Service GUID the BluetoothListener is created with; a client has to ask for this same
        /// service id to reach the listener.
        /// </summary>
        public static readonly Guid MyService = new Guid("ed391e7a-e203-43c9-8dc2-c96ca109ad5d");

        public event LogEventHandler OnLog;

        public event ClientConnectionNewFileRequestEventHandler OnNewFileRequest;
        public event ClientConnectionFileTransferCompleteEventHandler OnFileTransferComplete;

        public event CheckSendFileAllowedEventHandler OnCheckSendFileAllowed;

        public event ListConceptsEventHandler OnListConcepts;
        public event SelectConceptEventHandler OnSelectConcept;

        public bool IsBluetoothAvailable
        {
            get { return isBluetoothAvailable; }
        }

        private Thread acceptConnectionThread;
        /// <summary>
        /// Set by Dispose and read by the accept thread; volatile so the loop sees the change
        /// without taking a lock.
        /// </summary>
        private volatile bool isClosing = false;
        private bool isBluetoothAvailable;

        /// <summary>
        /// Last block passed to SendFileAllowedStatusBlock; null until that method is first called.
        /// </summary>
        public SendFileAllowedStatusBlock LastSendFileAllowedStatusBlock { get; private set; }

        /// <summary>
        /// Only probes for a default radio. Any exception from the Bluetooth stack counts as no
        /// radio, and nothing is started until Start runs.
        /// </summary>
        public Listener()
        {
            try
            {
                isBluetoothAvailable = (BluetoothRadio.Default != null);
            }
            catch
            {
                isBluetoothAvailable = false;
            }
        }

        /// <summary>
        /// Makes the radio discoverable, starts listening on MyService and launches the accept
        /// thread on the first call only. Failures are logged and leave IsBluetoothAvailable false
        /// instead of propagating, so callers read that property to learn whether Start worked.
        /// </summary>
        public void Start()
        {
            try
            {
                if (BluetoothRadio.Default != null)
                {
                    isBluetoothAvailable = true;

                    BluetoothRadio.Default.Mode = RadioMode.Discoverable;

                    OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Info", "Starting listener..."));

                    bluetoothListener = new BluetoothListener(MyService);
                    bluetoothListener.Start();

                    if (acceptConnectionThread == null)
                    {
                        // A background thread does not keep the process alive; below-normal
                        // priority suits a loop that mostly sleeps between polls.
                        acceptConnectionThread = new Thread(AcceptConnectionThreadProcess);
                        acceptConnectionThread.IsBackground = true;
                        acceptConnectionThread.Priority = ThreadPriority.BelowNormal;

                        acceptConnectionThread.Start();
                    }
                }
                else
                {
                    isBluetoothAvailable = false;
                }
            }
            catch (Exception ex)
            {
                OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Exception", ex.Message));
                isBluetoothAvailable = false;
            }
        }

        /// <summary>
        /// Polls Pending every 100 ms instead of blocking in Accept, so isClosing is rechecked on
        /// each pass. ProcessClient runs on this thread, so the next connection is not accepted
        /// until it returns. An exception raised while closing ends the loop; any other exception
        /// is logged and polling continues.
        /// </summary>
        private void AcceptConnectionThreadProcess(object obj)
        {
            OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Info", "Waiting connections..."));

            while (!isClosing)
            {
                try
                {
                    if (bluetoothListener.Pending())
                    {
                        BluetoothClient client = bluetoothListener.AcceptBluetoothClient();
                        client.Encrypt = false;
                        client.Authenticate = false;

                        OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Info", "New connection: {0}", client.RemoteMachineName));

                        ProcessClient(client);
                    }
                }
                catch (Exception ex)
                {
                    if (isClosing)
                    {
                        break;
                    }
                    OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Exception", ex.Message));
                }

                Thread.Sleep(100);
            }
        }

        private void ProcessClient(BluetoothClient client)
        {
            ProcessClient(new ClientConnection(this, client));
        }

        /// <summary>
        /// Subscribes every relay handler before adding and starting the connection, all under the
        /// list lock, so events raised from Start already reach the Listener and ConnectionsCount
        /// includes the new client. ClientConnection_OnDisposed removes these seven subscriptions
        /// again.
        /// </summary>
        internal void ProcessClient(ClientConnection newClient)
        {
            lock (clientsConnected)
            {
                newClient.OnLog += ClientConnection_OnLog;
                newClient.OnDisposed += ClientConnection_OnDisposed;
                newClient.OnNewFileRequest += ClientConnection_OnNewFileRequest;
                newClient.OnFileTransferComplete += ClientConnection_OnFileTransferComplete;

                newClient.OnCheckSendFileAllowed += ClientConnection_OnCheckSendFileAllowed;

                newClient.OnListConcepts += ClientConnection_OnListConcepts;
                newClient.OnSelectConcept += ClientConnection_OnSelectConcept;

                clientsConnected.Add(newClient);
                newClient.Start();
            }
        }

        public int ConnectionsCount
        {
            get
            {
                lock (clientsConnected)
                {
                    return clientsConnected.Count;
                }
            }
        }

        /// <summary>
        /// Runs handlers newest-subscribed first and stops at the first one that sets Handled.
        /// Example: with A subscribed before B, B runs first; if B sets e.Handled, A is never
        /// called. Copying the event into a local fixes the handler list for this dispatch.
        /// </summary>
        private void ClientConnection_OnSelectConcept(ClientConnection sender, SelectConceptEventArgs e)
        {
            var onSelectConcept = OnSelectConcept;
            if (onSelectConcept != null)
            {
                foreach (SelectConceptEventHandler handler in onSelectConcept.GetInvocationList().Reverse().Cast<SelectConceptEventHandler>())
                {
                    handler(sender, e);

                    if (e.Handled)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same newest-first, stop-when-Handled dispatch as ClientConnection_OnSelectConcept.
        /// </summary>
        private void ClientConnection_OnListConcepts(ClientConnection sender, ListConceptsEventArgs e)
        {
            var onListConcepts = OnListConcepts;
            if (onListConcepts != null)
            {
                foreach (ListConceptsEventHandler handler in onListConcepts.GetInvocationList().Reverse().Cast<ListConceptsEventHandler>())
                {
                    handler(sender, e);

                    if (e.Handled)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other relays, every subscriber runs in subscription order and Handled is not
        /// consulted.
        /// </summary>
        private void ClientConnection_OnCheckSendFileAllowed(ClientConnection sender, CheckSendFileAllowedEventArgs e)
        {
            OnCheckSendFileAllowed?.Invoke(sender, e);
        }

        /// <summary>
        /// Internal, so other code in the assembly can raise a new-file request directly; it uses
        /// the same newest-first dispatch and stops once a handler sets Handled.
        /// </summary>
        internal void RaiseOnNewFileRequest(ClientConnection sender, ClientConnectionNewFileRequestEventArgs newFileRequest)
        {
            var onNewFileRequest = OnNewFileRequest;
            if (onNewFileRequest != null)
            {
                foreach (ClientConnectionNewFileRequestEventHandler handler in onNewFileRequest.GetInvocationList().Reverse())
                {
                    (handler as ClientConnectionNewFileRequestEventHandler)?.Invoke(sender, newFileRequest);

                    if (newFileRequest.Handled)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Newest-first dispatch of transfer completion, stopping once a handler sets Handled.
        /// </summary>
        private void RaiseRaiseOnFileTransferComplete(ClientConnection sender, ClientConnectionFileTransferCompleteEventArgs fileTransferComplete)
        {
            var onFileTransferComplete = OnFileTransferComplete;
            if (onFileTransferComplete != null)
            {
                foreach (ClientConnectionFileTransferCompleteEventHandler handler in onFileTransferComplete.GetInvocationList().Reverse())
                {
                    (handler as ClientConnectionFileTransferCompleteEventHandler)?.Invoke(sender, fileTransferComplete);

                    if (fileTransferComplete.Handled)
                    {
                        break;
                    }
                }
            }
        }

        private void ClientConnection_OnNewFileRequest(ClientConnection sender, ClientConnectionNewFileRequestEventArgs newFileRequest)
        {
            RaiseOnNewFileRequest(sender, newFileRequest);
        }


        private void ClientConnection_OnFileTransferComplete(ClientConnection sender, ClientConnectionFileTransferCompleteEventArgs fileTransferComplete)
        {
            RaiseRaiseOnFileTransferComplete(sender, fileTransferComplete);
        }

        /// <summary>
        /// Removes the seven relay subscriptions added in ProcessClient so the disposed connection
        /// no longer holds the Listener's handlers, then drops it from the list under the same lock
        /// the broadcasts use.
        /// </summary>
        private void ClientConnection_OnDisposed(ClientConnection sender)
        {
            lock (clientsConnected)
            {
                sender.OnLog -= ClientConnection_OnLog;
                sender.OnDisposed -= ClientConnection_OnDisposed;
                sender.OnNewFileRequest -= ClientConnection_OnNewFileRequest;
                sender.OnFileTransferComplete -= ClientConnection_OnFileTransferComplete;

                sender.OnCheckSendFileAllowed -= ClientConnection_OnCheckSendFileAllowed;

                sender.OnListConcepts -= ClientConnection_OnListConcepts;
                sender.OnSelectConcept -= ClientConnection_OnSelectConcept;

                OnLog?.Invoke(this, new LogEventArgs(GetType().Name, "Info", "Connection closed: {0}", sender.RemoteMachineName));
                clientsConnected.Remove(sender);
            }
        }

        /// <summary>
        /// Re-raises a connection's log with the Listener as source; the args, including the
        /// original ModuleName, pass through unchanged.
        /// </summary>
        private void ClientConnection_OnLog(ILog source, LogEventArgs e)
        {
            OnLog?.Invoke(this, e);
        }

        /// <summary>
        /// Records the block as LastSendFileAllowedStatusBlock and queues it on every connection
        /// through EnqueueSendNow, whereas Send uses EnqueueSend.
        /// </summary>
        public void SendFileAllowedStatusBlock(SendFileAllowedStatusBlock data)
        {
            lock (clientsConnected)
            {
                LastSendFileAllowedStatusBlock = data;   
                foreach (var client in clientsConnected)
                {
                    client.EnqueueSendNow(data);
                }
            }
        }

        /// <summary>
        /// Queues the block on each connection present at call time; with no connections nothing is
        /// sent.
        /// </summary>
        public void Send(IBlock data)
        {
            lock (clientsConnected)
            {
                foreach (var client in clientsConnected)
                {
                    client.EnqueueSend(data);
                }
            }
        }

        public bool CheckRunningTaskId(Guid idTask)
        {
            return allRunningTasks.Contains(idTask);
        }

        public void AddRunningTaskId(Guid idTask)
        {
            allRunningTasks.Add(idTask);
        }

        /// <summary>
        /// Sets isClosing first, so errors from the listener being closed end the accept loop
        /// instead of being logged. Connections are disposed from a snapshot taken under the lock,
        /// so a connection whose disposal removes it through ClientConnection_OnDisposed does not
        /// alter the list being enumerated.
        /// </summary>
        public void Dispose()
        {
            this.isClosing = true;
            List <ClientConnection> cls = null;

            lock (clientsConnected)
            {
                cls = clientsConnected.ToList();
            }
            foreach (var client in cls)
            {
                client.Dispose();
            }

            if (bluetoothListener != null)
            {
                bluetoothListener.Dispose();
            }
        }
    }
}
