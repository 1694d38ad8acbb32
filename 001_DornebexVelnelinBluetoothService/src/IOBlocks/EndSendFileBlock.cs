/*
 * Serializes the closing message of a file transfer: the tag, the task Guid, then a JSON object
 * holding the hash string. Read takes the values in the same order and throws on a wrong tag.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class EndSendFileBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public string Hash { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.EndSendFile);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "hash", Hash }
                };
            // The JSON is written compact, with no whitespace, and a null Hash becomes a JSON
            // null.
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.EndSendFile != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Hash = obj["hash"].Value<string>();
        }
    }
}
