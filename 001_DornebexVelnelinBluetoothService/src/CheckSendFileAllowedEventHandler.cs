/*
 * Handler signature for a client connection's check on whether sending a file is allowed.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void CheckSendFileAllowedEventHandler(ClientConnection sender, CheckSendFileAllowedEventArgs e);
}
