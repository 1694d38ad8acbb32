using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.Tools.InterpocessCommunication;
using NAudio.Wave;
using Xunit;

namespace NoahPortable.Tests.Audio
{
    /// <summary>
    /// Runs where ffmpeg is on the PATH (the program pipes its audio through it).
    /// </summary>
    public sealed class FFMpegFactAttribute : FactAttribute
    {
        public FFMpegFactAttribute()
        {
            try
            {
                using (var process = Process.Start(new ProcessStartInfo("ffmpeg", "-version") { UseShellExecute = false, RedirectStandardOutput = true }))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                Skip = "ffmpeg is not installed.";
            }
        }
    }

    /// <summary>
    /// The recorder's work on its samples (16-bit mono PCM, as it records). No sound device here.
    /// </summary>
    public class AudioTests
    {
        private const int Rate = 8000;

        /// <summary>
        /// One second: silence, then from 0.25 s a 400 Hz square wave of amplitude 0.25 (±8192).
        /// </summary>
        private static MemoryStream Samples()
        {
            var buffer = new MemoryStream();
            for (int i = 0; i < Rate; i++)
            {
                var value = i < Rate / 4 ? (short)0 : (short)(i / 10 % 2 == 0 ? 8192 : -8192);
                buffer.WriteByte((byte)(value & 0xFF));
                buffer.WriteByte((byte)(value >> 8));
            }
            buffer.Seek(0, SeekOrigin.Begin);
            return buffer;
        }

        [FFMpegFact]
        public void AStoredRecordingIsDecodedToThePcmThePlayerReads()
        {
            // An OGG as the recorder stores it (22050 Hz mono, whatever it recorded at), decoded as
            // the player does (into its WAV file).
            const int encoded = 22050;
            var wav = new MemoryStream();
            WaveFileWriter.WriteWavFileToStream(wav, new RawSourceWaveStream(Samples(), new WaveFormat(Rate, 16, 1)));
            wav.Seek(0, SeekOrigin.Begin);
            var ogg = new MemoryStream();
            FFMpegTools.ConvertWavToOgg(wav, ogg, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("date", "2024-05-06") });
            ogg.Seek(0, SeekOrigin.Begin);

            var file = Path.GetTempFileName();
            try
            {
                using (var output = File.Open(file, FileMode.Create))
                    AudioRecorderDialogViewModel.AudioOggEncode.ConvertToWav(ogg, output);
                using (var reader = new WaveFileReader(file))
                {
                    Assert.Equal(new WaveFormat(encoded, 16, 1), reader.WaveFormat);
                    var samples = new List<float>();
                    float[] frame;
                    while ((frame = reader.ReadNextSampleFrame()) != null)
                        samples.Add(frame[0]);
                    Assert.InRange(samples.Count, encoded - 500, encoded + 500);
                    Assert.InRange(samples.Take(encoded / 5).Max(Math.Abs), 0, 0.02);
                    Assert.InRange(samples.Skip(encoded / 2).Max(Math.Abs), 0.2, 0.45);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TheThumbnailOfARangeIsNormalizedByItsPeakAndDrawsAsPairsOfPoints()
        {
            // 0.25–0.75 s at 50 columns a second: 25 columns of (max, min), the loudest at 255 and 0.
            var thumbnail = AudioRecorderDialogViewModel.GetThumbnail(Samples(), 255, 0.25, 0.75, Rate, 16, 1);
            var data = Convert.FromBase64String(thumbnail);
            Assert.Equal(50, data.Length);
            Assert.Equal(255, data.Where((x, i) => i % 2 == 0).Max());
            Assert.Equal(0, data.Where((x, i) => i % 2 == 1).Min());

            var points = AudioRecorderDialogViewModel.LoadThumbnail(thumbnail);
            Assert.Equal(50, points.Count);
            Assert.Equal(new[] { 2d, 2d }, points.Skip(2).Take(2).Select(x => x.X));
            Assert.Equal(new double[] { data[2], data[3] }, points.Skip(2).Take(2).Select(x => x.Y));
        }
    }
}
