using System;
using Dornebex.Velnelin.BluetoothServices.Protocol;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// A handler that claims the request sets Handled, and may reject the file or give the name
    /// sent back to the client.
    /// </summary>
    public class ClientConnectionNewFileRequestEventArgs : EventArgs
    {
        public ReceiveFileTask ReceiveFileTask { get; set; }
        public bool Handled { get; set; }
        public bool RejectFile { get; set; }
        public string Name { get; set; }
    }
}
