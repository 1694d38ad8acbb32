/*
 * Serializes the reply to an end-of-transfer message: the tag, the task Guid, then JSON holding a
 * success flag. Read checks the tag first and throws a plain Exception if it differs. It then
 * reads the task Guid and the flag in the order Write stored them.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class EndSendFileResultBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public bool Success { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.EndSendFileResult);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "success", Success }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.EndSendFileResult != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Success = obj["success"].Value<bool>();
        }
    }
}
