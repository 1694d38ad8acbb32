/*
 * Serializes one piece of file data for a task: the tag, the task Guid, JSON holding the byte
 * offset, then the raw bytes. Read must take the JSON string before the byte array to match the
 * write order.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class SendFileChunkBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public long Offset { get; set; }
        public byte[] Data { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.SendFileChunk);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "offset", Offset }
                };
            rw.Write(obj.ToString(Formatting.None));
            // The bytes go outside the JSON and are written directly by the helper instead of
            // being encoded as text.
            rw.Write(Data);
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.SendFileChunk != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Offset = obj["offset"].Value<long>();

            Data = rw.ReadByteArray();
        }
    }
}
