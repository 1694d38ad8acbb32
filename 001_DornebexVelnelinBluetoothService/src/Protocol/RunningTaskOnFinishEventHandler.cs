/*
 * Three handler signatures for the task's finish, progress and abort events, each receiving the
 * task.
 */
namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    public delegate void RunningTaskOnFinishEventHandler(RunningTask sender);
    public delegate void RunningTaskProgressChangedEventHandler(RunningTask sender);
    public delegate void RunningTaskAbortEventHandler(RunningTask sender);
}
