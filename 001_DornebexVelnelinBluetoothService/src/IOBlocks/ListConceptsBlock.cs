/*
 * Serializes a list request that holds no data beyond its ListConcepts tag. Read only checks that
 * tag and throws a plain Exception on a mismatch.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class ListConceptsBlock : IBlock
    {
        public void Write(System.IO.Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.ListConcepts);
        }

        public void Read(System.IO.Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.ListConcepts != (BlockType)rw.Read7BitInteger())
                throw new Exception();
        }
    }
}
