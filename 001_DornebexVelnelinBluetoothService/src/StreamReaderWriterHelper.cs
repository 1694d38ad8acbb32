/*
 * Serializes protocol primitives onto a stream and reads them back. Fixed-width integers are
 * big-endian, GUIDs are 16 bytes in the order of their N hex string, and booleans take one byte.
 * Byte arrays and UTF-8 strings carry a 7-bit varint length prefix, and there is also a signed
 * varint form with a separate sign bit. Each writer has a reader that reverses its layout, so both
 * ends must call them in the same sequence.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Dornebex.Velnelin.BluetoothServices
{
    public class StreamReaderWriterHelper
    {
        readonly Stream stream;
        /// <summary>
        /// UTF-8 without a byte order mark, used for both reading and writing strings.
        /// </summary>
        private readonly UTF8Encoding UTF8 = new UTF8Encoding(false);

        /// <summary>
        /// Scratch buffer shared by Write(Guid), Write(int), Write(long) and both 7-bit writers, so
        /// concurrent writes on one instance would overwrite each other's bytes; sixteen bytes
        /// covers a GUID and the longest varint.
        /// </summary>
        private readonly byte[] data = new byte[16];

        public StreamReaderWriterHelper(Stream stream)
        {
            this.stream = stream;
        }

        public byte[] ReadByteArray()
        {
            // A ninth varint byte can set the sign bit, so a negative result is rejected as well
            // as one above int.MaxValue.
            var declaredLength = Read7BitInteger();
            if (declaredLength < 0L || declaredLength > int.MaxValue)
            {
                throw new FormatException("Format_BadByteArrayLength");
            }
            return ReadByteArray((int)declaredLength);
        }

        /// <summary>
        /// Loops until exactly length bytes have been read; a read that returns zero means the
        /// stream ended early and raises IOException. A zero length returns an empty array without
        /// touching the stream.
        /// </summary>
        public byte[] ReadByteArray(int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            if (length == 0)
            {
                return new byte[0];
            }

            // Grow the result only as data actually arrives, so the declared
            // length alone never determines how much memory is reserved.
            var buffer = new byte[Math.Min(length, 81920)];
            using (var result = new MemoryStream(buffer.Length))
            {
                int remaining = length;
                while (remaining > 0)
                {
                    int read = stream.Read(buffer, 0, Math.Min(buffer.Length, remaining));
                    if (read <= 0)
                    {
                        throw new IOException();
                    }
                    result.Write(buffer, 0, read);
                    remaining -= read;
                }
                return result.ToArray();
            }
        }

        public bool ReadBoolean()
        {
            return this.ReadByte() != 0;
        }

        /// <summary>
        /// Reverses Write(Guid): the 16 bytes become 32 hex digits, which the Guid constructor
        /// parses in the same order that Write(Guid) took them from ToString("N").
        /// </summary>
        public Guid ReadGuid()
        {
            byte[] data = ReadByteArray(16);
            return new Guid(String.Join(String.Empty, data.Select(x => x.ToString("X2"))));
        }

        /// <summary>
        /// Reads a flag byte, then reads the GUID only when the flag is nonzero, matching
        /// WriteNullable.
        /// </summary>
        public Guid? ReadGuidNulable()
        {
            if (ReadBoolean())
            {
                return ReadGuid();
            }

            return null;
        }

        public byte ReadByte()
        {
            return (byte)stream.ReadByte();
        }

        /// <summary>
        /// Big-endian: bytes 01 02 03 04 give 0x01020304, mirroring Write(int).
        /// </summary>
        public int ReadInt32()
        {
            byte[] data = ReadByteArray(4);
            return data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3];
        }

        /// <summary>
        /// A length of zero, which Write(string) emits for both null and empty, comes back as an
        /// empty string, never null.
        /// </summary>
        public string ReadString()
        {
            byte[] data = ReadByteArray();
            if (data?.Length > 0)
            {
                return UTF8.GetString(data);
            }
            return string.Empty;
        }

        /// <summary>
        /// Little-endian base-128: each byte adds its low 7 bits at the current shift, and a set
        /// high bit means another byte follows. Example: AC 02 gives 0x2C + (2 &lt;&lt; 7) = 300.
        /// The check allows shifts up to 56, so at most nine bytes are read.
        /// </summary>
        public long Read7BitInteger()
        {
            byte b;
            long dest = 0L;

            int shift = 0;
            do
            {
                if (shift > 8 * 8 - 7)
                {
                    throw new FormatException("Format_Bad7BitInteger");
                }

                b = (byte)this.stream.ReadByte();
                dest |= (long)((b & 0x7f)) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return dest;
        }

        /// <summary>
        /// Reads the layout written by Write7BitSignedInteger: the first byte holds the
        /// continuation bit, a sign bit (0x40) and six value bits, and later bytes carry seven bits
        /// each. Example: E4 01 gives 36 + (1 &lt;&lt; 6) = 100, negated at the end to -100.
        /// </summary>
        public long Read7BitSignedInteger()
        {
            byte b;
            long dest = 0L;

            int shift = 0;
            bool negative = false;
            do
            {
                if (shift > 69)
                {
                    throw new FormatException("Format_Bad7BitSignedInteger");
                }

                b = (byte)this.stream.ReadByte();

                if (shift == 0)
                {
                    negative = ((b & 0x40) > 0);
                    dest |= (long)(b & 0x3F); // keep only first 6 bits
                    shift += 6;
                }
                else
                {
                    dest |= (long)(b & 0x7F) << shift;
                    shift += 7;
                }

            } while ((b & 0x80) != 0);

            if (negative)
            {
                dest = -dest;
            }
            return dest;
        }

          

        internal void Write(bool value)
        {
            this.stream.WriteByte(value ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// Writes the bytes in the order of the 32-digit N string rather than the Guid's internal
        /// byte order, so ReadGuid can rebuild the value from the hex digits.
        /// </summary>
        internal void Write(Guid value)
        {
            var s = value.ToString("N");
            for (int j = 0, i = 0; i < 16; j += 2, i++)
            {
                data[i] = byte.Parse(s.Substring(j, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            }

            stream.Write(data, 0, 16);
        }

        internal void WriteNullable(Guid? value)
        {
            if (value == null)
            {
                Write(false);
            }
            else
            {
                Write(true);
                Write(value.Value);
            }
        }

        internal void Write(byte value)
        {
            this.stream.WriteByte(value);
        }

        /// <summary>
        /// Big-endian, most significant byte first.
        /// </summary>
        internal void Write(int value)
        {
            data[0] = (byte)(value >> 24 & 255);
            data[1] = (byte)(value >> 16 & 255);
            data[2] = (byte)(value >> 8 & 255);
            data[3] = (byte)(value & 255);
            this.stream.Write(data, 0, 4);
        }

        /// <summary>
        /// Eight bytes, big-endian, most significant byte first.
        /// </summary>
        internal void Write(long value)
        {
            data[0] = (byte)(value >> 56 & (long)255);
            data[1] = (byte)(value >> 48 & (long)255);
            data[2] = (byte)(value >> 40 & (long)255);
            data[3] = (byte)(value >> 32 & (long)255);
            data[4] = (byte)(value >> 24 & (long)255);
            data[5] = (byte)(value >> 16 & (long)255);
            data[6] = (byte)(value >> 8 & (long)255);
            data[7] = (byte)(value & (long)255);
            this.stream.Write(data, 0, 8);
        }

        /// <summary>
        /// Rejects negative values and emits seven bits per byte, low bits first, setting 0x80 on
        /// every byte except the last. Example: 300 is written as AC 02, and any value below 128
        /// takes a single byte.
        /// </summary>
        public void Write7BitInteger(long value)
        {
            if (value < 0L)
            {
                throw new ArgumentOutOfRangeException("value");
            }

            int pos = 0;
            ulong num = (ulong)value;
            while (num >= 128UL)
            {
                this.data[pos++] = (byte)(num & 127UL | 128UL);
                num >>= 7;
            }
            this.data[pos++] = (byte)num;
            this.stream.Write(data, 0, pos);
        }

        /// <summary>
        /// Keeps the sign apart and encodes the magnitude, with only six value bits in the first
        /// byte. Example: -100 becomes E4 01. Because of the do loop, zero still produces one byte,
        /// 00.
        /// </summary>
        public void Write7BitSignedInteger(long value)
        {
            bool negative = value < 0L;
            if (negative) value = -value;

            int pos = 0;
            ulong num = (ulong)value;
            do
            {
                ulong shiftedNum;
                if (pos == 0)
                {
                    shiftedNum = num >> 6;
                    this.data[pos] = (byte)((byte)(num & 0x3FUL)
                            | (negative ? 0x40 : 0x00)
                            | (shiftedNum > 0UL ? 0x80 : 0x00));
                }
                else
                {
                    shiftedNum = num >> 7;
                    this.data[pos] = (byte)((byte)(num & 0x7FUL)
                            | (shiftedNum > 0UL ? 0x80 : 0x00));
                }
                num = shiftedNum;
                ++pos;
            }
            while (num != 0UL);

            this.stream.Write(data, 0, pos);
        }

        /// <summary>
        /// The prefix is the length in UTF-8 bytes, not characters, and null and empty both write a
        /// single zero byte.
        /// </summary>
        public void Write(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                Write7BitInteger(0);
            }
            else
            {
                var data = UTF8.GetBytes(value);
                Write7BitInteger(data.Length);
                this.stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Length-prefixed counterpart of ReadByteArray(); WriteRaw writes the bytes with no
        /// prefix, so the reader must already know the count.
        /// </summary>
        public void Write(byte[] value)
        {
            Write7BitInteger(value.Length);
            WriteRaw(value);
        }

        public void WriteRaw(byte[] value)
        {
            this.stream.Write(value, 0, value.Length);
        }
    }
}
