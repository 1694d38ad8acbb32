using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dornebex.Noah.Portable.Tools.InterpocessCommunication
{
    /// <summary>
    /// Converts audio by piping it through an ffmpeg process: the one beside the program, or else the
    /// one on the PATH.
    /// </summary>
    public static class FFMpegTools
    {
        public static void ConvertOggToWav(Stream ogg, Stream wavOutput)
        {
            Run("-f ogg -i pipe:0 -f wav pipe:1", ogg, wavOutput);
        }

        /// <summary>
        /// Encodes with Vorbis at 22050 Hz, mono, 24 kb/s (what the recorder's metadata says of
        /// its OGG); each comment becomes a metadata tag of the file.
        /// </summary>
        public static void ConvertWavToOgg(Stream wav, Stream oggOutput, List<KeyValuePair<string, string>> comments)
        {
            var tags = string.Concat(comments.Select(x => $" -metadata \"{x.Key}={x.Value.Replace("\"", "\\\"")}\""));
            Run("-f wav -i pipe:0 -c:a libvorbis -ar 22050 -ac 1 -b:a 24k" + tags + " -f ogg pipe:1", wav, oggOutput);
        }

        private static void Run(string arguments, Stream input, Stream output)
        {
            var beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.exe");
            var startInfo = new ProcessStartInfo(File.Exists(beside) ? beside : "ffmpeg", "-hide_banner -loglevel error " + arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(startInfo))
            {
                // Input is fed on its own task while the output is read here, so that neither pipe
                // fills up and stalls ffmpeg.
                var feed = Task.Run(() =>
                {
                    try
                    {
                        input.CopyTo(process.StandardInput.BaseStream);
                    }
                    finally
                    {
                        process.StandardInput.Close();
                    }
                });
                var errors = process.StandardError.ReadToEndAsync();
                process.StandardOutput.BaseStream.CopyTo(output);
                process.WaitForExit();

                if (process.ExitCode != 0)
                {
                    throw new IOException("ffmpeg failed: " + errors.Result);
                }
                feed.Wait();
            }
        }
    }
}
