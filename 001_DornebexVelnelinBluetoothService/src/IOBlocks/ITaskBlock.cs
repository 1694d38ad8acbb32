/*
 * A block that also carries the Guid of the task it belongs to.
 */
using System;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public interface ITaskBlock : IBlock
    {
        Guid IdTask { get; set; }
    }
}
