/*
 * Drives offline characterization works through the local SQLite store. Works are created with
 * their rows as JSON, reopened with or without recovery, committed, trashed, restored, deleted,
 * uploaded to an absent service, given files and backed up. One test also makes a work from an
 * online editor through its private members. The constructor sets the shared application
 * directory, company and user that the store and view models read. Dispose disposes every list
 * opened, clears those statics and removes the folder. The last test checks per-user auto-saves of
 * online editing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable;
using RecodeAccessionViewModel = Dornebex.Noah.Portable.Controls.Accessions.RecodeAccessionViewModel;
using Dornebex.Noah.Portable.Controls.CharacterizationOffline;
using Dornebex.Noah.Portable.Controls.Common;
using ObjectType = Dornebex.Noah.Portable.Controls.FileBrowser.ObjectType;
using Dornebex.Noah.Portable.Dialogs;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Newtonsoft.Json;
using NoahPortable.Tests.Characterization;
using Xunit;
using Directory = System.IO.Directory;
using File = System.IO.File;

namespace NoahPortable.Tests.Offline
{
    /// <summary>
    /// The offline works and auto-saves in their SQLite file, listed through the Characterization
    /// Offline window's view model. The editor's rows do not load under Mono (their fields start
    /// with WPF brushes): the works hold JSON in the editor's shape. No server answers here.
    /// </summary>
    [Collection("Global")]
    public class OfflineWorkTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every list opened through List is kept here so Dispose can release it.
        /// </summary>
        private readonly List<DialogViewModel> lists = new List<DialogViewModel>();

        public OfflineWorkTests()
        {
            Global.ApplicationDirectory = directory;
            Global.Company = new Company { Id = Guid.NewGuid() };
            Global.User = new User { Id = Guid.NewGuid(), Login = "tester" };
        }

        public void Dispose()
        {
            lists.ForEach(x => x.Dispose());
            Global.ApplicationDirectory = null;
            Global.Company = null;
            Global.User = null;
            try
            {
                // An IOException while deleting the folder is swallowed, so cleanup never fails a
                // test.
                Directory.Delete(directory, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Creates a work with rows 0 and 1 and passes 2 and 3, which the list later shows as its
        /// row and column counts. The company defaults to the current one, and the id of the work's
        /// data record comes back through workDataId.
        /// </summary>
        private static long NewWork(string name, out long workDataId, Guid? idCompany = null)
        {
            var rows = new Dictionary<int, string> { { 0, "{\"Row\":0}" }, { 1, "{\"Row\":1}" } };
            return CharacterizationOfflineDatabase.CreateWorkOffline(idCompany ?? Global.Company.Id, name, "{\"State\":0}", rows, 2, 3, out workDataId);
        }

        /// <summary>
        /// Each call builds a fresh list, of the trash or not, and reloads it at once, so it
        /// reflects the store as it is at that moment.
        /// </summary>
        private DialogViewModel List(bool trash = false)
        {
            var list = new DialogViewModel { ShowTrash = trash };
            lists.Add(list);
            list.ReloadCommand.Execute(null);
            return list;
        }

        [Fact]
        public void AWorkSavedOfflineReopensWithItsRowsItsRecoveryCopiesAndItsSavesToUpload()
        {
            var id = NewWork("Trial 7", out var workDataId);
            // With true, row 1 is stored for recovery only. Reopening without recovery still shows
            // the original row, and reopening with it shows this text.
            CharacterizationOfflineDatabase.SaveOfflineWorkDataItems(workDataId, new Dictionary<int, string> { { 1, "{\"Row\":\"auto\"}" } }, true);

            var row = List().Items.Single();
            // The auto-save shows in the list but does not yet call for an upload.
            Assert.Equal(("Trial 7", 2, 3, true, false), (row.Name, row.NumRows, row.NumColumns, row.HasAutoSave, row.NeedUpload));
            Assert.Equal("{\"Row\":1}", Reopen(id, false)[1]);
            Assert.Equal("{\"Row\":\"auto\"}", Reopen(id, true)[1]);

            // The editor's save: its state, the changed row and the values it commits.
            CharacterizationOfflineDatabase.AppendOfflineCommit(id, workDataId, "{\"State\":1}", new Dictionary<int, string> { { 0, "{\"Row\":\"saved\"}" } }, "[]", null);

            var items = Reopen(id, true);
            // The commit takes row 0. Row 1 is back to its original even when reopened with
            // recovery, so the commit dropped the auto-save.
            Assert.Equal(new[] { "{\"Row\":\"saved\"}", "{\"Row\":1}" }, items.OrderBy(x => x.Key).Select(x => x.Value));
            row = List().Items.Single();
            // One commit and none uploaded: the work now needs an upload and no longer has an
            // auto-save.
            Assert.Equal((1, 0, true, false), (row.TotalCommits, row.TotalCommitsUploaded, row.NeedUpload, row.HasAutoSave));
        }

        /// <summary>
        /// Loads a work with its rows keyed by row number and checks that the work belongs to the
        /// current company.
        /// </summary>
        private static Dictionary<int, string> Reopen(long id, bool runRecovery)
        {
            var work = CharacterizationOfflineDatabase.LoadWorkOffline(id, runRecovery, out var workData, out var items);
            Assert.Equal(Global.Company.Id, work.IdCompany);
            return items;
        }

        [Fact]
        public void TheListShowsTheCompanysWorksOutOfTheTrashAndTheTrashTheRestUntilDeleted()
        {
            var a = NewWork("A", out _);
            NewWork("B", out _);
            NewWork("Other company", out _, Guid.NewGuid());
            // The work's folder exists now so the test can show that deleting the work removes it.
            var folder = Directory.CreateDirectory(CharacterizationOfflineDatabase.GetWorkDirectory(a)).FullName;

            // The other company's work is not listed.
            Assert.Equal(new[] { "A", "B" }, List().Items.Select(x => x.Name).OrderBy(x => x));
            Assert.True(CharacterizationOfflineDatabase.MoveWorkToTrash(a, true));
            Assert.Equal("B", List().Items.Single().Name);
            var trashed = List(true).Items.Single();
            Assert.Equal("A", trashed.Name);
            // A trashed work carries a deletion time.
            Assert.NotNull(trashed.DeletedAt);

            // Passing false takes the work back out of the trash.
            Assert.True(CharacterizationOfflineDatabase.MoveWorkToTrash(a, false));
            Assert.Equal(2, List().Items.Count);

            Assert.True(CharacterizationOfflineDatabase.DeleteOfflineWork(a));
            Assert.False(Directory.Exists(folder));
            Assert.Equal("B", List().Items.Single().Name);
            Assert.Empty(List(true).Items);
            // Deleting the same work a second time returns false.
            Assert.False(CharacterizationOfflineDatabase.DeleteOfflineWork(a));
        }

        [Fact]
        public void TheNeedUploadBadgeCountsTheCompanysSavesNotUploadedNorLeftOutNorInTheTrash()
        {
            var other = NewWork("Other company", out var otherDataId, Guid.NewGuid());
            CharacterizationOfflineDatabase.AppendOfflineCommit(other, otherDataId, "{}", null, "[]", null);
            // Another company's unsent commit does not raise the badge.
            Assert.False(CharacterizationOfflineDatabase.GetNeedUpload());

            var id = NewWork("A", out var workDataId);
            CharacterizationOfflineDatabase.AppendOfflineCommit(id, workDataId, "{}", null, "[]", null);
            Assert.True(CharacterizationOfflineDatabase.GetNeedUpload());

            var row = List().Items.Single();
            // Setting the flag on the list row reaches the store: the work stops counting and the
            // pending count drops to zero.
            row.IgnoreUpload = true;
            Assert.False(CharacterizationOfflineDatabase.GetNeedUpload());
            Assert.Equal(0, List().WorksPendingForUpload);

            row.IgnoreUpload = false;
            CharacterizationOfflineDatabase.MoveWorkToTrash(id, true);
            // With the flag cleared again, a work in the trash still does not count.
            Assert.False(CharacterizationOfflineDatabase.GetNeedUpload());
        }

        [Fact]
        public void AnUploadThatCannotReachTheServiceKeepsTheWorkToUploadWithItsError()
        {
            var id = NewWork("A", out var workDataId);
            // One value with a group, a definition and a text value, serialized as the commit's
            // list of values.
            var values = new[] { new CharacterizationDataValue { IdCharacterizationGroup = Guid.NewGuid(), IdDataDefinition = Guid.NewGuid(), UIValue = "red" } };
            CharacterizationOfflineDatabase.AppendOfflineCommit(id, workDataId, "{}", null, JsonConvert.SerializeObject(values), null);
            var row = List().Items.Single();

            // With no service the upload ends, and the row keeps its first exception, still needs
            // an upload and is no longer uploading.
            CharacterizationOfflineDatabase.StartUpload(Global.Company.Id, new[] { id }, new UploadOfflineWorksPreferences()).Wait();

            Assert.False(CharacterizationOfflineDatabase.IsUploading);
            Assert.Equal((true, true, false), (row.HasError, row.NeedUpload, row.IsUploading));
            Assert.NotNull(row.FirstException);
            Assert.True(CharacterizationOfflineDatabase.GetNeedUpload());
        }

        [Fact]
        public void AFileKeptOfflineIsListedForItsObjectAndCountsAsASaveOfTheWork()
        {
            var id = NewWork("A", out _);
            // The pattern's @YEAR becomes the current year in the stored name, as the expected
            // P-year.jpg shows.
            var browser = new CharacterizationDialogViewModel.CharacterizationConceptFileBrowser { ObjectType = ObjectType.Accession, IdObject = Guid.NewGuid(), PhotoFilenamePattern = "P-@YEAR" };
            var photo = Path.Combine(directory, "IMG_001.jpg");
            File.WriteAllBytes(photo, new byte[] { 1, 2, 3 });

            var files = new OfflineWorkFilesDialogViewModel(id, browser);
            // As the editor passes a photo sent by the phone: the pattern names it.
            files.UploadFileCommand.Execute(Tuple.Create(photo, ".jpg", (string)null, (ProgressBarViewModel.SubTask)null, (Window)null, true));

            var name = $"P-{DateTime.Now:yyyy}.jpg";
            Assert.Equal(new[] { name }, files.ListFilesBeforeOpen);
            // A new view model for the same object lists the file, so it was stored and not only
            // held in memory. A different object lists nothing.
            Assert.Equal(new[] { name }, new OfflineWorkFilesDialogViewModel(id, browser).ListFilesBeforeOpen);
            Assert.Empty(new OfflineWorkFilesDialogViewModel(id, new CharacterizationDialogViewModel.CharacterizationConceptFileBrowser { ObjectType = ObjectType.Accession, IdObject = Guid.NewGuid() }).ListFilesBeforeOpen);
            var row = List().Items.Single();
            // The file counts toward the work and makes the work need an upload.
            Assert.Equal((1, true), (row.TotalFiles, row.NeedUpload));
            CharacterizationOfflineDatabase.DeleteOfflineWork(id);
        }

        [Fact]
        public void TheBackupCopiesTheDatabaseAndCleaningKeepsTheNewestBackups()
        {
            var backups = Path.Combine(directory, "LocalData", "Backups");
            // With no database file yet, the backup does nothing and creates no folder.
            CharacterizationOfflineDatabase.DoBackup(null);
            Assert.False(Directory.Exists(backups));

            NewWork("A", out _);
            double done = 0;
            // The progress callback is last given 1.
            CharacterizationOfflineDatabase.DoBackup(p => done = p);

            Assert.Equal(1, done);
            var backup = Directory.GetFiles(backups).Single();
            // The backup is a byte-for-byte copy of the store file.
            Assert.Equal(File.ReadAllBytes(Path.Combine(directory, "LocalData", "CharacterizationOffline.sqlite")), File.ReadAllBytes(backup));

            // Three empty files with older dates in their names sort below the real backup.
            // Keeping 2 leaves the real backup and the newest of the three.
            foreach (var day in new[] { "20200101", "20200102", "20200103" })
                File.WriteAllText(Path.Combine(backups, $"CharacterizationOffline_{day}_000000.sqlite"), string.Empty);
            CharacterizationOfflineDatabase.CleanBackups(2);
            Assert.Equal(new[] { Path.GetFileName(backup), "CharacterizationOffline_20200103_000000.sqlite" }, Directory.GetFiles(backups).Select(Path.GetFileName).OrderByDescending(x => x));
        }

        [Fact]
        public void GoingOfflineLeavesTheOnlineEditorNothingToAskWhenItCloses()
        {
            // The editor reads the company's configuration, so an empty one is set.
            Global.Company.Configuration = new CompanyConfiguration();
            var editor = Editor.Open(new[] { Editor.Definition("Plants", DataType.Int) }, "Plot 1", "Plot 2");
            try
            {
                editor.Items[0].Data[0].CurrentValue = "12";
                // A recode of an accession code is set on the second row's custom column, next to
                // the value changed in the first row.
                editor.Items[1].Concept.CustomColumnDataContext = new List<object> { new RecodeAccessionViewModel { OldCode = "A1", NewCode = "A2" } };
                var job = typeof(CharacterizationDialogViewModel);
                job.GetField("offlineName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, "Trial 7");

                // "Work offline" once named: the work is made with the rows' changes, then this editor
                // closes and the work opens, as far as Mono goes (it lacks PropertyChangedEventManager).
                ((System.Threading.Tasks.Task)job.GetMethod("offlineConcent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null)).Wait();
                // The work is listed under the given name.
                Assert.Equal("Trial 7", List().Items.Single().Name);
                // Reflection wraps the failure in TargetInvocationException, so the test checks
                // the inner exception.
                var open = Assert.Throws<TargetInvocationException>(() => job.GetMethod("MainUIWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null));
                Assert.IsType<NotImplementedException>(open.InnerException);

                // Its close asks nothing and closes.
                var close = new WindowTitleBarOnCloseEventArgs();
                // False here means closing showed no message, and the close was not cancelled.
                Assert.False(Editor.UpToItsMessage(() => editor.OnCloseCommand.Execute(close)));
                Assert.False(close.Cancel);
            }
            finally
            {
                // The shared dispatcher is cleared whatever happened, so later tests in the
                // collection do not inherit it.
                Global.Dispatcher = null;
            }
        }

        [Fact]
        public void AWorkWhosePhotoCannotBeFetchedSaysSoAndTheEditorKeepsItsChanges()
        {
            Global.Company.Configuration = new CompanyConfiguration();
            var editor = Editor.Open(new[] { Editor.Definition("Plants", DataType.Int), Editor.Definition("Photo", DataType.Photo) }, "Plot 1");
            try
            {
                var cells = editor.Items[0].Data;
                cells[0].CurrentValue = "12";
                // A photo kept on the server, whose bytes the work must fetch.
                cells[1].CurrentValue = new DataFileValue { Id = Guid.NewGuid() };
                var job = typeof(CharacterizationDialogViewModel);
                job.GetField("offlineName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(editor, "Trial 8");

                var makeWork = job.GetMethod("offlineConcent", BindingFlags.NonPublic | BindingFlags.Instance);
                // Making the work shows a message, since the photo's bytes cannot be fetched
                // without a service.
                Assert.True(Editor.UpToItsMessage(() => ((System.Threading.Tasks.Task)makeWork.Invoke(editor, null)).GetAwaiter().GetResult()));
                // The editor stays open with its changes (no work opens, which Mono could not show).
                job.GetMethod("MainUIWork", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, null);
                // IsChanged is still non-zero, so the edit in row 0 survives.
                Assert.NotEqual(0, cells[0].IsChanged);
            }
            finally
            {
                Global.Dispatcher = null;
            }
        }

        [Fact]
        public void AnAutoSaveIsListedForItsUserUntilItsRowsAreSavedOrItIsDeleted()
        {
            var user = Global.User.Id;
            // A null id creates an auto-save and returns its id. Passing that id back updates the
            // same record instead of making another.
            var id = AutoSaveOnlineDatabase.SaveAutoSave(null, user, "Trial 7", "{\"State\":0}", new Dictionary<int, string> { { 0, "a" } });
            Assert.Equal(id, AutoSaveOnlineDatabase.SaveAutoSave(id, user, "Trial 7", "{\"State\":1}", new Dictionary<int, string> { { 3, "b" } }));
            // Trial 8 is saved with no rows.
            var saved = AutoSaveOnlineDatabase.SaveAutoSave(null, user, "Trial 8", "{}", null).Value;
            // Another user's record is never listed for this user.
            AutoSaveOnlineDatabase.SaveAutoSave(null, Guid.NewGuid(), "Someone else's", "{}", null);

            // It holds the editor's changed rows as they stand now: row 0, changed at the first auto-save, is not any more.
            Assert.Equal("{\"State\":1}", AutoSaveOnlineDatabase.LoadAutoSave(id.Value, out var items));
            Assert.Equal(new[] { 3 }, items.Keys);

            // The editor's online save went through: the record keeps nothing, and the next start cleans it.
            AutoSaveOnlineDatabase.DeleteAutoSaveData(saved);
            AutoSaveOnlineDatabase.CleanAutoSave(user);
            // Only Trial 7 remains: Trial 8 was emptied and then cleaned, and the other user's
            // record is not listed.
            Assert.Equal(new[] { "Trial 7" }, AutoSaveOnlineDatabase.ListAutoSave(user).Select(x => x.Name));
            // The cleaned record can no longer be loaded.
            Assert.Null(AutoSaveOnlineDatabase.LoadAutoSave(saved, out _));

            AutoSaveOnlineDatabase.DeleteAutoSave(id.Value);
            Assert.Empty(AutoSaveOnlineDatabase.ListAutoSave(user));
        }
    }
}
