/*
 * Handler signature raised with the client connection that was disposed.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void ClientConnectionDisposedEventHandler(ClientConnection sender);
}
