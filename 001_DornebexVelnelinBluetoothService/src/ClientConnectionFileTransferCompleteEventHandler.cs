/*
 * Handler signature for a finished file transfer on a client connection.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void ClientConnectionFileTransferCompleteEventHandler(ClientConnection sender, ClientConnectionFileTransferCompleteEventArgs fileTransferComplete);
}
