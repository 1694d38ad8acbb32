/*
 * Serializes a single Name string after the RestoreListConceptsResult tag. Read checks the tag and
 * throws a plain Exception if it differs, then reads the name Write stored.
 */
using System;
using System.IO;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class RestoreListConceptsResultBlock : IBlock
    {
        public string Name { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.RestoreListConceptsResult);
            rw.Write(Name);
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.RestoreListConceptsResult != (BlockType)rw.Read7BitInteger())
                throw new Exception();
            Name = rw.ReadString();
        }
    }
}
