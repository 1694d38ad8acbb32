/*
 * Serializes a task abort message as the Abort type tag followed by the task Guid, and reads it
 * back in the same order.
 */
using System;
using System.IO;

namespace Dornebex.Velnelin.BluetoothServices.IOBlocks
{
    class AbortTaskBlock : ITaskBlock
    {
        public Guid IdTask { get; set; }

        public void Write(Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            rw.Write7BitInteger((long)BlockType.Abort);
            rw.Write(IdTask);
        }
        /// <summary>
        /// Throws a plain Exception if the first value is not the Abort tag, and by then that tag
        /// has already been consumed from the stream.
        /// </summary>
        public void Read(System.IO.Stream stream)
        {
            StreamReaderWriterHelper rw = new StreamReaderWriterHelper(stream);
            if (BlockType.Abort != (BlockType)rw.Read7BitInteger())
                throw new Exception();
            IdTask = rw.ReadGuid();
        }
    }
}
