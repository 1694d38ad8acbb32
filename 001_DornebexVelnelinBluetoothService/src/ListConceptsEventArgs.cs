using System;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// The handler that answers the client sets Handled.
    /// </summary>
    public class ListConceptsEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }
}
