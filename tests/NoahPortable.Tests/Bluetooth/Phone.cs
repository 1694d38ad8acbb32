using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Dornebex.Velnelin.BluetoothServices;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;

namespace NoahPortable.Tests.Bluetooth
{
    /// <summary>
    /// Plays the phone's side of a connection: the PC's ClientConnection runs on one end of a
    /// loopback socket pair, joined to the Listener as the Listener joins an accepted client.
    /// </summary>
    sealed class Phone : IDisposable
    {
        private readonly TcpClient phoneSide;
        private readonly TcpClient pcSide;
        private readonly NetworkStream stream;

        public ClientConnection Connection { get; }

        public Phone(Listener listener, Action<ClientConnection> configure = null)
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            phoneSide = new TcpClient();
            phoneSide.Connect(IPAddress.Loopback, ((IPEndPoint)server.LocalEndpoint).Port);
            pcSide = server.AcceptTcpClient();
            server.Stop();

            stream = phoneSide.GetStream();
            stream.ReadTimeout = 10000;

            Connection = new ClientConnection(listener, pcSide.GetStream(), "phone");
            configure?.Invoke(Connection);
            listener.ProcessClient(Connection);
        }

        public void Send(IBlock block)
        {
            var buffer = new MemoryStream();
            block.Write(buffer);
            buffer.WriteTo(stream);
        }

        public void SendRaw(params byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// The next block of type T; the PC's own pings in between are passed over.
        /// </summary>
        public T Receive<T>() where T : IBlock, new()
        {
            while (true)
            {
                byte tag = (byte)stream.ReadByte();
                if (tag == (byte)BlockType.Ping)
                {
                    var ping = new PingBlock();
                    ping.Read(new ClientConnection.TaggedStream(stream, tag));
                    if (ping.IsResponse && ping is T pong)
                    {
                        return pong;
                    }
                    continue;
                }
                var block = new T();
                block.Read(new ClientConnection.TaggedStream(stream, tag));
                return block;
            }
        }

        /// <summary>
        /// True once the PC has closed the connection, false when it stays open past the timeout.
        /// </summary>
        public bool WaitClosed()
        {
            try
            {
                while (stream.ReadByte() >= 0)
                {
                }
                return true;
            }
            catch (IOException ex) when (ex.InnerException is SocketException se && se.SocketErrorCode == SocketError.TimedOut)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public void Dispose()
        {
            phoneSide.Close();
            Connection.Dispose();
            pcSide.Close();
        }
    }
}
