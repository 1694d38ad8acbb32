/*
 * States a task can be in, from not aborted through the abort causes to finished.
 */
namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public enum AbortMode
    {
        NotAborted,
        AbortedLocalManual,
        AbortedLocalTimeout,
        AbortedLocalError,
        AbortedRemote,
        Finish
    }
}
