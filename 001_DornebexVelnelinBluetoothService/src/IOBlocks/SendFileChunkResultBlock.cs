/*
 * Serializes the acknowledgement for a chunk: the tag, the task Guid, then JSON with a success
 * flag and the offset. Read restores both in that order and throws a plain Exception if the tag is
 * not SendFileChunkResult.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class SendFileChunkResultBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public bool Success { get; set; }
        /// <summary>
        /// Carried as a JSON number and read back as a long.
        /// </summary>
        public long Offset { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.SendFileChunkResult);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "success", Success },
                    { "offset", Offset }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.SendFileChunkResult != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Success = obj["success"].Value<bool>();
            Offset = obj["offset"].Value<long>();
        }
    }
}
