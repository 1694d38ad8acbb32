/*
 * Checks how StreamReaderWriterHelper reads and writes length-prefixed arrays, 7-bit integers,
 * Guids and Int32s when the input is malformed, cut short or split, and checks that a block's Read
 * refuses bytes written by another block. Reader wraps plain bytes, InTwoPieces splits them behind
 * a TaggedStream, and Written serializes a block and rewinds it for Read.
 */
using System;
using System.IO;
using Dornebex.Velnelin.BluetoothServices;
using Dornebex.Velnelin.BluetoothServices.IOBlocks;
using Xunit;

namespace NoahPortable.Tests.Bluetooth
{
    public class StreamReaderWriterHelperTests
    {
        private static StreamReaderWriterHelper Reader(params byte[] data)
        {
            return new StreamReaderWriterHelper(new MemoryStream(data));
        }

        /// <summary>
        /// The read loop's TaggedStream hands back the first byte alone, as a network stream may
        /// return part of what was asked.
        /// </summary>
        private static StreamReaderWriterHelper InTwoPieces(params byte[] data)
        {
            return new StreamReaderWriterHelper(new ClientConnection.TaggedStream(new MemoryStream(data, 1, data.Length - 1), data[0]));
        }

        private static MemoryStream Written(IBlock block)
        {
            var stream = new MemoryStream();
            block.Write(stream);
            stream.Position = 0;
            // Without rewinding, Read would start at the end of what Write left and see no bytes.
            return stream;
        }

        [Fact]
        public void BadLengthsAndIntegersAreRefused()
        {
            // 2^31 declared as a byte array length.
            Assert.Throws<FormatException>(() => Reader(0x80, 0x80, 0x80, 0x80, 0x08).ReadByteArray());
            // Ten continuation bytes: longer than any 64-bit integer.
            Assert.Throws<FormatException>(() => Reader(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF).Read7BitInteger());
            // Writing is checked too: a negative value is refused rather than encoded.
            Assert.Throws<ArgumentOutOfRangeException>(() => new StreamReaderWriterHelper(new MemoryStream()).Write7BitInteger(-1));
        }

        [Fact]
        public void TheEndOfTheStreamIsAnErrorAndAValueInTwoPiecesIsReadWhole()
        {
            Assert.Throws<IOException>(() => Reader(5, 1, 2).ReadByteArray());
            Assert.Throws<IOException>(() => Reader(new byte[15]).ReadGuid());
            Assert.Throws<IOException>(() => Reader(1, 2, 3).ReadInt32());
            // An empty stream gives a FormatException for a 7-bit integer, unlike the IOException
            // of the fixed-size reads above.
            Assert.Throws<FormatException>(() => Reader().Read7BitInteger());

            // Bytes 0 to 15 give the Guid in the order its string shows, and 1,2,3,4 below give
            // 0x01020304, so both are read big-endian even though the first byte comes alone.
            Assert.Equal(new Guid("00010203-0405-0607-0809-0a0b0c0d0e0f"), InTwoPieces(0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15).ReadGuid());
            Assert.Equal(0x01020304, InTwoPieces(1, 2, 3, 4).ReadInt32());
        }

        [Fact]
        public void ABlockReadRefusesAnotherBlocksTagAndACutBody()
        {
            // ThrowsAny fixes only that a wrong tag fails the read, not which exception it raises.
            Assert.ThrowsAny<Exception>(() => new PingBlock().Read(Written(new ListConceptsBlock())));
            Assert.ThrowsAny<Exception>(() => new EndSendFileBlock().Read(Written(new StartSendFileBlock() { IdTask = Guid.NewGuid(), Filename = "a.jpg" })));

            var chunk = Written(new SendFileChunkBlock() { IdTask = Guid.NewGuid(), Offset = 4, Data = new byte[] { 1, 2, 3 } });
            // Dropping the last byte leaves the chunk's data one byte short of its declared
            // length.
            chunk.SetLength(chunk.Length - 1);
            Assert.Throws<IOException>(() => new SendFileChunkBlock().Read(chunk));
        }
    }
}
