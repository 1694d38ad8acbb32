using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// Hands the recorded audio to the speech recognizer: Write queues bytes, Read waits until there
    /// are some and takes them. Once closed, Read returns what is left and then 0 (end of stream).
    /// </summary>
    public class SpeechStreamer : Stream
    {
        private readonly Queue<byte> buffer = new Queue<byte>();
        private bool closed;

        public override int Read(byte[] data, int offset, int count)
        {
            lock (buffer)
            {
                while (buffer.Count == 0 && !closed)
                {
                    Monitor.Wait(buffer);
                }
                int n = Math.Min(count, buffer.Count);
                for (int i = 0; i < n; i++)
                {
                    data[offset + i] = buffer.Dequeue();
                }
                return n;
            }
        }

        public override void Write(byte[] data, int offset, int count)
        {
            lock (buffer)
            {
                for (int i = 0; i < count; i++)
                {
                    buffer.Enqueue(data[offset + i]);
                }
                Monitor.PulseAll(buffer);
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (buffer)
            {
                closed = true;
                Monitor.PulseAll(buffer);
            }
            base.Dispose(disposing);
        }

        // A live stream: it has no length and no position that the recognizer could use.
        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => -1;

        public override long Position
        {
            get => 0;
            set { }
        }

        public override long Seek(long offset, SeekOrigin origin) => 0;
        public override void Flush() { }
        public override void SetLength(long value) { }
    }
}
