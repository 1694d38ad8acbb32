/*
 * Checks the helpers on the web-service contract types. Each test builds its objects in memory and
 * asserts one rule: the order of pedigree origins, a static switch that keeps PedigreeInfo out of
 * the JSON, the denomination text, lookups in trials and profiles, multi-enum groups, colour-rule
 * matching, loading a data value from history, and the photo-pack tree of file values. No service
 * is called. The last test also expects the offline file-name call to leave its folder on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dornebex.Noah.Portable.NoahWebService;
using Newtonsoft.Json;
using Xunit;

namespace NoahPortable.Tests.NoahWebService
{
    public class ContractRulesTests
    {
        /// <summary>
        /// Builds a file value with a fresh id. Passing no photos leaves PhotoPack null rather than
        /// empty, so that null tells a plain photo from a pack. Photos passed in become the pack's
        /// items, and they can hold packs of their own to any depth.
        /// </summary>
        private static DataFileValue Photo(string name, bool toDelete = false, params DataFileValue[] pack)
        {
            return new DataFileValue
            {
                Id = Guid.NewGuid(),
                Name = name,
                Metadata = new DataFileValueMetadata
                {
                    IsToDelete = toDelete,
                    PhotoPack = pack.Length == 0 ? null : new DataFileValueMetadata.PhotoPackMetadata { Items = pack }
                }
            };
        }

        [Fact]
        public void PedigreeOrdersFemaleBranchFirstKeepingOrderInsideBranch()
        {
            // C comes first but is male. The expected A, B, C shows the female origins moved
            // ahead, with A still before B as given.
            var origins = new[]
            {
                new AccessionOrigin { Code = "C", Branch = AccessionOriginBranch.Male },
                new AccessionOrigin { Code = "A", Branch = AccessionOriginBranch.Female },
                new AccessionOrigin { Code = "B", Branch = AccessionOriginBranch.Female },
            };

            var ordered = new AccessionPedigreeInfo().GetOrderedOrigins(origins, new Accession());

            Assert.Equal(new[] { "A", "B", "C" }, ordered.Select(x => x.Code));
        }

        [Fact]
        public void AccessionJsonLeavesPedigreeOutOnlyWhileAsked()
        {
            var accession = new Accession { Code = "A1", PedigreeInfo = new AccessionPedigreeInfo() };
            // The switch is static, so finally resets it. Left on, it would hide PedigreeInfo from
            // every later Accession serialized in the run.
            try
            {
                Accession.IgnorePedigreeInfo = true;
                Assert.DoesNotContain("PedigreeInfo", JsonConvert.SerializeObject(accession));
            }
            finally
            {
                Accession.IgnorePedigreeInfo = false;
            }
            // After the reset the same object serializes with the property again, so the switch
            // decides and not the object.
            Assert.Contains("PedigreeInfo", JsonConvert.SerializeObject(accession));
        }

        [Fact]
        public void DenominationsStringListsEnabledOnes()
        {
            // Old is disabled, so the expected text skips it and joins the other names with a
            // comma and a space.
            var variety = new VarietyZ { Denominations = new[] { new Denomination { Name = "Red", Enabled = true }, new Denomination { Name = "Old", Enabled = false }, new Denomination { Name = "Tall", Enabled = true } } };

            Assert.Equal("Red, Tall", variety.GetDenominationsString());
            // A variety with no denominations gives an empty string, not null.
            Assert.Equal(string.Empty, new VarietyZ().GetDenominationsString());
        }

        [Fact]
        public void TrialFindsItsItemsAndTellsFruits()
        {
            var fruit = new TrialItem { Id = Guid.NewGuid(), Kind = "fruit" };
            var trial = new Trial { Items = new[] { new TrialItem { Id = Guid.NewGuid(), Kind = "Fruit" }, fruit } };

            Assert.Same(fruit, trial.ItemById(fruit.Id));
            Assert.Null(trial.ItemById(Guid.NewGuid()));
            // A trial with no items gives null instead of throwing.
            Assert.Null(new Trial().ItemById(fruit.Id));
            Assert.True(fruit.IsFruit());
            Assert.False(trial.Items[0].IsFruit());
        }

        [Fact]
        public void InventoryTaskInfoRaisesRequireReload()
        {
            var info = new InventoryTaskInfo();
            object sender = null;
            info.OnRequireReload += (s, e) => sender = s;

            info.RaiseOnRequireReload();

            // The sender the handler receives is the info object itself.
            Assert.Same(info, sender);
        }

        [Fact]
        public void ProfilesAreAllOfferedAndTellTheirDefinitions()
        {
            var id = Guid.NewGuid();
            var profile = new DataDefinitionProfile { Name = "A/B", IdDataDefinitions = new[] { id } };
            var profiles = new DataDefinitionProfiles { List = new[] { profile, new DataDefinitionProfile() } };

            // The random id matches no profile, yet both profiles come back, so the ids passed do
            // not narrow the list.
            Assert.Equal(2, profiles.GetProfiles(new[] { Guid.NewGuid() }).Count);
            // With no list the result is an empty collection, not null.
            Assert.Empty(new DataDefinitionProfiles().GetProfiles(new Guid[0]));
            Assert.True(profile.HasIdDataDefinition(id));
            Assert.False(profile.HasIdDataDefinition(Guid.NewGuid()));
            // A profile with no ids answers false instead of failing on the missing array.
            Assert.False(profiles.List[1].HasIdDataDefinition(id));
        }

        [Fact]
        public void MultiEnumGroupValuesAreThoseSharingAGroup()
        {
            var validation = new DataDefinitionValidationMultiEnum
            {
                GroupNames = new[]
                {
                    new DataDefinitionValidationMultiEnum.Group { Name = "size", Values = new long[] { 1, 2 } },
                    new DataDefinitionValidationMultiEnum.Group { Name = "colour", Values = new long[] { 2, 4 } },
                }
            };

            // Value 2 sits in both groups, so it gathers 1, 2 from size and 2, 4 from colour, with
            // 2 returned once. The sort makes the check independent of order.
            Assert.Equal(new long[] { 1, 2, 4 }, validation.GetGroupValues(2).OrderBy(x => x));
            // Value 1 is only in size, so only that group's values come back, in their stored
            // order.
            Assert.Equal(new long[] { 1, 2 }, validation.GetGroupValues(1));
            // A value that is in no group gives null, not an empty sequence.
            Assert.Null(validation.GetGroupValues(8));
        }

        [Fact]
        public void StyleColourRuleMatchesOptionNumberRangeOrText()
        {
            var id = Guid.NewGuid();
            var option = new DataDefinitionStyle.BackgroundColor { IdEnumValue = id };
            var range = new DataDefinitionStyle.BackgroundColor { Minimum = 10, Maximum = 20 };
            var text = new DataDefinitionStyle.BackgroundColor { Value = "True" };

            // An option rule matches only the Guid it holds. A number never matches it, even one
            // inside another rule's range.
            Assert.True(option.Matches(id));
            Assert.False(option.Matches(Guid.NewGuid()));
            Assert.False(option.Matches(15L));
            // The range includes both ends, whether the input is a decimal or a long: 10 and 20
            // match, 21 does not.
            Assert.True(range.Matches(10m));
            Assert.True(range.Matches(20L));
            Assert.False(range.Matches(21L));
            // The text rule compares the value's text. The bool true reads as True and matches,
            // while the string False does not.
            Assert.True(text.Matches(true));
            Assert.False(text.Matches("False"));
        }

        [Fact]
        public void DataValueLoadedFromHistoryKeepsNothingOfTheEntryBefore()
        {
            // A value built this way starts as new and in Manual mode.
            var value = new CharacterizationDataValue(0, new DataDefinition { Id = Guid.NewGuid() });
            Assert.True(value.IsNew);
            Assert.Equal(CharacterizationDataValueMode.Manual, value.Mode);
            // These three fields are set only so the test can show that LoadFrom clears them.
            value.CountData = 3;
            value.Previous = new CharacterizationDataValue();
            value.DataFileValue = new DataFileValue();
            var history = new CharacterizationDataValueHistory { Id = Guid.NewGuid(), IdDataValue = Guid.NewGuid(), Mode = CharacterizationDataValueMode.Copied, Date = new DateTime(2020, 5, 1), IsSegregate = true, AdditionalNote = "n" };

            // LoadFrom copies the history's id, mode, date, segregation flag and note, and resets
            // the count, the previous value and the file value to null.
            value.LoadFrom(history);

            Assert.Equal(history.IdDataValue, value.IdDataValue);
            Assert.Equal(CharacterizationDataValueMode.Copied, value.Mode);
            Assert.Equal(history.Date, value.UpdatedAt);
            Assert.Equal(true, value.IsSegregate);
            Assert.Equal("n", value.AdditionalNote);
            Assert.Null(value.CountData);
            Assert.Null(value.Previous);
            Assert.Null(value.DataFileValue);
        }

        [Fact]
        public void FileValuesAreEnumeratedWithTheirPackedPhotos()
        {
            var inner = Photo("inner");
            // The tree: pack holds a and b, and b holds inner.
            var pack = Photo("pack", false, Photo("a"), Photo("b", false, inner));
            var other = Photo("other");

            // The walk is depth-first, each value before its items: pack, a, b, inner.
            Assert.Equal(new[] { "pack", "a", "b", "inner" }, pack.EnumerateDataFileValues().Select(x => x.Name));
            // The static form skips nulls and walks single values and lists in argument order,
            // each one with its nested photos.
            Assert.Equal(new[] { "other", "pack", "a", "b", "inner" },
                DataFileValue.EnumerateDataFileValues(null, other, null, new List<DataFileValue> { pack }).Select(x => x.Name));
            // The filter applies at every depth. Inner is found under b even though b itself does
            // not match.
            Assert.Equal(new[] { "inner" }, pack.EnumerateDataFileValues(x => x.Name == "inner").Select(x => x.Name));
        }

        [Fact]
        public void PackIsDeletedOnceAllItsPhotosAreAndDeletedPhotosGo()
        {
            var pack = Photo("pack", false, Photo("a", true), Photo("b"));
            // With one of its two photos marked for deletion, the pack stays unmarked.
            pack.UpdateIsToDelete();
            Assert.False(pack.Metadata.IsToDelete);

            // RemoveDeleted drops photo a from the items and keeps b.
            pack.RemoveDeleted();
            Assert.Equal(new[] { "b" }, pack.Metadata.PhotoPack.Items.Select(x => x.Name));

            pack.Metadata.PhotoPack.Items[0].Metadata.IsToDelete = true;
            // Once every remaining photo is marked, updating marks the pack too.
            pack.UpdateIsToDelete();
            Assert.True(pack.Metadata.IsToDelete);
        }

        [Fact]
        public void CloneDoesNotShareMetadataOrPack()
        {
            var pack = Photo("pack", false, Photo("a"));

            // The clone keeps the id but gets its own metadata and its own item objects. Renaming
            // the clone's item leaves the original's item named a.
            var clone = (DataFileValue)pack.Clone();
            clone.Metadata.IsToDelete = true;
            clone.Metadata.PhotoPack.Items[0].Name = "changed";

            Assert.Equal(pack.Id, clone.Id);
            Assert.False(pack.Metadata.IsToDelete);
            Assert.Equal("a", pack.Metadata.PhotoPack.Items[0].Name);
        }

        [Fact]
        public void PackStreamsAreThePhotosHoldingBytes()
        {
            var withData = Photo("a");
            withData.Data = new byte[] { 1 };
            var pack = Photo("pack", false, withData, Photo("b"));

            // Only photos that hold Data count as streams. Photo b has no bytes and is left out.
            Assert.Equal(new[] { withData }, pack.Metadata.PhotoPack.EnumerateStreams());
        }

        [Fact]
        public void FileNameIsPerValueAndPerOfflineWork()
        {
            var value = new DataFileValue(-1, null, "song.ogg", new byte[] { 1 });
            // The value is reported as new.
            Assert.True(value.IsNew);

            // Without arguments the name is the id in N format plus the extension of song.ogg.
            // With an extension and work 7, the file goes in a folder named Offline7, which exists
            // after the call.
            var online = value.GetFilename();
            var offline = value.GetFilename(".wav", 7);

            Assert.Equal(value.Id.ToString("N") + ".ogg", Path.GetFileName(online));
            Assert.Equal("Offline7", Path.GetFileName(Path.GetDirectoryName(offline)));
            Assert.EndsWith(".wav", offline);
            Assert.True(System.IO.Directory.Exists(Path.GetDirectoryName(offline)));
        }
    }
}
