using System;

namespace Dornebex.Velnelin.BluetoothServices
{
    /// <summary>
    /// Id is the record the client selected, or null for none.
    /// </summary>
    public class SelectConceptEventArgs : EventArgs
    {
        public Guid? Id { get; set; }
        public bool Handled { get; set; }
    }
}
