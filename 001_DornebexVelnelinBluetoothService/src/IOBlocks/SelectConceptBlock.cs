/*
 * Serializes a choice of one item by nullable Guid, wrapped in JSON after the SelectConcept tag. A
 * null Id is written as JSON null rather than left out, so the id key is always present for Read,
 * which indexes it directly.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class SelectConceptBlock : IBlock
    {
        public Guid? Id { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.SelectConcept);

            JObject obj = new JObject
            {
                { "id", Id }
            };

            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.SelectConcept != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            JObject obj = JObject.Parse(rw.ReadString());
            // A JSON null id reads back as null.
            Id = obj["id"].ToObject<Guid?>();
        }
    }
}
