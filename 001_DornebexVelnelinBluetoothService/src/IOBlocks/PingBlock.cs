/*
 * Serializes a ping carrying an Id, a response flag and a timestamp, packed as one compact JSON
 * string after the Ping tag. Read parses that JSON and rebuilds each field from its key.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class PingBlock : IBlock
    {
        public Guid Id { get; set; }
        public bool IsResponse { get; set; }
        public DateTime Timestamp { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.Ping);

            JObject obj = new JObject
                {
                    { "id", Id },
                    { "isResponse", IsResponse },
                    { "timestamp", Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) }
                };
            rw.Write(obj.ToString(Formatting.None));
        }

        public void Read(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.Ping != (BlockType)rw.Read7BitInteger())
                throw new Exception();

            JObject obj = JObject.Parse(rw.ReadString());
            // The Guid is stored as a JSON value, read back in its string form and then parsed
            // into a Guid.
            Id = new Guid(obj["id"].Value<string>());
            IsResponse = obj["isResponse"].Value<bool>();
            Timestamp = DateTime.ParseExact(obj["timestamp"].Value<string>(), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
