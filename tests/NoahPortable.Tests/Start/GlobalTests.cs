/*
 * Tests the process-wide Global services against a fresh temporary application directory: calls to
 * an unreachable service, the log file, and the saved settings. These tests change shared state,
 * so GlobalCollection makes the classes in the Global collection run one after another. Each
 * GlobalTests instance points Global.ApplicationDirectory at its own folder, and Dispose undoes
 * that and deletes the folder.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Properties;
using Xunit;

namespace NoahPortable.Tests.Start
{
    /// <summary>
    /// Global is shared by the whole assembly: the tests that set it run one at a time.
    /// </summary>
    [CollectionDefinition("Global", DisableParallelization = true)]
    public class GlobalCollection
    {
    }

    [Collection("Global")]
    public class GlobalTests : IDisposable
    {
        /// <summary>
        /// A new folder name per instance, so each test's log starts empty.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));

        public GlobalTests()
        {
            Global.ApplicationDirectory = directory;
        }

        public void Dispose()
        {
            Global.ApplicationDirectory = null;
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        private string ReadLog()
        {
            // Buffered lines must be written out before the file is read. The file is Logs/<local
            // date>.log under the directory.
            Global.FlushLog();
            var file = Path.Combine(directory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            // FileShare.ReadWrite lets the file be read while the logger may still have it open.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void AFailedCallThrowsUnlessSilentThenItIsLoggedAndGivesDefault()
        {
            // The call reaches the closed port: the framework says CommunicationException, Mono SocketException.
            var error = Record.Exception(() => Global.CallAPI(x => x.KeepAlive()));
            Assert.True(error is CommunicationException || error is SocketException, error?.ToString());

            // With silentError the failure is logged instead of thrown, and the call gives false,
            // the default of its bool result.
            Assert.False(Global.CallAPI(x => x.KeepAlive(), silentError: true));
            Assert.Contains("Global CallAPI: ", ReadLog());
        }

        [Fact]
        public void EveryFormOfLogReachesTheFileOnFlush()
        {
            Global.Log("plain line");
            Global.Log("SplashScreen", null, "no {format} here");
            Global.Log("NoahThreadPool", "Exception", "Process: {0}", "boom");
            Global.Log(new InvalidOperationException("broken"));

            var log = ReadLog();
            // A bare message is written with an empty source and kind. With no arguments the
            // braces are written as they are, while given arguments are formatted into the
            // message.
            Assert.Contains("]  : plain line", log);
            Assert.Contains("SplashScreen : no {format} here", log);
            Assert.Contains("NoahThreadPool Exception: Process: boom", log);
            Assert.Contains(" Exception: System.InvalidOperationException: broken", log);
        }

        [Fact]
        public void TheMenuChoicesSurviveSaveAndReload()
        {
            var settings = Settings.Default;
            try
            {
                settings.AutoSaveMinutesOnline = 10;
                settings.AutoSaveMinutesOffline = 10;
                settings.CurrentTheme = AppThemeManager.BlueGrayColdTheme;
                settings.SoundBeepOnPressEnter = true;
                settings.DefaultInputAudioDevice = "USB microphone";
                settings.Save();
                settings.Reload();

                Assert.Equal(10, settings.AutoSaveMinutesOnline);
                Assert.Equal(10, settings.AutoSaveMinutesOffline);
                Assert.Equal(AppThemeManager.BlueGrayColdTheme, settings.CurrentTheme);
                Assert.True(settings.SoundBeepOnPressEnter);
                Assert.Equal("USB microphone", settings.DefaultInputAudioDevice);
            }
            finally
            {
                // Puts the settings back to their defaults even if an assertion failed.
                settings.Reset();
            }
        }
    }
}
