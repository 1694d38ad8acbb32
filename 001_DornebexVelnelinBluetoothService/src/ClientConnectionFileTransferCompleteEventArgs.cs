using System;
using Dornebex.Velnelin.BluetoothServices.Protocol;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// Filename is the received file, or null when the transfer failed or was aborted.
    /// </summary>
    public class ClientConnectionFileTransferCompleteEventArgs : EventArgs
    {
        public ReceiveFileTask ReceiveFileTask { get; private set; }
        public bool Success { get; private set; }
        public string Filename { get; private set; }
        public bool Handled { get; set; }

        public ClientConnectionFileTransferCompleteEventArgs(ReceiveFileTask receiveFileTask, bool success, string filename)
        {
            ReceiveFileTask = receiveFileTask;
            Success = success;
            Filename = filename;
        }
    }
}
