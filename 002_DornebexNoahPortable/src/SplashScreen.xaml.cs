/*
 * Drives application start-up from a splash window. Once loaded, it queues a job that tests the
 * server connection, can strip Zone.Identifier streams from program binaries, and, when updates
 * are enabled, compares the server's file list and hashes with SHA1 hashes of the local files. If
 * anything differs, or Ctrl+Alt is held, it hands over to the Update window. Otherwise, and
 * whenever the server is unreachable, LaunchLogin runs optional database backups, starts the
 * Bluetooth listener and opens Login. A second job kills WindowsCamera processes. Status text
 * reaches the label through SetState.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using UtilitiesLibrary.Data;
using DataModels = Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable
{
    public partial class SplashScreen : NoahWindow
    {
        public string[] Args { get; set; }

        public SplashScreen()
        {
            InitializeComponent();
            this.lblVersion.Text = $"v{Global.CurrentVersion}";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer the whole start-up sequence is skipped.
            if (Global.IsInDesignMode)
                return;

            App.ThemeManager.ChangeTheme(Properties.Settings.Default.CurrentTheme);
            Global.ActivateWindow(this, 0, 5);

            this.SetState("Please, wait while checking files...");

            // The start-up work runs as a scheduled job rather than in this handler; every path
            // through it ends in LaunchLogin, the Update window or Environment.Exit(1).
            Global.JobSchedule.Add(105, () =>
            {
                try
                {
                    Update.RemoveTempPath();
                    this.SetState("Connecting to server...");
                    Global.Log("SplashScreen", null, "TestInternetConnectionToNoah.DoTest()");
                    Global.TestInternetConnectionToNoah.DoTest();
                    // A null ConnectionAvailable counts as unavailable; then the API is never
                    // started, the update check is skipped and login is launched at once.
                    if (!(Global.TestInternetConnectionToNoah.ConnectionAvailable ?? false))
                    {
                        Global.Log("SplashScreen", null, "Returned FALSE => TestInternetConnectionToNoah.DoTest()");
                        this.LaunchLogin();
                        return;
                    }
                    Global.StartAPI(true);

                    this.SetState("Removing ZoneIdentifiers...");
                    if (Properties.Settings.Default.RemoveZoneIdentifierFromFiles)
                    {
                        this.RemoveZoneIdentifier(Global.ApplicationDirectory, this);
                    }

                    this.SetState("Checking updates...");

                    if (App.CheckUpdate)
                    {
                        Global.Log("SplashScreen", "UpdateCompany", Properties.Settings.Default.UpdateCompany);
                        if (!string.IsNullOrEmpty(Properties.Settings.Default.UpdateCompany))
                        {
                            try
                            {
                                Global.Log("SplashScreen", null, "Checking for updates...");

                                this.SetState("Checking files from current version...");
                                var lastVersion = Global.CallAPI((x) => x.GetCurrentVersion(Tools.HideString.Hide(Properties.Settings.Default.UpdateCompany)));

                                // A null or zero-Length reply closes the API, shows an error and
                                // ends the process with exit code 1.
                                if (lastVersion == null || lastVersion.Length == 0)
                                {
                                    Global.Log("SplashScreen", null, "Update not available");
                                    Global.CloseAPI();
                                    Dialogs.NoahMessageBox.Show("Update not available",
                                                                Dialogs.NoahMessageBox.TypeButton.Ok,
                                                                Dialogs.NoahMessageBox.TypeIcon.Error);
                                    Environment.Exit(1);
                                    return;
                                }
                                // The API is closed and restarted with false before the rest of
                                // the check. The KeepAlive call reports no error if it cannot reach
                                // the server.
                                Global.CloseAPI();
                                Global.StartAPI(false);
                                Global.CallAPI(x => x.KeepAlive(), silentError: true);

                                // Names and hashes arrive encoded with HideString and are decoded
                                // in place, so the comparisons below work on plain values.
                                this.SetState("Processing strings...");
                                lastVersion.VersionName = Tools.HideString.Show(lastVersion.VersionName);
                                lastVersion.Hash = Tools.HideString.Show(lastVersion.Hash);
                                foreach (var file in lastVersion.Files)
                                {
                                    file.Filename = Tools.HideString.Show(file.Filename);
                                    file.Hash = Tools.HideString.Show(file.Hash);
                                }


                                Global.Log("SplashScreen", null, "Checking files state...");
                                var needDownload = new List<string>();
                                var needReasions = new List<string>();
                                // Local files are hashed once up front; each pair holds a relative
                                // forward-slash path and its SHA1 hex hash.
                                var oldFilenames = this.GetLastDownloadUpdateFiles();
                                foreach (var item in lastVersion.Files)
                                {
                                    var reason = string.Empty;
                                    this.SetState($"Checking file: {Path.GetFileNameWithoutExtension(item.Filename)} ...");
                                    var filename = Path.Combine(Global.ApplicationDirectory, item.Filename);
                                    var extension = Path.GetExtension(filename);
                                    // An entry ending in .delete names a file to be removed, so
                                    // the suffix is dropped and the check looks at the file
                                    // itself.
                                    if (".delete".Equals(extension))
                                        filename = Path.Combine(Path.GetDirectoryName(filename), Path.GetFileNameWithoutExtension(filename));
                                    // Entries that resolve outside the application directory, for
                                    // example through '..' segments, are logged and skipped.
                                    if (!IsInsideDirectory(Global.ApplicationDirectory, filename))
                                    {
                                        Global.Log("SplashScreen", null, $"Skipping file outside application directory: {item.Filename}");
                                        continue;
                                    }
                                    var fileInfo = new FileInfo(filename);

                                    var needsDownload = false;
                                    // For removal entries a download is needed only while the
                                    // named file still exists; a leftover copy carrying the
                                    // .delete suffix on disk is deleted here, and no reason text
                                    // is recorded.
                                    if (".delete".Equals(extension))
                                    {
                                        if (fileInfo.Exists)
                                        {
                                            needsDownload = true;
                                        }
                                        if (File.Exists($"{filename}.delete"))
                                        {
                                            File.Delete($"{filename}.delete");
                                        }
                                    }
                                    else
                                    {
                                        if (!".delete".Equals(extension))
                                        {
                                            if (!fileInfo.Exists)
                                                needsDownload = true;
                                        }

                                        // Any other entry needs download when the file is missing,
                                        // when it has no local hash (it could not be read or lies
                                        // under Logs or LocalData), or when the hashes differ
                                        // ignoring case.
                                        var previousData = oldFilenames.Where(x => x.Item1.Equals(item.Filename, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
                                        if (previousData == null || !previousData.Item2.Equals(item.Hash, StringComparison.InvariantCultureIgnoreCase))
                                            needsDownload = true;

                                        if (needsDownload)
                                        {
                                            // With no local hash the reason reads like
                                            // 'dir/file.dll -> Current: NULL, UpdateHash: …'.
                                            reason = $"{item.Filename} -> Current: {(previousData == null || previousData.Item2 == null ? "NULL" : previousData.Item2)}, UpdateHash: {item.Hash}";
                                        }
                                    }
                                    if (needsDownload)
                                    {
                                        needDownload.Add(item.Filename);
                                        needReasions.Add(reason);
                                    }
                                }
                                if (needDownload.Count > 0)
                                {
                                    Global.Log("SplashScreen", null, "Need download =>" + string.Join("\r\n", needReasions));
                                }

                                Global.Log("SplashScreen", null, needDownload?.Count > 0 ? $"Number of files changed: {needDownload.Count}" : "None file changed");

                                // The list is handed to Update before the UI decision; a forced
                                // update replaces it with null.
                                Update.FilesToUpdate = needDownload;

                                var forceUpdate = false;
                                var resume = true;
                                // Reading keyboard state and creating the window happen on the UI
                                // thread via Dispatcher.Invoke; the resume flag carries the
                                // outcome back to this job.
                                this.Dispatcher.Invoke(() =>
                                {
                                    // Exactly Ctrl+Alt, with no other modifier, forces the Update
                                    // window even when no file changed.
                                    if (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control))
                                    {
                                        forceUpdate = true;
                                        Update.FilesToUpdate = null;
                                    }
                                    if (lastVersion != null && (needDownload.Count > 0 || forceUpdate))
                                    {
                                        Update.LatestVersion = lastVersion;
                                        var window = new Update();
                                        window.Show();
                                        Application.Current.MainWindow = window;
                                        // Update becomes the main window before this one closes.
                                        this.Close();
                                        resume = false;
                                    }
                                });
                                // When Update took over, the job ends here without closing the API
                                // or launching Login.
                                if (!resume)
                                    return;
                            }
                            catch (Exception ex)
                            {
                                // Errors inside the update check are fatal as well: logged, shown,
                                // then exit code 1.
                                Global.Log("SplashScreen", null, "Exception checking updates: " + ex.ToString());
                                Dialogs.NoahMessageBox.Show(ex.ToString(),
                                                            Dialogs.NoahMessageBox.TypeButton.Ok,
                                                            Dialogs.NoahMessageBox.TypeIcon.Error);
                                Environment.Exit(1);
                            }
                        }
                        else
                        {
                            Global.Log("SplashScreen", null, "No update directory configured");
                            this.SetState("No update directory configured...");
                        }
                    }
                    else
                    {
                        Global.Log("SplashScreen", null, "Skipping update");
                        this.SetState("Skipping update...");
                    }
                }
                catch (Exception ex)
                {
                    Global.Log("SplashScreen", "Exception", ex.ToString());
                    Dialogs.NoahMessageBox.Show(ex.ToString(),
                                                Dialogs.NoahMessageBox.TypeButton.Ok,
                                                Dialogs.NoahMessageBox.TypeIcon.Error);
                    Environment.Exit(1);
                }
                // Reached when updates are skipped, not configured, or found nothing to download.
                Global.CloseAPI();
                this.LaunchLogin();
            });
            // Separate job: up to 10 passes, each killing every WindowsCamera process and waiting
            // up to 3000 ms for each to exit. It stops at the first pass that finds none, and
            // failures are logged and retried on the next pass.
            Global.JobSchedule.Add(1000, () =>
            {
                for (int i = 0; i < 10; i++)
                {
                    var exists = false;
                    foreach (var process in Process.GetProcessesByName("WindowsCamera").ToArray())
                    {
                        exists = true;
                        try
                        {
                            process.Kill();
                            process.WaitForExit(3000);
                        }
                        catch (Exception ex)
                        {
                            Global.Log($"Exception closing WindowsCamera: " + ex.ToString());
                        }
                    }
                    if (!exists)
                        break;
                }
            });
        }

        private void LaunchLogin()
        {
            // The backup and Bluetooth steps run on Global.ThreadPool, while the Login window
            // itself is created through Global.Action.
            Global.ThreadPool.Enqueue(() =>
            {
                // Missing settings default to no backups and 14 kept; a value that is not a valid
                // bool or int makes Parse throw.
                var backup = bool.Parse(ConfigurationManager.AppSettings["CharacterizationDB_DoBackups"] ?? "false");
                var keepBackups = int.Parse(ConfigurationManager.AppSettings["CharacterizationDB_KeepBackups"] ?? "14");
                if (backup)
                {
                    this.SetState("Backup offline database... ");
                    Tools.CharacterizationOfflineDatabase.DoBackup((p) =>
                    {
                        // Progress p is scaled by 100, so 0.4567 shows as '45.7 %' with the
                        // '##0.0' format.
                        this.SetState($"Backup offline database... {(p * 100).ToString("##0.0")} %");
                    });
                    this.SetState("Cleaning old backups... ");
                    Tools.CharacterizationOfflineDatabase.CleanBackups(keepBackups);
                }
                if (Global.BluetoothListener != null)
                {
                    if (Global.BluetoothListener.IsBluetoothAvailable)
                    {
                        this.SetState("Starting bluetooth services... ");
                        Global.Log("SplashScreen", null, "Starting bluetooth services... ");
                    }
                    else
                    {
                        Global.Log("SplashScreen", null, "Not Global.BluetoothListener.IsBluetoothAvailable");
                    }
                    // The listener is started whether or not Bluetooth reports itself available;
                    // only the log text differs.
                    Global.BluetoothListener.Start();
                }
                else
                {
                    Global.Log("SplashScreen", null, "Bluetooth services disabled");
                }
                this.SetState("Starting... ");
                Global.Action(() =>
                {
                    var window = new Login();
                    window.Show();
                    this.Close();
                });
            });
        }


        /// <summary>
        /// Normalizes the base to a full path ending in exactly one separator before the prefix
        /// test. With base C:\App, C:\App\x matches but C:\AppData\x does not. The comparison
        /// ignores case, and an empty base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private void SetState(string text)
        {
            // The label is set through Global.Action, the same helper LaunchLogin uses to create
            // the Login window, so this can be called from the scheduled jobs.
            Global.Action(() =>
            {
                this.lblState.Text = text;
            });
        }

        private List<Tuple<string, string>> GetLastDownloadUpdateFiles()
        {
            var result = new List<Tuple<string, string>>();
            Global.Log("SplashScreen", null, "Calculating hashes");
            // Relative names are cut at ApplicationDirectory.Length + 1, which skips the separator
            // after the base; backslashes become '/' to match the server's file names.
            var startIndexOfRelativeName = Global.ApplicationDirectory.Length + 1;

            // Logs and LocalData are matched by exact full path as directories are dequeued, so
            // their whole subtrees are skipped.
            var ignoreDirs = new HashSet<string>();
            ignoreDirs.Add(Path.Combine(Global.ApplicationDirectory, "Logs"));
            ignoreDirs.Add(Path.Combine(Global.ApplicationDirectory, "LocalData"));

            var dirs = new Queue<string>();
            dirs.Enqueue(Global.ApplicationDirectory);

            // Breadth-first walk over the application tree, using a queue instead of recursion.
            while (dirs.Count > 0)
            {
                var dir = dirs.Dequeue();
                if (ignoreDirs.Contains(dir))
                    continue;
                var files = Directory.GetFiles(dir);
                foreach (var file in files)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);
                        // Files are opened read-only with read sharing; any that fail to open or
                        // hash are logged and left out, which makes the update check treat them as
                        // needing download.
                        using (var stream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            var sha1 = Cryptography.ToHexSHA1(stream);
                            result.Add(new Tuple<string, string>(file.Substring(startIndexOfRelativeName).Replace('\\', '/'), sha1));
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Log("SplashScreen", "Exception", ex.ToString());
                    }
                }
                var subdirs = Directory.GetDirectories(dir);
                foreach (var subdir in subdirs)
                {
                    dirs.Enqueue(subdir);
                }
            }

            return result;
        }

        /// <summary>
        /// Breadth-first walk from directory that strips Zone.Identifier alternate streams from
        /// .dll, .exe, .bat and .pdb files, reporting progress to splashScreen. A cache of per-file
        /// fingerprints lets unchanged files be skipped on later runs.
        /// </summary>
        public void RemoveZoneIdentifier(string directory, SplashScreen splashScreen)
        {
            var prefix = "Removing ZoneIdentifier: ";
            var pending = new Queue<Tuple<int, string>>();
            // Each queue entry carries its depth; level 0 is the starting directory itself.
            pending.Enqueue(new Tuple<int, string>(0, directory));

            var wasUpdated = false;

            var data = GetZoneIdentifierLastCheck();
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                var level = current.Item1;
                var currentNameDir = current.Item2;

                // Queued paths that do not begin with the starting directory string are skipped.
                if (!currentNameDir.StartsWith(directory))
                    continue;

                var files = Directory.GetFiles(currentNameDir);
                foreach (var filename in files)
                {
                    var fileinfo = new FileInfo(filename);
                    if (string.Equals(fileinfo.Extension, ".DLL", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(fileinfo.Extension, ".EXE", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(fileinfo.Extension, ".BAT", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(fileinfo.Extension, ".PDB", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Cache keys are the full name with the directory prefix cut off; a file
                        // whose stored hash equals its current one was handled before and is
                        // skipped.
                        var fileName = fileinfo.FullName.Substring(directory.Length);
                        var hash = this.GetZoneIdentifierHash(fileinfo);

                        if (data.ContainsKey(fileName))
                        {
                            if (data[fileName] == hash)
                                continue;
                        }

                        try
                        {
                            var found = false;
                            foreach (var alternateStream in Noah.Lib.Tools.Ntfs.FileSystem.ListAlternateDataStreams(fileinfo))
                            {
                                if (alternateStream.Name == "Zone.Identifier")
                                {
                                    found = true;
                                    alternateStream.Delete();
                                    splashScreen.SetState(prefix + $"{fileinfo.Name}: Deleting zone-identifier...");
                                }
                            }
                            // After a removal, LastWriteTimeUtc is set to now and, after Refresh,
                            // the hash is recomputed so the cache records the state after removal.
                            if (found)
                            {
                                fileinfo.LastWriteTimeUtc = DateTime.UtcNow;
                                fileinfo.Refresh();
                                hash = this.GetZoneIdentifierHash(fileinfo);
                            }
                        }
                        catch (Exception ex)
                        {
                            // On failure the error is shown, but the file's hash is still cached
                            // below, so it is not retried until its times or length change.
                            splashScreen.SetState(prefix + $"{fileinfo.Name}: Exception: {ex.ToString()}");
                        }
                        // Remove then Add replaces any stale entry, and every handled file marks
                        // the cache for saving.
                        if (data.ContainsKey(fileName))
                        {
                            data.Remove(fileName);
                        }
                        data.Add(fileName, hash);
                        wasUpdated = true;
                    }
                    else
                    {
                        splashScreen.SetState(prefix + $"{fileinfo.Name}: Skipping...");
                    }
                }
                var subdirs = Directory.GetDirectories(currentNameDir);
                foreach (var subdir in subdirs)
                {
                    var name = Path.GetFileName(subdir);
                    splashScreen.SetState(prefix + $"Directory: {name}...");
                    // Resources, Logs and LocalData are skipped only directly under the root;
                    // folders with those names deeper down are still walked.
                    if (level == 0 && (string.Equals(name, "Resources", StringComparison.InvariantCultureIgnoreCase)
                                    || string.Equals(name, "Logs", StringComparison.InvariantCultureIgnoreCase)
                                    || string.Equals(name, "LocalData", StringComparison.InvariantCultureIgnoreCase)))
                        continue;
                    pending.Enqueue(new Tuple<int, string>(level + 1, subdir));
                }
            }
            // The cache file is rewritten only when at least one entry was added or replaced.
            if (wasUpdated)
                this.SaveZoneIdentifierLastCheck(data);
        }

        private string GetZoneIdentifierHash(FileInfo fileInfo)
        {
            // Fingerprint of creation time in ticks, last write time in its default string form,
            // and length, hashed with MD5; a change to any of these makes the file be checked
            // again.
            return Cryptography.ToHexMD5($"{fileInfo.CreationTimeUtc.Ticks}:{fileInfo.LastWriteTimeUtc}:{fileInfo.Length}");
        }

        private FileInfo ZoneIdentifierLastCheckFilename()
        {
            // The cache lives in Resources, which RemoveZoneIdentifier does not walk at the top
            // level.
            var filename = new FileInfo(Path.Combine(Global.ApplicationDirectory, "Resources", "ZoneIdentifier.cache"));
            return filename;
        }

        private Dictionary<string, string> GetZoneIdentifierLastCheck()
        {
            var result = new Dictionary<string, string>();
            var filename = this.ZoneIdentifierLastCheckFilename();
            if (!filename.Exists)
                return result;
            using (var sr = new StreamReader(filename.OpenRead(), true))
            {
                string line;
                // Each line is 'key,value'; lines that do not split into exactly two fields are
                // ignored, and for duplicate keys the first wins.
                while ((line = sr.ReadLine()) != null)
                {
                    var v = line.Split(',');
                    if (v.Length == 2)
                    {
                        if (!result.ContainsKey(v[0]))
                            result.Add(v[0], v[1]);
                    }
                }
            }
            return result;
        }

        private void SaveZoneIdentifierLastCheck(Dictionary<string, string> data)
        {
            var filename = this.ZoneIdentifierLastCheckFilename();
            // Creates Resources if needed; FileMode.Create truncates the old cache, and entries
            // are written as UTF-8 'key,value' lines.
            filename.Directory.Create();

            using (var outFile = new StreamWriter(filename.Open(FileMode.Create, FileAccess.Write, FileShare.None), Encoding.UTF8))
            {
                foreach (var z in data)
                {
                    outFile.Write(z.Key);
                    outFile.Write(',');
                    outFile.Write(z.Value);
                    outFile.WriteLine();
                }
            }
        }
    }
}
