/*
 * Serializes the reply to a transfer start: the tag, the task Guid, then JSON holding a success
 * flag and a name. A null Name is written as JSON null and reads back as null.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class StartSendFileResultBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public bool Success { get; set; }
        public string Name { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.StartSendFileResult);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "success", Success },
                    { "name", Name }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.StartSendFileResult != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Success = obj["success"].Value<bool>();
            Name = obj["name"].Value<string>();
        }
    }
}
