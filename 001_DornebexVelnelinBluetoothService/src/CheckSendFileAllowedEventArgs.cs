using System;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// Handlers fill in Status, which is then sent back to the client.
    /// </summary>
    public class CheckSendFileAllowedEventArgs : EventArgs
    {
        public SendFileAllowedStatusBlock Status { get; set; }
    }
}
