/*
 * Records audio from the chosen input device into an in-memory PCM buffer, mirrors the same bytes
 * to a Spanish dictation recognizer that builds AudioTranscription, and on OK encodes the selected
 * span to an Ogg file attached to a DataFileValue with metadata and a waveform thumbnail.
 * RecordCommand calls GetWaveFormat, which sets RATE, BITS, CHANNELS and bytesPerSecond, and then
 * starts WaveIn. WaveIn_DataAvailable appends each chunk to buffer, to the speech stream and to
 * the player's peaks. StopRecordCommand stops the device and the recognizer and hands buffer to
 * the player. Audio loaded through EditCommand returns via AudioPlayer_OnLoadRawAudioStream, which
 * replaces buffer and the format fields, so those fields always describe the bytes currently in
 * buffer.
 */
using Newtonsoft.Json;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using File = System.IO.File;
using System.Linq;
using System.Speech.Recognition;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Xaml;
using System.Windows.Markup;
using System.Windows.Threading;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.InterpocessCommunication;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs
{
    public partial class AudioRecorderDialogViewModel : BaseModel, IDisposable
    {
        /// <summary>
        /// The value that is edited or created here; OkCommand fills it in before setting
        /// DialogResult to true.
        /// </summary>
        private DataFileValue dataFileValue;

        /// <summary>
        /// Set by the view; CancelCommand and OkCommand set its DialogResult, so it must be
        /// assigned before either of them runs.
        /// </summary>
        public Window Window { get; set; }

        public DataFileValue DataFileValue
        {
            get => dataFileValue;
            set
            {
                if (dataFileValue != value)
                {
                    dataFileValue = value;
                    RaisePropertyChanged("DataFileValue");
                }
            }
        }

        public int selectedAudioDevice;
        public List<WaveInCapabilities> AudioDevices { get; set; }

        /// <summary>
        /// An index into AudioDevices, also used as WaveIn.DeviceNumber. An index from 1 to Count −
        /// 1 saves that device's ProductName as the default; any other index saves null. The
        /// settings are saved on every change.
        /// </summary>
        public int SelectedAudioDevice
        {
            get => selectedAudioDevice;
            set
            {
                if (selectedAudioDevice != value)
                {
                    RaisePropertyChanged("SelectedAudioDevice");
                    selectedAudioDevice = value;
                    if (selectedAudioDevice > 0 && selectedAudioDevice < AudioDevices.Count)
                    {
                        Noah.Portable.Properties.Settings.Default.DefaultInputAudioDevice = AudioDevices[value].ProductName;
                    }
                    else
                    {
                        Noah.Portable.Properties.Settings.Default.DefaultInputAudioDevice = null;
                    }
                    Noah.Portable.Properties.Settings.Default.Save();

                    RaisePropertyChanged("SelectedAudioDevice");
                }
            }
        }

        private WaveIn waveIn;

        /// <summary>
        /// Not null only between RecordCommand and StopRecordCommand; both commands' CanExecute
        /// depend on it.
        /// </summary>
        public WaveIn WaveIn
        {
            get => waveIn;
            private set
            {
                if (waveIn != value)
                {
                    waveIn = value;
                    RaisePropertyChanged("WaveIn");
                }
            }
        }

        private bool isRecording;

        public bool IsRecording
        {
            get { return isRecording; }
            private set
            {
                if (isRecording != value)
                {
                    isRecording = value;
                    RaisePropertyChanged("IsRecording");
                }
            }
        }

        private bool isAudioRecordered;

        /// <summary>
        /// Set once a recording has stopped or audio has been loaded; it tells OkCommand to encode
        /// buffer into a new file.
        /// </summary>
        public bool IsAudioRecordered
        {
            get { return isAudioRecordered; }
            private set
            {
                if (isAudioRecordered != value)
                {
                    isAudioRecordered = value;
                    RaisePropertyChanged("IsAudioRecordered");
                }
            }
        }

        private AudioPlayerViewModel audioPlayer;

        public AudioPlayerViewModel AudioPlayer
        {
            get { return audioPlayer; }
            // Subscribing here lets audio that the player loads come back through
            // AudioPlayer_OnLoadRawAudioStream and refill buffer.
            set
            {
                if (audioPlayer != value)
                {
                    audioPlayer = value;
                    if (audioPlayer != null)
                    {
                        audioPlayer.OnLoadRawAudioStream += AudioPlayer_OnLoadRawAudioStream;
                    }
                    RaisePropertyChanged("AudioPlayer");
                }
            }
        }

        public SimpleCommand CancelCommand { get; private set; }
        public SimpleCommand OkCommand { get; private set; }

        public SimpleCommand RecordCommand { get; private set; }
        public SimpleCommand StopRecordCommand { get; private set; }
        public SimpleCommand EditCommand { get; private set; }



        /// <summary>
        /// Raw PCM of the current recording or the loaded audio, in RATE/BITS/CHANNELS format; each
        /// new recording disposes and replaces it.
        /// </summary>
        private MemoryStream buffer;
        /// <summary>
        /// A second copy of the captured bytes, fed to the recognizer; it is created only when a
        /// matching recognizer is found.
        /// </summary>
        private SpeechStreamer bufferSpeech;


        /// <summary>
        /// Checked in this order; the first format the device supports wins in GetWaveFormat.
        /// </summary>
        private readonly List<SupportedWaveFormat> inputQualityFormatPreference = new List<SupportedWaveFormat>()
        {
            SupportedWaveFormat.WAVE_FORMAT_44M16,
            SupportedWaveFormat.WAVE_FORMAT_48M16,
            SupportedWaveFormat.WAVE_FORMAT_2M16
        };

        /// <summary>
        /// Defaults only; GetWaveFormat and loaded audio overwrite them.
        /// </summary>
        private int RATE = 44100;
        private int BITS = 16;
        private int CHANNELS = 1;
        /// <summary>
        /// Used at stop to derive the length in seconds, e.g. 44100 × (16 / 8) × 1 = 88200.
        /// </summary>
        private int bytesPerSecond = 0;



        public AudioRecorderDialogViewModel()
        {
            AudioDevices = new List<WaveInCapabilities>();
            // Lists every input device and selects the one whose ProductName matches the saved
            // default; with no match the first device (index 0) is kept.
            var NUM = WaveIn.DeviceCount;
            int selectedDevice = 0;
            for (int i = 0; i < NUM; i++)
            {
                var capabilities = WaveIn.GetCapabilities(i);
                AudioDevices.Add(capabilities);
                if (capabilities.ProductName == Noah.Portable.Properties.Settings.Default.DefaultInputAudioDevice)
                {
                    selectedDevice = i;
                }
            }

            if (selectedDevice != -1)
            {
                SelectedAudioDevice = selectedDevice;
            }


            // Assigned through the property so that the raw-stream handler is subscribed.
            AudioPlayer = new AudioPlayerViewModel();

            // Works on a new DataFileValue filled by Global.CopyProperties from the given one, so
            // OkCommand changes the copy and not the passed object. AttachDataFileValue then loads
            // the audio into the player.
            EditCommand = new Tools.Commands.SimpleCommand(_ => true, o =>
            {
                DataFileValue oDataFileValue = o as DataFileValue;
                if (oDataFileValue != null)
                {
                    DataFileValue = new DataFileValue();
                    Global.CopyProperties(oDataFileValue, DataFileValue);
                    AudioTranscription = oDataFileValue.Description;
                    audioPlayer.AttachDataFileValue(oDataFileValue, true);
                }
            });

            CancelCommand = new Tools.Commands.SimpleCommand(_ => true, _ =>
            {
                Window.DialogResult = false;
            });

            OkCommand = new Tools.Commands.SimpleCommand(_ => true, _ =>
            {
                // Stops an open recording first so that buffer holds all of the audio before it is
                // encoded.
                if (IsRecording)
                {
                    if (StopRecordCommand.CanExecute(null))
                    {
                        StopRecordCommand.Execute(null);
                    }
                }

                if (DataFileValue == null)
                {
                    DataFileValue = new DataFileValue()
                    {
                        Id = Guid.NewGuid(),
                        IsNew = true
                    };
                }

                DataFileValue.Description = AudioTranscription;

                // Newly encoded audio always gets a fresh Id and IsNew, so it is stored as a new
                // file rather than replacing the old one.
                if (IsAudioRecordered)
                {
                    DataFileValue.Id = Guid.NewGuid();
                    DataFileValue.IsNew = true;
                    // The selection can be dragged either way, so the bounds are ordered: start
                    // 2.5 and end 1.0 give 1.0 to 2.5, a duration of 1.5 s. An empty selection
                    // means the whole recording.
                    var start = Math.Min(AudioPlayer.PlayerSelectionStart, AudioPlayer.PlayerSelectionEnd);
                    var end = Math.Max(AudioPlayer.PlayerSelectionStart, AudioPlayer.PlayerSelectionEnd);
                    var durationSeconds = end - start;

                    if (durationSeconds == 0)
                    {
                        start = 0;
                        end = AudioPlayer.TotalSeconds.Value;
                        durationSeconds = AudioPlayer.TotalSeconds.Value;
                    }
                    string newFilename = DataFileValue.GetFilename(".ogg", null);

                    using (var fileOut = File.Open(newFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        // The bounds are passed as sample counts, e.g. 1.0 s × 44100 = 44100.
                        AudioOggEncode.Encode(this.buffer, fileOut, RATE, BITS, CHANNELS, (long)(start * RATE), (long)(end * RATE));
                    }

                    // Duration is stored in milliseconds (1.5 s gives 1500); the thumbnail covers
                    // the same span as the file.
                    DataFileValue.Metadata = new DataFileValueMetadata()
                    {
                        ContentType = "audio/ogg",
                        CreatedAt = DateTime.UtcNow,
                        Audio = new DataFileValueMetadata.AudioMetadata()
                        {
                            Thumbnail = GetThumbnail(this.buffer, numSamples: 255, start, end, RATE, BITS, CHANNELS),
                            Duration = (long)(durationSeconds * 1000),
                            OriginalDevice = AudioDevices[SelectedAudioDevice].ProductName,
                            OriginalSampleRate = RATE,
                            OriginalBitDepth = BITS,
                            OriginalChannels = CHANNELS,
                            EncodedBitRate = 24000,
                            EncodedSampleRate = 22050,
                            EncodedBitDepth = 16,
                            EncodedChannels = 1,
                            EncodedFormat = "OGG"
                        }
                    };
                    DataFileValue.DownloadedFilename = newFilename;
                    // The bytes go with the value when it is saved (online or into an offline work).
                    DataFileValue.Data = File.ReadAllBytes(newFilename);



                }

                Window.DialogResult = true;
            });

            // Enabled only when no device is open and nothing is recording.
            RecordCommand = new Tools.Commands.SimpleCommand(_ => WaveIn == null && !IsRecording, _ =>
            {
                var waveFormat = GetWaveFormat();
                // Returns without recording when the device supports none of the preferred
                // formats.
                if (waveFormat == null)
                    return;

                // Clears the preview and the player so the new recording starts from an empty
                // waveform.
                AudioPlayer.PreviewPoints = new List<Point>();
                AudioPlayer.DetachAudio();

                WaveIn = new WaveIn();

                waveIn.DeviceNumber = SelectedAudioDevice;

                waveIn.WaveFormat = waveFormat;
                // One second of bytes, e.g. 44100 × 2 × 1 = 88200; WaveIn_DataAvailable drops
                // incoming chunks until that many bytes have arrived, and the dropped bytes are
                // never stored.
                IgnoreFirstWaveIn_DataAvailable = waveFormat.SampleRate * (waveFormat.BitsPerSample / 8) * waveFormat.Channels;
                waveIn.RecordingStopped += WaveIn_RecordingStopped;
                waveIn.DataAvailable += WaveIn_DataAvailable;

                // Starting a new recording discards any earlier audio in buffer.
                if (this.buffer != null)
                {
                    this.buffer.Dispose();
                }

                this.buffer = new MemoryStream();

                IsRecording = true;
                waveIn.StartRecording();

                // Shuts down the previous recognizer and clears the text, so the transcription
                // holds only this recording.
                DisposeRecognizer();
                AudioTranscription = string.Empty;

                // Prefers the es-ES recognizer and falls back to neutral es; when neither is
                // installed, the recording goes on without a transcription.
                var installedRecognizers = SpeechRecognitionEngine.InstalledRecognizers().ToArray();
                var recognizerInfo = installedRecognizers.Where(x => x.Culture.Name == "es-ES").FirstOrDefault();
                if (recognizerInfo == null)
                {
                    recognizerInfo = installedRecognizers.Where(x => x.Culture.Name == "es").FirstOrDefault();
                }

                if (recognizerInfo != null)
                {
                    recognizer = new SpeechRecognitionEngine(recognizerInfo.Id);
                    recognizer.LoadGrammar(new DictationGrammar());
                    recognizer.SpeechRecognized += recognizer_SpeechRecognized;

                    bufferSpeech = new SpeechStreamer();

                    // Gives the recognizer the same rate, bit depth and channel count as the
                    // captured PCM.
                    recognizer.SetInputToAudioStream(bufferSpeech, new System.Speech.AudioFormat.SpeechAudioFormatInfo(RATE, (System.Speech.AudioFormat.AudioBitsPerSample)(BITS == 16 ? 16 : 8), (System.Speech.AudioFormat.AudioChannel)(CHANNELS == 1 ? 1 : 2)));

                    recognizer.RecognizeAsync(RecognizeMode.Multiple);
                }

                // Schedules an automatic stop; the id is kept so that a manual stop can remove the
                // job.
                cancelRecordingTask = Global.JobSchedule.AddDispatcher(300000, () =>
                {
                    cancelRecordingTask = Guid.Empty;
                    if (StopRecordCommand.CanExecute(null))
                    {
                        StopRecordCommand.Execute(null);
                    }
                });

            });
            RecordCommand.AddPropertyDependency("WaveIn", this);
            RecordCommand.AddPropertyDependency("IsRecording", this);


            // Stopping removes the pending automatic stop, releases WaveIn (the device is disposed
            // in WaveIn_RecordingStopped), hands buffer to the player and sets TotalSeconds, e.g.
            // 176400 / 88200 = 2 s.
            StopRecordCommand = new Tools.Commands.SimpleCommand(_ => WaveIn != null && IsRecording, _ =>
            {
                if (this.cancelRecordingTask != Guid.Empty)
                {
                    Global.JobSchedule.RemoveJob(this.cancelRecordingTask);
                    this.cancelRecordingTask = Guid.Empty;
                }
                WaveIn.StopRecording();
                WaveIn = null;
                DisposeRecognizer();
                IsAudioRecordered = true;

                AudioPlayer.AttachPCMToPlayer(this.buffer, RATE, BITS, CHANNELS);
                AudioPlayer.TotalSeconds = (double)this.buffer.Length / this.bytesPerSecond;
            });
            StopRecordCommand.AddPropertyDependency("WaveIn", this);
            StopRecordCommand.AddPropertyDependency("IsRecording", this);
        }
        private string audioTranscription;

        public string AudioTranscription
        {
            get => audioTranscription;
            set
            {
                if (audioTranscription != value)
                {
                    audioTranscription = value;
                    RaisePropertyChanged("AudioTranscription");
                }
            }
        }


        /// <summary>
        /// Copies the loaded stream in 4 KiB chunks into a new buffer, adopts its format, redraws
        /// the peaks from position 0 and marks the audio as recorded, so OkCommand re-encodes it
        /// under a new Id.
        /// </summary>
        private void AudioPlayer_OnLoadRawAudioStream(AudioPlayerViewModel sender, Stream stream, int rate, int bits, int channels)
        {
            this.buffer = new MemoryStream();
            byte[] buffer = new byte[1024 * 4];
            int read = 0;
            do
            {
                read = stream.Read(buffer, 0, buffer.Length);
                if (read > 0)
                {
                    this.buffer.Write(buffer, 0, read);
                }
            } while (read > 0);
            RATE = rate;
            BITS = bits;
            CHANNELS = channels;
            this.bytesPerSecond = RATE * (BITS / 8) * CHANNELS;
            this.buffer.Seek(0, SeekOrigin.Begin);
            AudioPlayer.PreviewPoints = new List<Point>();
            AudioPlayer.AppendPeakAudio(this.buffer, 0, rate, bits, channels);
            AudioPlayer.AttachPCMToPlayer(this.buffer, RATE, BITS, CHANNELS);
            IsAudioRecordered = true;
        }

        /// <summary>
        /// Sets the narrowest thumbnail column to rate / 50 samples.
        /// </summary>
        public static readonly int ThumbnailPointsPerSecond = 50;

        /// <summary>
        /// Makes two passes over the span: the first finds the peak absolute sample, and the second
        /// divides each sample by that peak and keeps the min and max of each column. Each full
        /// column adds two bytes, max then min, and the result is returned as Base64. Example: 1.0
        /// to 2.5 s at 44100 Hz, 16-bit mono gives initPos 88200 and finalPos 132302, and (132302 −
        /// 88200) / 255 = 172, which is below 882, so each column spans 882 samples.
        /// </summary>
        public static string GetThumbnail(Stream stream, int numSamples, double start, double end, int rate, int bits, int channels)
        {
            MemoryStream destStream = new MemoryStream();

            int bytesPerSample = (bits / 8) * channels;


            long initPos = (long)(start * rate) * bytesPerSample;
            long finalPos = (long)(end * rate) * bytesPerSample + bytesPerSample;
            long columnWidth = (long)((finalPos - initPos) / numSamples);

            if (columnWidth < rate / ThumbnailPointsPerSecond)
            {
                columnWidth = rate / ThumbnailPointsPerSecond;
            }

            float maxValue = 0;
            float minValue = 0;
            int indexColumn = 0;


            float volume = 0f;

            stream.Seek(initPos, SeekOrigin.Begin);
            foreach (float sample in ReadCurrentSample(stream, bits, channels))
            {
                if (stream.Position > finalPos)
                {
                    break;
                }
                if (Math.Abs(sample) > volume)
                {
                    volume = Math.Abs(sample);
                }
            }

            stream.Seek(initPos, SeekOrigin.Begin);

            foreach (float sample in ReadCurrentSample(stream, bits, channels))
            {
                if (stream.Position > finalPos)
                {
                    break;
                }

                float adjustedSample = (sample / volume);

                if (indexColumn == 0 || adjustedSample > maxValue)
                {
                    maxValue = adjustedSample;
                }

                if (indexColumn == 0 || adjustedSample < minValue)
                {
                    minValue = adjustedSample;
                }


                indexColumn++;

                // At a column's end, maps −1..1 to 0..1 and then to a byte: a max of 0.5 becomes
                // 0.75 and then 191; a min of −1 becomes 0. Samples after the last full column add
                // no pair.
                if (indexColumn >= columnWidth)
                {
                    indexColumn = 0;

                    maxValue = (maxValue + 1) / 2;
                    minValue = (minValue + 1) / 2;

                    int value = (int)Math.Truncate(maxValue * 255);
                    int valueMin = (int)Math.Truncate(minValue * 255);
                    destStream.WriteByte((byte)(value & 0xFF));
                    destStream.WriteByte((byte)(valueMin & 0xFF));
                }
            }
            return Convert.ToBase64String(destStream.ToArray());
        }

        /// <summary>
        /// Turns each byte pair into two points at the same x (the pair's byte offset), the max
        /// first and then the min; an empty string yields no points.
        /// </summary>
        public static List<Point> LoadThumbnail(string thumbnail)
        {
            var points = new List<Point>();
            if (!string.IsNullOrEmpty(thumbnail))
            {
                byte[] sourceData = Convert.FromBase64String(thumbnail);
                for (int i = 0; i < sourceData.Length; i += 2)
                {
                    var first = sourceData[i];
                    var second = sourceData[i + 1];

                    points.Add(new Point(i, first));
                    points.Add(new Point(i, second));
                }
            }
            return points;
        }


        private SpeechRecognitionEngine recognizer;

        /// <summary>
        /// Appends each recognized phrase after the existing text, with a single space between
        /// them.
        /// </summary>
        private void recognizer_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            var text = e.Result.Text.Trim();
            if (string.IsNullOrEmpty(audioTranscription))
            {
                AudioTranscription = text;
            }
            else
            {
                AudioTranscription = $"{(audioTranscription ?? string.Empty).Trim()} {text}";
            }
        }

        /// <summary>
        /// May fire after StopRecordCommand has already cleared WaveIn, so it unhooks and disposes
        /// the sender rather than the property.
        /// </summary>
        private void WaveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            var stoppedWaveIn = sender as WaveIn;
            if (stoppedWaveIn != null)
            {
                stoppedWaveIn.DataAvailable -= WaveIn_DataAvailable;
                stoppedWaveIn.RecordingStopped -= WaveIn_RecordingStopped;
                stoppedWaveIn.Dispose();
            }
            IsRecording = false;
        }

        /// <summary>
        /// Takes the first preferred format the selected device supports and sets RATE, BITS,
        /// CHANNELS and bytesPerSecond from it. With none supported they all become 0 and null is
        /// returned.
        /// </summary>
        private WaveFormat GetWaveFormat()
        {
            var capabilities = AudioDevices[SelectedAudioDevice];

            RATE = 0;
            BITS = 0;
            CHANNELS = 0;
            for (int i = 0; i < inputQualityFormatPreference.Count; i++)
            {
                if (capabilities.SupportsWaveFormat(inputQualityFormatPreference[i]))
                {
                    switch (inputQualityFormatPreference[i])
                    {
                        case SupportedWaveFormat.WAVE_FORMAT_2M16:
                            RATE = 22050;
                            BITS = 16;
                            CHANNELS = 1;
                            break;
                        case SupportedWaveFormat.WAVE_FORMAT_44M16:
                            RATE = 44100;
                            BITS = 16;
                            CHANNELS = 1;
                            break;
                        case SupportedWaveFormat.WAVE_FORMAT_48M16:
                            RATE = 44100;
                            BITS = 16;
                            CHANNELS = 1;
                            break;
                    }
                    break;
                }
            }

            this.bytesPerSecond = RATE * (BITS / 8) * CHANNELS;

            if (RATE > 0)
            {
                return new WaveFormat(RATE, BITS, CHANNELS);
            }

            return null;
        }

        private long IgnoreFirstWaveIn_DataAvailable = 0;

        /// <summary>
        /// Appends each chunk at the end of buffer, copies it to the speech stream when one exists,
        /// and draws the peaks starting from where the chunk was written.
        /// </summary>
        private void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            if (this.IgnoreFirstWaveIn_DataAvailable > 0)
            {
                this.IgnoreFirstWaveIn_DataAvailable -= e.BytesRecorded;
                return;
            }
            byte[] buffer = e.Buffer;
            this.buffer.Seek(0, SeekOrigin.End);
            long position = this.buffer.Position;
            this.buffer.Write(buffer, 0, e.BytesRecorded);

            if (bufferSpeech != null)
            {
                bufferSpeech.Write(buffer, 0, e.BytesRecorded);
            }

            AudioPlayer.AppendPeakAudio(this.buffer, position, RATE, BITS, CHANNELS);
        }




        /// <summary>
        /// Yields one value per bits / 8 bytes until the stream ends or a read comes up short. For
        /// 16-bit samples the bytes are little-endian signed: bytes 0x00 then 0x40 give 16384, and
        /// 16384 / 32768 = 0.5. A one-byte sample is read as a signed byte divided by 128.
        /// </summary>
        public static IEnumerable<float> ReadCurrentSample(Stream stream, int bits, int channels)
        {
            byte[] sample24 = new byte[2];
            int bytes = bits / 8;

            while (stream.Position < (stream.Length)) // for each sample
            {
                if (stream.Read(sample24, 0, bytes) != bytes)
                {
                    break;
                }
                if (bytes == 2)
                {
                    var asShort = (short)((int)(sample24[1]) << 8 | (int)sample24[0]);
                    float sample = (float)((double)asShort / 32768.0);
                    yield return sample;
                }
                else
                {
                    yield return (float)(sbyte)sample24[0] / (128);
                }
            }
        }

        /// <summary>
        /// Releases the recognizer, the player and any device that is still open.
        /// </summary>
        public void Dispose()
        {
            DisposeRecognizer();
            this.audioPlayer.Dispose();

            if (WaveIn != null)
            {
                WaveIn.StopRecording();
                WaveIn.Dispose();
            }
        }

        /// <summary>
        /// The id of the scheduled automatic stop; Empty when no stop is pending.
        /// </summary>
        private Guid cancelRecordingTask = Guid.Empty;

        /// <summary>
        /// Clears the recognizer field at once, so a new recording can create its own, and finishes
        /// the shutdown on the thread pool. There it feeds silence, closes the speech stream,
        /// unhooks the handler and disposes the engine.
        /// </summary>
        private void DisposeRecognizer()
        {
            if (recognizer != null)
            {
                var currentBuffer = bufferSpeech;
                var current = recognizer;
                recognizer = null;

                Global.ThreadPool.Enqueue(() =>
                {
                    byte[] buffer = new byte[RATE * (BITS / 8)];
                    int n = 0;
                    // Writes blocks of zero bytes every 100 ms so the recognizer can finish
                    // pending speech, five blocks in all. A block is RATE × BITS/8 bytes, e.g.
                    // 88200 at 44100 Hz, 16-bit.
                    while (n < 5)
                    {
                        currentBuffer.Write(buffer, 0, buffer.Length);
                        Thread.Sleep(100);
                        n += 1;
                    }
                    if (currentBuffer != null)
                    {
                        currentBuffer.Close();
                        currentBuffer.Dispose();
                        currentBuffer = null;
                    }

                    current.SpeechRecognized -= recognizer_SpeechRecognized;

                    current.Dispose();
                });
            }
        }
    }
}
