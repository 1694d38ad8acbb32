using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.Tools;
using UtilitiesLibrary.Data;
using CurrentVersion = Dornebex.Noah.Portable.NoahWebService.CurrentVersion;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Installs the latest version's changed files (FilesToUpdate, or all of LatestVersion's when it
    /// is null) and restarts the program. The service streams the files back through its callback
    /// (ReceiveBufferStream) into UpdateTemp/new; each file is checked against its published SHA-1,
    /// then the files in place move to UpdateTemp/old (a running program's files can be moved, not
    /// overwritten) and the new ones take their place. A "x.dll.delete" entry only moves "x.dll"
    /// away. Names travel encoded (HideString), as the version's answer has them.
    /// </summary>
    public partial class Update : NoahWindow
    {
        private const int ChunkSize = 64 * 1024;

        public static List<string> FilesToUpdate { get; set; }
        public static CurrentVersion LatestVersion { get; set; }

        private static string TempPath => Path.Combine(Global.ApplicationDirectory, "UpdateTemp");

        private readonly StaticEventNotifications.ReceiveBufferStreamHandler onReceiveBufferStream;
        private List<string> downloads;
        private long received;

        public Update()
        {
            InitializeComponent();
            // Kept in a field: the notification list holds its handlers weakly.
            onReceiveBufferStream = ReceiveBufferStream;
        }

        /// <summary>
        /// Clears what an earlier update left (run at start, before any file is hashed); files
        /// still in use stay until a later start.
        /// </summary>
        public static void RemoveTempPath()
        {
            try
            {
                if (Directory.Exists(TempPath))
                    Directory.Delete(TempPath, true);
            }
            catch (Exception ex)
            {
                Global.Log("Update", "Exception", ex.ToString());
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblVersion.Text = "Updating to version " + LatestVersion.VersionName;
            Global.ThreadPool.Enqueue(DoUpdate);
        }

        private void DoUpdate()
        {
            try
            {
                var files = (FilesToUpdate ?? LatestVersion.Files.Select(x => x.Filename).ToList())
                    .Where(x => GetTarget(x).StartsWith(Global.ApplicationDirectory + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)).ToList();
                downloads = files.Where(x => !x.EndsWith(".delete")).ToList();
                var newPath = Path.Combine(TempPath, "new");
                Directory.CreateDirectory(newPath);

                StaticEventNotifications.AddReceiveBufferStream(onReceiveBufferStream);
                try
                {
                    SetState("Downloading...");
                    if (downloads.Count > 0)
                    {
                        var company = HideString.Hide(Properties.Settings.Default.UpdateCompany);
                        Global.CallAPI(x =>
                        {
                            x.DownloadCurrentVersionPartial(company, HideString.Hide(LatestVersion.VersionName), downloads.Select(HideString.Hide).ToArray(), ChunkSize, Guid.NewGuid());
                            return true;
                        });
                    }
                    WaitForDownloads(newPath);
                }
                finally
                {
                    StaticEventNotifications.RemoveReceiveBufferStream(onReceiveBufferStream);
                }

                SetState("Installing...");
                var oldPath = Directory.CreateDirectory(Path.Combine(TempPath, "old")).FullName;
                foreach (var name in files)
                {
                    var target = GetTarget(name);
                    if (File.Exists(target))
                        File.Move(target, Path.Combine(oldPath, Guid.NewGuid().ToString("N")));
                    if (!name.EndsWith(".delete"))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Move(Path.Combine(newPath, name), target);
                    }
                }

                Global.Log("Update", null, $"Updated to {LatestVersion.VersionName}: {files.Count} files");
                Global.FlushLog();
                Process.Start(Assembly.GetExecutingAssembly().Location);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Global.Log("Update", "Exception", ex.ToString());
                NoahMessageBox.Show("The update failed." + Environment.NewLine + ex.Message, NoahMessageBox.TypeButton.Ok, NoahMessageBox.TypeIcon.Error);
                Global.FlushLog();
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// The local file an entry stands for ("bin/x.dll.delete" stands for "bin/x.dll").
        /// </summary>
        private static string GetTarget(string name)
        {
            if (name.EndsWith(".delete"))
                name = name.Substring(0, name.Length - ".delete".Length);
            return Path.GetFullPath(Path.Combine(Global.ApplicationDirectory, name));
        }

        /// <summary>
        /// The callbacks are one-way and may still come after the download call returns: waits
        /// (up to a minute) until every file has its published hash.
        /// </summary>
        private void WaitForDownloads(string newPath)
        {
            for (int i = 0; ; i++)
            {
                var missing = downloads.Where(name =>
                {
                    var file = new FileInfo(Path.Combine(newPath, name));
                    if (!file.Exists)
                        return true;
                    using (var stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        return !Cryptography.ToHexSHA1(stream).Equals(LatestVersion.Files.First(x => x.Filename == name).Hash, StringComparison.InvariantCultureIgnoreCase);
                }).ToList();
                if (missing.Count == 0)
                    return;
                if (i == 120)
                    throw new InvalidOperationException("Files not received: " + string.Join(", ", missing));
                Thread.Sleep(500);
            }
        }

        private void ReceiveBufferStream(string name, long offset, byte[] data)
        {
            name = HideString.Show(name);
            if (!downloads.Contains(name))
                return;
            var filename = Path.Combine(TempPath, "new", name);
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            using (var stream = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                stream.Write(data, 0, data.Length);
            }
            received += data.Length;
            SetState($"Downloading {Path.GetFileName(name)}... ({received / 1024:#,##0} KB)");
        }

        private void SetState(string text)
        {
            Global.ActionAsync(() => lblState.Text = text);
        }
    }
}
