/*
 * Serializes a bare request whose only content is the CheckSendFileAllowed tag. Read consumes the
 * tag and throws a plain Exception on any other value.
 */
using System;
using System.IO;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class CheckSendFileAllowedBlock : IBlock
    {
        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.CheckSendFileAllowed);
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.CheckSendFileAllowed != (BlockType)rw.Read7BitInteger())
                throw new Exception();
        }
    }
}
