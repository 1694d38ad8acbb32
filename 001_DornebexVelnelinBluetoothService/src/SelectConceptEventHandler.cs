/*
 * Handler signature for a client connection's request to select a concept.
 */
namespace Dornebex.Velnelin.BluetoothServices
{
    public delegate void SelectConceptEventHandler(ClientConnection sender, SelectConceptEventArgs e);
}
