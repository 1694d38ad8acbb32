/*
 * Serializes the start of a file transfer for one task: the tag, the task Guid, then JSON with the
 * filename, the total length and the force-filename flag. Read checks the tag and takes the fields
 * back in the same order.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class StartSendFileBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }
        public string Filename { get; set; }
        public long Length { get; set; }
        public bool ForceFilename { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.StartSendFile);
            rw.Write(IdTask);

            JObject obj = new JObject
                {
                    { "filename", Filename },
                    { "length", Length },
                    { "forceFilename", ForceFilename }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.StartSendFile != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            IdTask = rw.ReadGuid();

            JObject obj = JObject.Parse(rw.ReadString());
            Filename = obj["filename"].Value<string>();
            Length = obj["length"].Value<long>();
            // A message without forceFilename is accepted and read as false, while filename and
            // length have no such fallback and are read directly.
            ForceFilename = obj.ContainsKey("forceFilename") ? obj["forceFilename"].Value<bool>() : false;
        }
    }
}
