/*
 * Contract for objects that raise log events through OnLog.
 */
namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public interface ILog
    {
        event LogEventHandler OnLog;
    }
}
