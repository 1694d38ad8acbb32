/*
 * Handler signature for a new file request arriving on a client connection.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void ClientConnectionNewFileRequestEventHandler(ClientConnection sender, ClientConnectionNewFileRequestEventArgs newFileRequest);
}
