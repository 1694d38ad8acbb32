/*
 * Contract for a message that writes itself to a stream and reads itself back.
 */
using System.IO;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public interface IBlock
    {
        void Write(Stream stream);
        void Read(Stream stream);
    }
}
