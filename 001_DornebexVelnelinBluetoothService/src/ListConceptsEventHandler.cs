/*
 * Handler signature for a client connection's request to list concepts.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void ListConceptsEventHandler(ClientConnection sender, ListConceptsEventArgs e);
}
