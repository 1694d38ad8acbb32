using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Dornebex.Noah.Portable.Tools
{
    /// <summary>
    /// Tests a host now (DoTest) and every 30 seconds: with a port, that a TCP connection to it
    /// opens; with port 0, that its name resolves (the DNS). ConnectionAvailable is null until the
    /// first test ends; Millis is the test's time, -1 when it failed.
    /// </summary>
    public class TestInternetConnection : INotifyPropertyChanged
    {
        private readonly string host;
        private readonly int port;
        private readonly Timer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool? ConnectionAvailable { get; private set; }
        public double Millis { get; private set; } = -1;

        public TestInternetConnection(string host, int port)
        {
            this.host = host;
            this.port = port;
            timer = new Timer(o => DoTest(), null, 0, 30000);
        }

        public void DoTest()
        {
            var watch = Stopwatch.StartNew();
            bool available;
            try
            {
                if (port == 0)
                {
                    Dns.GetHostAddresses(host);
                }
                else
                {
                    using (var tcp = new TcpClient())
                    {
                        if (!tcp.ConnectAsync(host, port).Wait(5000))
                            throw new TimeoutException();
                    }
                }
                available = true;
            }
            catch (Exception)
            {
                available = false;
            }
            var millis = available ? watch.Elapsed.TotalMilliseconds : -1;

            var changed = ConnectionAvailable != available;
            ConnectionAvailable = available;
            if (changed)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionAvailable)));
            Millis = millis;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Millis)));
        }
    }
}
