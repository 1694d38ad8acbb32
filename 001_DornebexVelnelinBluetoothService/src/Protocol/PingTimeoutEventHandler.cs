/*
 * Parameterless callback signature for a ping timeout notification.
 */
namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public delegate void PingTimeoutEventHandler();
}
