/*
 * Runs a liveness check for one connection: it periodically sends a ping block through the owning
 * ClientConnection and remembers each unanswered one. A ping whose reply takes longer than Timeout
 * is dropped, and OnPingTimeout is raised for it. Incoming pings from the other side are echoed
 * back, and incoming replies clear the matching pending ping and log the round trip. DoMaintenance
 * must be called repeatedly for pings to go out and for timeouts to be detected.
 */
using System;
using System.Collections.Generic;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{

    public class PingTask : ILog
    {
        /// <summary>
        /// Both values are in milliseconds: Timeout is the age a pending ping may reach, and
        /// Frequency is the gap between sends.
        /// </summary>
        public int Timeout { get; set; } = 10000;
        public int Frequency { get; set; } = 5000;

        private readonly ClientConnection owner;
        private readonly List<PingBlock> pingBlocks = new List<PingBlock>();

        /// <summary>
        /// Starts at construction time, so the first DoMaintenance call after that sends a ping
        /// right away.
        /// </summary>
        private DateTime LaunchNextPing = DateTime.UtcNow;

 

        public event LogEventHandler OnLog;
        public event PingTimeoutEventHandler OnPingTimeout;

        public PingTask(ClientConnection owner)
        {
            this.owner = owner;
        }

        public void DoMaintenance()
        {
            var now = DateTime.UtcNow;

            if (now > LaunchNextPing)
            {
                LaunchNextPing = now.AddMilliseconds(Frequency);

                var pingBlock = new PingBlock()
                {
                    Id = Guid.NewGuid(),
                    IsResponse = false,
                    Timestamp = now
                };

                lock (pingBlocks)
                {
                    pingBlocks.Add(pingBlock);
                }
                owner.EnqueueSendNow(pingBlock);
            }

            lock (pingBlocks)
            {
                for (int i = pingBlocks.Count-1; i >= 0; i--)
                {
                    var p = pingBlocks[i];
                    // Example with the defaults: a ping sent at t=0 and never answered is removed
                    // on the first call after t=10 s. One OnPingTimeout fires for each expired
                    // ping, raised while the list lock is still held.
                    if (now.Subtract(p.Timestamp).TotalMilliseconds > Timeout)
                    {
                        RaiseOnLog(new LogEventArgs(GetType().Name, "Warn", "Timeout detected for ping: {0}", p.Id));
                        pingBlocks.RemoveAt(i);
                        OnPingTimeout?.Invoke();
                    }
                }
            }
        }

        public void ProcessBlock(PingBlock pingBlock)
        {
            if (pingBlock.IsResponse)
            {
                lock (pingBlocks)
                {
                    for (int i = pingBlocks.Count - 1; i >= 0; i--)
                    {
                        var p = pingBlocks[i];
                        if (p.Id == pingBlock.Id)
                        {
                            RaiseOnLog(new LogEventArgs(GetType().Name, "Info", "Elapsed time: {0:#,##0} ms", DateTime.UtcNow.Subtract(p.Timestamp).TotalMilliseconds));
                            pingBlocks.RemoveAt(i);
                        }
                    }
                }
            }
            else
            {
                // The reply keeps the request's Id and Timestamp, so the sender can match it and
                // measure the elapsed time against its own clock.
                var pong = new PingBlock()
                {
                    Id = pingBlock.Id,
                    IsResponse = true,
                    Timestamp = pingBlock.Timestamp
                };

                owner.EnqueueSendNow(pong);
            }
        }

        protected void RaiseOnLog(LogEventArgs e)
        {
            OnLog?.Invoke(this, e);
        }
    }
}
