/*
 * Handler signatures for the before-send and after-send hooks of a queued block.
 */
namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public delegate void SendBlockItemOnBeforeSendEventHandler(SendBlockItem sender);
    public delegate void SendBlockItemOnAfterSendEventHandler(SendBlockItem sender);
}
