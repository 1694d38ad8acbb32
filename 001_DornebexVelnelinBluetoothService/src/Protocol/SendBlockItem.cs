/*
 * Pairs a block to send with hooks fired before and after it is sent.
 */
using Dornebex.Velnelin.BluetoothServices.IOBlocks;

namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    /// <summary>
    /// Both raise methods are public, which lets whatever writes Block invoke the hooks around that
    /// write.
    /// </summary>
    public class SendBlockItem
    {
        public IBlock Block { get; set; }
        public event SendBlockItemOnBeforeSendEventHandler OnBeforeSendBlock;
        public event SendBlockItemOnAfterSendEventHandler OnAfterSendBlock;
        
        public void RaiseOnBeforeSendBlock()
        {
            OnBeforeSendBlock?.Invoke(this);
        }
        public void RaiseOnAfterSendBlock()
        {
            OnAfterSendBlock?.Invoke(this);
        }
    }
}
