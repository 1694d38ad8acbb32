/*
 * Plays back audio for the recorder dialog and keeps a timeline view in sync with it. The nested
 * AudioPlayerViewModel wraps a WPF MediaPlayer, exposes position, duration and a start/end
 * selection in seconds, and converts these to canvas pixels for binding. Audio arrives as raw PCM
 * written to a temporary WAV file, as a URI, or as a DataFileValue that is downloaded, converted
 * from Ogg to a cached WAV and opened paused. A static CurrentAudioPlayer keeps a single active
 * instance, and a 33 ms timer started through IsPlaying feeds the media position back and stops
 * playback at the selection end. AudioOggEncode turns 8- or 16-bit PCM into peak-normalized 16-bit
 * WAV and passes it to FFMpegTools for Ogg output with tags.
 */
using Newtonsoft.Json;
using System.Windows.Media;
using NAudio.Wave;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.IO;
using File = System.IO.File;
using FileInfo = System.IO.FileInfo;
using Dornebex.Noah.Portable.Tools.InterpocessCommunication;
using Dornebex.Noah.Portable.Dialogs;
using System.ComponentModel;

namespace Dornebex.Noah.Portable.Dialogs
{
    public partial class AudioRecorderDialogViewModel : BaseModel, IDisposable
    {

        public class AudioPlayerViewModel : BaseModel, IDisposable
        {
            /// <summary>
            /// Raised by LoadDataFileValue with a WAV reader and its format. When a handler is
            /// attached, that method hands the audio to it instead of opening it in the player.
            /// </summary>
            public delegate void LoadRawAudioStreamEventHander(AudioPlayerViewModel sender, Stream stream, int rate, int bits, int channels);
            public event LoadRawAudioStreamEventHander OnLoadRawAudioStream;

            private long idOfflineWork = -1;
            private DataFileValue dataFileValue;
            private MediaPlayer mediaPlayer;
            /// <summary>
            /// Exists only while IsPlaying is true; the IsPlaying setter creates and disposes it.
            /// </summary>
            private System.Threading.Timer mediaPlayerTimer;

            public string TotalSecondsString
            {
                get
                {
                    if (TotalSeconds.HasValue)
                    {
                        TimeSpan t = TimeSpan.FromSeconds(TotalSeconds.Value);
                        return TimeSpanToString(t);
                    }
                    return null;
                }
            }
            private double? totalSeconds;
            public double? TotalSeconds
            {
                get => totalSeconds;
                set
                {
                    if (totalSeconds != value)
                    {
                        totalSeconds = value;
                        RaisePropertyChanged("TotalSeconds");
                        RaisePropertyChanged("TotalSecondsString");
                    }
                }
            }

            private bool isPlaying;
            public bool IsPlaying
            {
                get
                {
                    return isPlaying;
                }
                private set
                {
                    if (isPlaying != value)
                    {
                        isPlaying = value;

                        if (value)
                        {
                            // Starting playback on this instance pauses any other instance that is
                            // still playing, then makes this one current.
                            if (CurrentAudioPlayer != this && CurrentAudioPlayer?.IsPlaying == true)
                            {
                                CurrentAudioPlayer.Stop();
                            }
                            CurrentAudioPlayer = this;
                        }


                        if (!isPlaying && mediaPlayerTimer != null)
                        {
                            mediaPlayerTimer.Dispose();
                            mediaPlayerTimer = null;
                        }

                        if (isPlaying && mediaPlayerTimer == null)
                        {
                            // Fires every 33 ms, about 30 times per second, so the position
                            // readout and selection stop track playback closely.
                            mediaPlayerTimer = new System.Threading.Timer(MediaPlayerTimer_Callback, null, 33, 33);
                        }

                        RaisePropertyChanged("IsPlaying");
                    }
                }
            }

            private bool hasAudioAvailable;
            public bool HasAudioAvailable
            {
                get
                {
                    return hasAudioAvailable;
                }
                private set
                {
                    if (hasAudioAvailable != value)
                    {
                        hasAudioAvailable = value;
                        RaisePropertyChanged("HasAudioAvailable");
                    }
                }
            }

            public string PlayerPositionString
            {
                get
                {
                    if (PlayerPosition.HasValue)
                    {
                        return TimeSpanToString(TimeSpan.FromSeconds(PlayerPosition.Value));
                    }
                    return null;
                }
            }

            private double? playerPosition;
            /// <summary>
            /// Seconds from the start, or null when nothing is loaded.
            /// </summary>
            public double? PlayerPosition
            {
                get => playerPosition;
                set
                {
                    if (playerPosition != value)
                    {
                        playerPosition = value;

                        // Seeks the media player only when its position actually differs. The
                        // timer callback assigns the player's own position back here, so that path
                        // never re-seeks.
                        if (playerPosition.HasValue && mediaPlayer != null)
                        {
                            TimeSpan t = TimeSpan.FromSeconds(playerPosition.Value);

                            if (mediaPlayer.Position != t)
                            {
                                mediaPlayer.Position = t;
                            }

                        }
                        RaisePropertyChanged("PlayerPosition");
                        RaisePropertyChanged("PlayerPositionString");
                        RaisePropertyChanged("PlayerCanvasPosition");
                    }
                }
            }




            double playerSelectionStart;

            public double PlayerSelectionStart
            {
                get => playerSelectionStart;
                set
                {
                    if (playerSelectionStart != value)
                    {
                        playerSelectionStart = value;
                        RaisePropertyChanged("PlayerSelectionStart");
                        RaisePropertyChanged("UISelectionVisible");
                        RaisePropertyChanged("UISelectionX");
                        RaisePropertyChanged("UISelectionWidth");
                    }
                }
            }

            double playerSelectionEnd;

            public double PlayerSelectionEnd
            {
                get => playerSelectionEnd;
                set
                {
                    if (playerSelectionEnd != value)
                    {
                        playerSelectionEnd = value;
                        RaisePropertyChanged("PlayerSelectionEnd");
                        RaisePropertyChanged("UISelectionVisible");
                        RaisePropertyChanged("UISelectionX");
                        RaisePropertyChanged("UISelectionWidth");
                    }
                }
            }

            /// <summary>
            /// Collapsed when start and end are exactly equal, which is what a click without a drag
            /// produces.
            /// </summary>
            public Visibility UISelectionVisible
            {
                get
                {
                    var equal = Math.Abs(this.PlayerSelectionStart - this.PlayerSelectionEnd) == 0;
                    if (equal)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        return Visibility.Visible;
                    }
                }
            }

            public double UISelectionX
            {
                get
                {
                    var start = Math.Min(this.PlayerSelectionStart, this.PlayerSelectionEnd);
                    if (PlayerCanvasWidth > 0 && TotalSeconds > 0)
                    {
                        // Seconds to pixels, using whichever bound is smaller because the
                        // selection may be dragged backwards: start 15 s, width 600, total 60 s
                        // gives x = 150.
                        return start * PlayerCanvasWidth / TotalSeconds.Value;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Pixel width of the selection, from the absolute span. A 15 to 25 s selection on 600
            /// px for 60 s gives 100. It is 0 while the width or duration is unknown.
            /// </summary>
            public double UISelectionWidth
            {
                get
                {
                    var start = Math.Min(this.PlayerSelectionStart, this.PlayerSelectionEnd);
                    var end = Math.Max(this.PlayerSelectionStart, this.PlayerSelectionEnd);
                    var width = (end - start);
                    if (PlayerCanvasWidth > 0 && TotalSeconds > 0)
                    {
                        return width * PlayerCanvasWidth / TotalSeconds.Value;
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Playhead x in pixels. For example, position 30 s on a 600 px canvas for 60 s gives
            /// 300.
            /// </summary>
            public double PlayerCanvasPosition
            {
                get
                {
                    if (PlayerCanvasWidth > 0 && PlayerPosition.HasValue && TotalSeconds.HasValue)
                    {
                        return PlayerPosition.Value * PlayerCanvasWidth / TotalSeconds.Value;
                    }

                    return 0;
                }
            }

            double playerCanvasWidth;

            public double PlayerCanvasWidth
            {
                get => playerCanvasWidth;
                set
                {
                    if (playerCanvasWidth != value)
                    {
                        playerCanvasWidth = value;

                        RaisePropertyChanged("PlayerCanvasWidth");
                        // The playhead depends on the width, so bindings refresh after a resize.
                        RaisePropertyChanged("PlayerCanvasPosition");

                    }
                }
            }

            public long IdOfflineWork
            {
                get => idOfflineWork;
                set
                {
                    if (idOfflineWork != value)
                    {
                        idOfflineWork = value;
                        RaisePropertyChanged("IdOfflineWork");
                    }
                }
            }

            /// <summary>
            /// Waveform points are built in pairs sharing one x value, one for the column's maximum
            /// and one for its minimum, on a 0–255 vertical scale.
            /// </summary>
            List<Point> previewPoints = new List<Point>();

            public List<Point> PreviewPoints
            {
                get => previewPoints;
                set
                {
                    if (previewPoints != value)
                    {
                        previewPoints = value;

                        // An empty list is given a flat line at mid-height (y = 128) from x 0 to
                        // 0.1, so the waveform always has something to draw.
                        if (previewPoints != null && previewPoints.Count == 0)
                        {
                            previewPoints.Add(new Point(0, 128));
                            previewPoints.Add(new Point(0, 128));

                            previewPoints.Add(new Point(0.1, 128));
                            previewPoints.Add(new Point(0.1, 128));
                        }

                        RaisePropertyChanged("PreviewPoints");
                    }
                }
            }

            /// <summary>
            /// Formats to a tenth of a second: 75.3 s gives "1:15.3", and 8.25 s gives "8.2"
            /// because the milliseconds are divided by 100 with integer division.
            /// </summary>
            private string TimeSpanToString(TimeSpan t)
            {
                if (t.TotalMinutes >= 1)
                {
                    return $"{t.Minutes:#0}:{t.Seconds:00}.{t.Milliseconds / 100:0}";
                }
                else
                {
                    return $"{t.Seconds:#0}.{t.Milliseconds / 100:0}";
                }
            }

            public static readonly DependencyProperty AudioPlayerViewModelProperty =
                 DependencyProperty.Register("AudioPlayerViewModel", typeof(AudioPlayerViewModel), typeof(MediaPlayer),
                 new FrameworkPropertyMetadata(null, AudioPlayerViewModelChangedCallBack));

            private static AudioPlayerViewModel currentAudioPlayer;
            /// <summary>
            /// One player per process can be active. Assigning a different instance pauses the
            /// previous one through its Stop.
            /// </summary>
            public static AudioPlayerViewModel CurrentAudioPlayer
            {
                get => currentAudioPlayer;
                set
                {
                    if (currentAudioPlayer != value)
                    {
                        if (currentAudioPlayer != null)
                        {
                            currentAudioPlayer.Stop();
                        }

                        currentAudioPlayer = value;
                    }
                }
            }


            public bool HasMediaPlayer => mediaPlayer != null;

            private static void AudioPlayerViewModelChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
            {
                var obj = d as MediaPlayer;
                if (obj != null)
                {
                    var oValue = e.OldValue as AudioPlayerViewModel;
                    if (oValue != null)
                    {
                        oValue.PropertyChanged -= MediaPlayer_AudioPlayerViewModel_PropertyChanged;
                    }

                    var nValue = e.NewValue as AudioPlayerViewModel;
                    if (nValue != null)
                    {
                        nValue.PropertyChanged += MediaPlayer_AudioPlayerViewModel_PropertyChanged;
                    }
                }
            }

            private static void MediaPlayer_AudioPlayerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var avm = sender as AudioPlayerViewModel;
                if (avm != null)
                {

                }
            }


            /// <summary>
            /// Does nothing unless audio is attached and playback is stopped. If no media is loaded
            /// yet, it loads the DataFileValue first, which may download and convert synchronously.
            /// </summary>
            public void Play()
            {
                if (HasAudioAvailable && !IsPlaying)
                {
                    if (mediaPlayer == null || !mediaPlayer.HasAudio)
                    {
                        LoadDataFileValue();
                    }


                    CurrentAudioPlayer = this;
                    IsPlaying = true;

                    if (mediaPlayer != null)
                    {
                        var pos = mediaPlayer.Position.TotalSeconds;

                        // Playback at or within 0.2 s of the end restarts from the selection
                        // start. With TotalSeconds = 60, a position of 59.9 rewinds. When nothing
                        // is selected, the start is 0.
                        if (pos >= (this.TotalSeconds - 0.2))
                        {
                            mediaPlayer.Position = TimeSpan.FromSeconds(Math.Min(this.PlayerSelectionStart, this.PlayerSelectionEnd));
                        }
                        else
                        {
                            var max = Math.Max(this.PlayerSelectionStart, this.PlayerSelectionEnd);
                            // Playback that previously stopped at the selection end, within 0.1 s,
                            // replays the selection. With selection 10–20 s and the player at
                            // 19.95 s, it jumps back to 10 s.
                            if (max > 0 && Math.Abs(mediaPlayer.Position.TotalSeconds - max) <= 0.1)
                            {
                                mediaPlayer.Position = TimeSpan.FromSeconds(Math.Min(this.PlayerSelectionStart, this.PlayerSelectionEnd));
                            }
                            else if (PlayerPosition != null)
                            {
                                // Otherwise playback resumes where the UI playhead is, which may
                                // have been moved by a click on the canvas.
                                mediaPlayer.Position = TimeSpan.FromSeconds(PlayerPosition.Value);
                            }
                        }
                        mediaPlayer.Play();
                    }
                }
            }

            /// <summary>
            /// Pauses rather than stops the media player, so the position is kept for the next
            /// Play.
            /// </summary>
            public void Stop()
            {
                if (HasAudioAvailable && IsPlaying)
                {
                    // Makes this instance current; if another instance was current, that one is
                    // paused as well.
                    CurrentAudioPlayer = this;

                    if (mediaPlayer != null)
                    {
                        mediaPlayer.Pause();
                    }
                    if (IsPlaying)
                    {
                        IsPlaying = false;
                    }
                }
            }



            /// <summary>
            /// Set only after AttachPCMToPlayer wrote tempFilename; DisposeMediaPlayer then
            /// schedules that file for deletion and clears the flag.
            /// </summary>
            bool deleteTempFilename = false;
            string tempFilename;

            public AudioPlayerViewModel()
            {
                CreateMediaPlayer();
            }



            /// <summary>
            /// Tears down the player: it unhooks the events, stops and closes the player if a
            /// source was opened, and clears IsPlaying, which also drops the timer. The timer is
            /// disposed again below in case it survived.
            /// </summary>
            private void DisposeMediaPlayer()
            {

                Global.Action(() =>
                {
                    if (mediaPlayer != null)
                    {
                        mediaPlayer.MediaEnded -= MediaPlayer_MediaEnded;
                        mediaPlayer.MediaFailed -= MediaPlayer_MediaFailed;
                        mediaPlayer.MediaOpened -= MediaPlayer_MediaOpened;


                        if (mediaPlayer.Source != null)
                        {
                            mediaPlayer.Stop();
                            mediaPlayer.Close();
                        }
                        IsPlaying = false;
                        mediaPlayer = null;
                    }
                });
                if (mediaPlayerTimer != null)
                {
                    mediaPlayerTimer.Dispose();
                    mediaPlayerTimer = null;
                }

                if (deleteTempFilename)
                {
                    // Copies the name into a local so the scheduled deletion targets this file
                    // even if tempFilename is reassigned before the job runs.
                    var toDelete = this.tempFilename;

                    Global.JobSchedule.Add(1000, () =>
                    {
                        DeleteFile(toDelete);
                    });

                    deleteTempFilename = false;
                }
            }

            /// <summary>
            /// Every attach or load goes through here, so each source gets a fresh MediaPlayer with
            /// handlers attached exactly once.
            /// </summary>
            private void CreateMediaPlayer()
            {
                DisposeMediaPlayer();
                Global.Action(() =>
                {
                    mediaPlayer = new MediaPlayer();
                    mediaPlayer.MediaEnded += MediaPlayer_MediaEnded;
                    mediaPlayer.MediaFailed += MediaPlayer_MediaFailed;
                    mediaPlayer.MediaOpened += MediaPlayer_MediaOpened;
                });
            }

            private void MediaPlayer_MediaOpened(object sender, EventArgs e)
            {
                var mp = sender as MediaPlayer;
                if (mp != null)
                {
                    // The duration is read in a scheduled job rather than inside the event. The
                    // reading is null when the media reports no time span, and any exception
                    // leaves TotalSeconds as it was.
                    Global.JobSchedule.AddDispatcher(200, () =>
                    {
                        try
                        {
                            TotalSeconds = mp.NaturalDuration.HasTimeSpan ? mp.NaturalDuration.TimeSpan.TotalSeconds : (double?)null;
                        }
                        catch (Exception)
                        {

                        }
                    });
                }
            }

            private void MediaPlayer_MediaFailed(object sender, ExceptionEventArgs e)
            {

            }

            private void MediaPlayer_MediaEnded(object sender, EventArgs e)
            {
                Global.Action(() =>
                {
                    // Pins the playhead at the end before stopping, so the next Play sees a
                    // position within 0.2 s of the end and restarts from the selection start.
                    PlayerPosition = TotalSeconds;
                    Stop();
                });
            }

            /// <summary>
            /// Runs on a thread-pool thread, as System.Threading.Timer callbacks do. The player
            /// read and the property updates are handed to Global.ActionAsync, and mediaPlayer is
            /// checked again there because it may have been cleared in between.
            /// </summary>
            private void MediaPlayerTimer_Callback(object state)
            {
                if (IsPlaying && mediaPlayer != null)
                {
                    Global.ActionAsync(() =>
                    {
                        if (mediaPlayer != null)
                        {
                            PlayerPosition = mediaPlayer.Position.TotalSeconds;

                            // A selection longer than 0.01 s acts as a play range: reaching its
                            // later bound pauses playback and pins the playhead there, which
                            // Play's 0.1 s check turns into a replay.
                            if (Math.Abs(PlayerSelectionEnd - PlayerSelectionStart) > 0.01)
                            {
                                double max = Math.Max(PlayerSelectionStart, PlayerSelectionEnd);
                                if (max > 0 && PlayerPosition >= max)
                                {
                                    Stop();
                                    PlayerPosition = max;
                                }
                            }
                        }
                    });
                }
            }

            public void Dispose()
            {
                DisposeMediaPlayer();
            }

            /// <summary>
            /// Wraps raw PCM in the given format and writes it as a WAV file into a temp slot, then
            /// opens that file. Empty or null buffers leave HasAudioAvailable false.
            /// </summary>
            public void AttachPCMToPlayer(Stream buffer, int rate, int bits, int channels)
            {
                HasAudioAvailable = false;
                if (buffer?.Length > 0)
                {
                    WaveStream wavStream = new RawSourceWaveStream(buffer, new WaveFormat(
                                rate, bits, channels));

                    // Rewinds the buffer so the WAV writer copies the PCM data from its first
                    // byte.
                    buffer.Seek(0, SeekOrigin.Begin);

                    var newTempFilename = CleanAndGetTempAudioFile(".wav");
                    using (FileStream file = File.Open(newTempFilename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
                    {
                        WaveFileWriter.WriteWavFileToStream(file, wavStream);
                    }

                    AttachAudioToPlayer(new Uri(newTempFilename));
                    // These are set after AttachAudioToPlayer on purpose. Its DetachAudio call
                    // schedules the deletion of the previous temp file, and setting the flag
                    // earlier would delete the file just written instead.
                    deleteTempFilename = true;
                    tempFilename = newTempFilename;
                }
            }

            /// <summary>
            /// Clears the selection, position and duration, then opens the URI in a new player at
            /// full volume. The duration arrives later through MediaOpened.
            /// </summary>
            public void AttachAudioToPlayer(Uri uri)
            {
                DetachAudio();
                CreateMediaPlayer();
                mediaPlayer.Volume = 1;
                mediaPlayer.Open(uri);

                HasAudioAvailable = true;
            }

            /// <summary>
            /// Stores the file reference and, unless forceLoad is set, defers the download to the
            /// first Play. A metadata thumbnail fills the waveform on the thread pool, and a
            /// metadata duration fills TotalSeconds without opening any media.
            /// </summary>
            internal void AttachDataFileValue(DataFileValue dataFileValue, bool forceLoad = false)
            {
                this.DetachAudio();
                this.dataFileValue = dataFileValue;

                if (forceLoad)
                {
                    this.LoadDataFileValue();
                }
                else
                {
                    if (!string.IsNullOrEmpty(dataFileValue?.Metadata?.Audio?.Thumbnail))
                    {
                        Global.ThreadPool.Enqueue(() =>
                        {
                            this.PreviewPoints = LoadThumbnail(dataFileValue.Metadata.Audio.Thumbnail);
                            RaisePropertyChanged("PreviewPoints");
                        });

                        if (dataFileValue?.Metadata?.Audio?.Duration is not null)
                            this.TotalSeconds = (double?)(dataFileValue?.Metadata?.Audio?.Duration) / 1000;
                    }
                }
                // Set even when nothing is downloaded yet, so Play will attempt LoadDataFileValue.
                HasAudioAvailable = true;
            }

            /// <summary>
            /// Blocks on the download when no local copy exists yet. A zero-length download is
            /// deleted and nothing is opened. Only a .ogg download is converted and opened here;
            /// for other extensions a fresh player is created and left without a source.
            /// </summary>
            public void LoadDataFileValue()
            {
                if (dataFileValue != null && string.IsNullOrEmpty(dataFileValue.DownloadedFilename))
                {
                    dataFileValue.DownloadAsync(new FileInfo(dataFileValue.GetFilename()), IdOfflineWork, null).Wait();
                }

                if (dataFileValue != null && !string.IsNullOrEmpty(dataFileValue.DownloadedFilename))
                {
                    var toPlay = dataFileValue.DownloadedFilename;

                    var toPlayInfo = new FileInfo(toPlay);

                    if (toPlayInfo.Length == 0)
                    {
                        toPlayInfo.Delete();
                    }
                    else
                    {
                        CreateMediaPlayer();
                        var extension = Path.GetExtension(toPlay).ToLower();
                        if (extension == ".ogg")
                        {
                            // The converted WAV is cached next to the download as
                            // "<name>.ogg.wav". It is reused when it exists and is at least 44
                            // bytes, the size of a canonical WAV header.
                            var wavCache = toPlay + ".wav";
                            var wavCacheInfo = new FileInfo(wavCache);
                            if (!wavCacheInfo.Exists || wavCacheInfo.Length < 44)
                            {
                                using (var readStream = File.Open(toPlay, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    bool deleteWave = false;
                                    using (Stream destStream = wavCacheInfo.Open(FileMode.Create, FileAccess.Write, FileShare.None))
                                    {
                                        AudioOggEncode.ConvertToWav(readStream, destStream);
                                        // Output shorter than a WAV header holds no audio, so it
                                        // is deleted after the stream is closed, and the Exists
                                        // check below then skips playback.
                                        if (destStream.Length < 44)
                                        {
                                            deleteWave = true;
                                        }
                                    }

                                    if (deleteWave)
                                    {
                                        File.Delete(wavCache);
                                    }
                                }
                                // FileInfo caches its state, so it is refreshed to see the file
                                // just written or deleted.
                                wavCacheInfo.Refresh();
                            }

                            if (wavCacheInfo.Exists)
                            {
                                if (OnLoadRawAudioStream != null)
                                {
                                    using (WaveFileReader ws = new WaveFileReader(wavCache))
                                    {
                                        this.OnLoadRawAudioStream?.Invoke(this, ws, ws.WaveFormat.SampleRate, ws.WaveFormat.BitsPerSample, ws.WaveFormat.Channels);
                                    }
                                }
                                else
                                {
                                    // Peaks are computed from the WAV only when no waveform exists
                                    // yet, for example when no metadata thumbnail was loaded.
                                    if (this.PreviewPoints == null || this.PreviewPoints.Count == 0)
                                    {
                                        using (WaveFileReader ws = new WaveFileReader(wavCache))
                                        {
                                            this.PreviewPoints = new List<Point>();
                                            this.AppendPeakAudio(ws, ws.Position, ws.WaveFormat.SampleRate, ws.WaveFormat.BitsPerSample, ws.WaveFormat.Channels);
                                        }
                                    }

                                    mediaPlayer.Volume = 1;
                                    mediaPlayer.Close();
                                    mediaPlayer.Open(new Uri(wavCache));
                                    // Opening leaves the player paused at the start; Play sets the
                                    // position and starts it.
                                    mediaPlayer.Pause();
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Deletion failures are swallowed, so a file still in use simply stays behind.
            /// </summary>
            private void DeleteFile(string filename)
            {
                try
                {
                    if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Scans Noah_Audio_Temp_001, 002 and so on in the user temp folder and deletes each
            /// existing file it can. It returns the first name that did not exist when checked and
            /// stops once more than 20 free names are seen. If 001 and 002 exist, both are deleted
            /// and 003 is returned.
            /// </summary>
            private string CleanAndGetTempAudioFile(string extension)
            {
                string result = string.Empty;
                int freeSlots = 0;
                int i = 1;
                while (true)
                {
                    string file = Path.Combine(Global.GetLocalDataUserTempDirectory(), "Noah_Audio_Temp_" + i.ToString("#000") + extension);
                    if (!File.Exists(file))
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            result = file;
                        }
                        freeSlots++;
                        if (freeSlots > 20)
                        {
                            break;
                        }
                    }
                    else
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch
                        {
                        }
                    }
                    i++;
                }
                return result;
            }

            /// <summary>
            /// Resets the timeline to an empty state and releases the player, including scheduling
            /// deletion of any temp WAV this instance created.
            /// </summary>
            public void DetachAudio()
            {
                TotalSeconds = null;
                PlayerPosition = null;
                PlayerSelectionStart = 0;
                PlayerSelectionEnd = 0;
                dataFileValue = null;
                DisposeMediaPlayer();
            }

            /// <summary>
            /// Appends waveform columns from the stream starting at position, then restores the
            /// stream's original position even if reading fails. Only 16-bit audio adds points;
            /// other bit depths leave the waveform unchanged.
            /// </summary>
            public void AppendPeakAudio(Stream stream, long position, int rate, int bits, int channels)
            {
                var saveStream = stream.Position;

                stream.Seek(position, SeekOrigin.Begin);
                try
                {
                    const int pointsPerSecond = 50;

                    if (bits == 16)
                    {
                        float maxValue = 0;
                        float minValue = 0;
                        int indexColumn = 0;
                        // Each column covers rate / 50 sample values as enumerated by
                        // ReadCurrentSample: at 44100 Hz, 882 values per column.
                        int columnWidth = rate / pointsPerSecond;
                        foreach (float sample in AudioRecorderDialogViewModel.ReadCurrentSample(stream, bits, channels))
                        {
                            // The first value of each column resets both extremes, so nothing
                            // carries over from the previous column.
                            if (indexColumn == 0 || sample > maxValue)
                            {
                                maxValue = sample;
                            }
                            if (indexColumn == 0 || sample < minValue)
                            {
                                minValue = sample;
                            }

                            indexColumn++;

                            if (indexColumn >= columnWidth)
                            {
                                // Both points of a column use the list's current count as x, so
                                // successive columns sit at x = 0, 2, 4 and so on.
                                var x = PreviewPoints.Count;

                                // Maps a value from -1..1 onto 0..255: 1 gives 255, 0 gives 127.5
                                // and -1 gives 0.
                                PreviewPoints.Add(new Point(x, ((maxValue + 1d) / 2d) * 255d));
                                PreviewPoints.Add(new Point(x, ((minValue + 1d) / 2d) * 255d));

                                maxValue = 0;
                                minValue = 0;
                                indexColumn = 0;
                            }
                        }
                    }
                }
                finally
                {
                    stream.Seek(saveStream, SeekOrigin.Begin);
                }

                // The list is changed in place, so a property notification is raised explicitly
                // for bindings to redraw.
                Global.ActionAsync(() =>
                {
                    RaisePropertyChanged("PreviewPoints");
                });
            }
        }

        public static class AudioOggEncode
        {
            public static void ConvertToWav(Stream oggStream, Stream output)
            {
                FFMpegTools.ConvertOggToWav(oggStream, output);
            }

            /// <summary>
            /// Reads 8- or 16-bit interleaved PCM between sampleStart and sampleEnd, in frames,
            /// from a seekable buffer. It normalizes the result to the loudest sample, writes
            /// 16-bit WAV to memory and converts that to Ogg with metadata tags.
            /// </summary>
            public static void Encode(Stream buffer, Stream output, int rate, int bits, int channels, long sampleStart = -1, long sampleEnd = -1, float quality = 0.5f)
            {
                var bytesPerSample = bits / 8;


                if (sampleStart == -1)
                {
                    sampleStart = 0;
                }

                if (sampleEnd == -1)
                {
                    // Defaults to the last whole frame: 88200 bytes of 16-bit stereo hold 88200 /
                    // (2 × 2) = 22050 frames.
                    sampleEnd = buffer.Length / (bytesPerSample * channels);
                }

                float[][] samples = new float[channels][];
                long n = (sampleEnd - sampleStart);
                for (int ch = 0; ch < channels; ch++)
                {
                    samples[ch] = new float[n];
                }

                float peak = 0f;
                for (long i = 0; i < n; i++)
                {
                    float sample = 0;
                    for (int ch = 0; ch < channels; ch++)
                    {
                        // Byte offset of one channel's sample within a frame: for 16-bit stereo,
                        // frame 10, channel 1 lies at 10 × 4 + 2 = 42.
                        long position = (sampleStart + i) * bytesPerSample * channels + (ch * bytesPerSample);
                        buffer.Seek(position, SeekOrigin.Begin);

                        switch (bits)
                        {
                            case 8:
                                sample = ByteToSample(buffer.ReadByte());
                                break;
                            case 16:
                                var b0 = buffer.ReadByte();
                                var b1 = buffer.ReadByte();
                                // 16-bit samples are little-endian: the low byte is read first.
                                sample = ShortToSample((short)((b1 << 8) | b0));
                                break;
                        }
                        if (Math.Abs(sample) > peak)
                        {
                            peak = Math.Abs(sample);
                        }

                        samples[ch][i] = sample;
                    }
                }

                byte[] sourceData = new byte[n * 2 * channels];
                int idx = 0;
                for (int i = 0; i < n; i++)
                {
                    for (int ch = 0; ch < channels; ch++)
                    {
                        var value = samples[ch][i];
                        // Every sample is divided by the overall peak, so the loudest one becomes
                        // ±32767 and the rest scale with it.
                        var dest = (value / peak);
                        var max = (short)(dest * 32767);

                        // Written low byte first, matching the 16-bit little-endian format
                        // declared for the WAV below.
                        sourceData[idx] = (byte)(max & 0xFF);
                        sourceData[idx + 1] = (byte)((max >> 8) & 0xFF);
                        idx += 2;
                    }
                }


                using (RawSourceWaveStream st = new RawSourceWaveStream(new MemoryStream(sourceData), new WaveFormat(rate, 16, channels)))
                {
                    using (MemoryStream memStream = new MemoryStream())
                    {
                        WaveFileWriter.WriteWavFileToStream(memStream, st);

                        memStream.Seek(0, SeekOrigin.Begin);


                        // Tags embedded in the Ogg output: the encode time, the entry assembly
                        // name with the application version, and the current user's id and login,
                        // or "NULL" without a user.
                        var comments = new List<KeyValuePair<string, string>>();
                        comments.Add(new KeyValuePair<string, string>("date", DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss")));
                        comments.Add(new KeyValuePair<string, string>("encoded_by", Assembly.GetEntryAssembly().GetName().Name + " v" + Global.CurrentVersion));
                        comments.Add(new KeyValuePair<string, string>("NOAH_VERSION", Assembly.GetEntryAssembly().GetName().Name + " v" + Global.CurrentVersion));
                        comments.Add(new KeyValuePair<string, string>("NOAH_USER_ID", Global.User?.Id.ToString("N").ToUpper() ?? "NULL"));
                        comments.Add(new KeyValuePair<string, string>("NOAH_USER_LOGIN", Global.User?.Login ?? "NULL"));

                        FFMpegTools.ConvertWavToOgg(memStream, output, comments);
                    }
                }
            }

            /// <summary>
            /// Scales a signed 16-bit value into -1..1: -32768 gives -1.0 and 16384 gives 0.5.
            /// </summary>
            private static float ShortToSample(short value)
            {
                return ((float)value / 32768);
            }

            /// <summary>
            /// Reads the byte as two's complement and scales it by 128: 0x40 gives 0.5, 0xC0 gives
            /// -0.5 and 0x80 gives -1.0.
            /// </summary>
            private static float ByteToSample(int value)
            {
                if ((value & 0x80) != 0)
                {
                    // Negates the value modulo 256 to get its magnitude: for 0xC0 (192) this
                    // yields 64.
                    value = (~value + 1) & 0xFF;
                    return -((float)(value) / 128);
                }
                else
                {
                    return (float)(value) / 128;
                }
            }
        }
    }
}
