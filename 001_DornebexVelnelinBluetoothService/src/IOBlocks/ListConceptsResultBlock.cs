/*
 * Carries a name, an optional selected Id and a list of items, each an Id, a Name and an upload
 * flag. Write emits the tag, the name, the nullable selected Id, the item count and then each item
 * in order. Read follows the same sequence, and each ListConceptsItem reads and writes its own
 * fields through the shared StreamReaderWriterHelper.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    public class ListConceptsResultBlock : IBlock
    {
        public string Name { get; set; }
        public Guid? IdSelected { get; set; }
        public List<ListConceptsItem> Items { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.ListConceptsResult);
            rw.Write(Name);
            rw.WriteNullable(IdSelected);
            // A null Items list is written as count 0, and Read always builds a new list, so a
            // null list comes back as an empty one.
            rw.Write7BitInteger(Items?.Count ?? 0);
            if (Items?.Count > 0)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    Items[i].Write(rw);
                }
            }
        }
        public void Read(System.IO.Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.ListConceptsResult != (BlockType)rw.Read7BitInteger())
                throw new Exception();
            Name = rw.ReadString();
            IdSelected = rw.ReadGuidNulable();
            long count = rw.Read7BitInteger();
            Items = new List<ListConceptsItem>();
            // Reads exactly the count that Write stored ahead of the items.
            for (int i = 0; i < count; i++)
            {
                var item = new ListConceptsItem();
                item.Read(rw);
                Items.Add(item);
            }
        }
    }

    public class ListConceptsItem
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool AllowUploadFiles { get; set; }

        public override string ToString()
        {
            // A null Name shows as {NULL}, giving for example the Guid followed by " - {NULL}".
            return string.Format("{0} - {1}", Id, (Name ?? "{NULL}"));
        }

        public void Write(StreamReaderWriterHelper rw)
        {
            rw.Write(Id);
            rw.Write(Name);
            rw.Write(AllowUploadFiles);
            // An empty string follows the flag, and Read consumes it into a discarded variable, so
            // both sides must keep this extra field or every later item goes out of step.
            rw.Write(string.Empty);
        }
        public void Read(StreamReaderWriterHelper rw)
        {
            Id = rw.ReadGuid();
            Name = rw.ReadString();
            AllowUploadFiles = rw.ReadBoolean();
            var reserved = rw.ReadString();
        }
    }
}
