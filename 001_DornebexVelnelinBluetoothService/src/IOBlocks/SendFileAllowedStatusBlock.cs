/*
 * Serializes a permission reply as JSON after the tag: an allowed flag, a label and an optional
 * filename pattern. Read restores the flag and label by key and treats the pattern as optional.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class SendFileAllowedStatusBlock : IBlock
    {
        public bool IsAllowed { get; set; }
        public string Label { get; set; }

        public string FilenamePattern { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.SendFileAllowedStatus);

            JObject obj = new JObject
                {
                    { "isAllowed", IsAllowed },
                    { "label", (Label ?? string.Empty) },
                    { "pattern", FilenamePattern }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.SendFileAllowedStatus != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            JObject obj = JObject.Parse(rw.ReadString());
            IsAllowed = obj["isAllowed"].Value<bool>();
            Label = obj["label"].Value<string>();
            // A message without a pattern key yields null, and a pattern written as JSON null also
            // reads back as null.
            FilenamePattern = obj.ContainsKey("pattern") ? obj["pattern"].Value<string>() : null;
        }
    }
}
