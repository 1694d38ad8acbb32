namespace Dornebex.Velnelin.BluetoothServices.Protocol
{
    /// <summary>
    /// Raised around local processing of an incoming block item.
    /// </summary>
    public delegate void IncomingBlockItemOnBeforeProcessBlockEventHandler(IncomingBlockItem sender);
    public delegate void IncomingBlockItemOnAfterProcessBlockEventHandler(IncomingBlockItem sender);
}
