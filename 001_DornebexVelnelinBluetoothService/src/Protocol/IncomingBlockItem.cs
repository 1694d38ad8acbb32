/*
 * Carries one received block together with two hooks that processing code can raise before and
 * after its work, so subscribers can react to each stage.
 */
using Dornebex.Velnelin.BluetoothServices.IOBlocks;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    /// <summary>
    /// Raised around local processing of an incoming block item.
    /// </summary>
    public delegate void IncomingBlockItemOnBeforeProcessBlockEventHandler(IncomingBlockItem sender);
    public delegate void IncomingBlockItemOnAfterProcessBlockEventHandler(IncomingBlockItem sender);

    public class IncomingBlockItem
    {
        public IBlock Block { get; set; }

        public event IncomingBlockItemOnBeforeProcessBlockEventHandler OnBeforeProcessBlock;
        public event IncomingBlockItemOnAfterProcessBlockEventHandler OnAfterProcessBlock;

        /// <summary>
        /// Both raise methods do nothing when no handler is subscribed.
        /// </summary>
        public void RaiseOnBeforeProcessBlock()
        {
            OnBeforeProcessBlock?.Invoke(this);
        }

        public void RaiseOnAfterProcessBlock()
        {
            OnAfterProcessBlock?.Invoke(this);
        }
    }
}
