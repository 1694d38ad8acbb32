/*
 * Tests the photo gallery's view model on values built in memory. Photo makes a single photo with
 * one byte of data and empty metadata; Pack wraps photos as the items of a photo pack. A reload
 * builds Items from the pack, or from the value alone when it has no pack, and keeps the shown
 * photo across reloads. Committing marks on a photo replaces DataFileValue with a changed copy and
 * leaves the original untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.Files
{
    /// <summary>
    /// The photo gallery's view model (its window, which draws and zooms, needs WPF). The photos
    /// carry their bytes, so nothing is asked of the service.
    /// </summary>
    [Collection("Global")]
    public class PhotoGalleryTests
    {
        private static DataFileValue Photo(string name)
        {
            return new DataFileValue(-1, Guid.NewGuid(), name, new byte[] { 1 }) { Metadata = new DataFileValueMetadata() };
        }

        private static DataFileValue Pack(params DataFileValue[] items)
        {
            // The pack value has no bytes of its own; its photos are the metadata's items.
            return new DataFileValue(-1, Guid.NewGuid(), "Plot 7", null)
            {
                Metadata = new DataFileValueMetadata { PhotoPack = new DataFileValueMetadata.PhotoPackMetadata { Items = items } }
            };
        }

        [Fact]
        public void ThePhotosOfTheValueAreBrowsedAndAReloadKeepsTheOneShown()
        {
            var deleted = Photo("2.jpg");
            deleted.Metadata.IsToDelete = true;
            var marks = Photo("Anotations.json");
            marks.Description = "Anotations";
            // Of the four items, the photo marked for deletion and the JSON described as
            // Anotations are both left out of Items, leaving 1.jpg and 3.jpg.
            var viewModel = new DialogViewModel { DataFileValue = Pack(Photo("1.jpg"), deleted, Photo("3.jpg"), marks) };
            var events = new List<string>();
            viewModel.PropertyChanging += (s, e) => events.Add("changing " + e.PropertyName);
            viewModel.PropertyChanged += (s, e) => events.Add("changed " + e.PropertyName);

            viewModel.ReloadCommand.Execute(null);
            Assert.Equal(new[] { "1.jpg", "3.jpg" }, viewModel.Items.Select(x => x.Value.Name));
            // A reload with nothing selected selects the first photo.
            Assert.Same(viewModel.Items[0], viewModel.SelectedItem);

            events.Clear();
            viewModel.SelectedItem = viewModel.Items[1];
            // Selecting raises PropertyChanging before PropertyChanged, once each, and moves
            // IsSelected to the new item.
            Assert.Equal(new[] { "changing SelectedItem", "changed SelectedItem" }, events);
            Assert.Equal(new[] { false, true }, viewModel.Items.Select(x => x.IsSelected));

            viewModel.ReloadCommand.Execute(null);
            // The second reload keeps 3.jpg shown rather than going back to the first photo.
            Assert.Equal("3.jpg", viewModel.SelectedItem.Value.Name);

            // A value without a pack is its own one photo.
            var single = new DialogViewModel { DataFileValue = Photo("4.jpg") };
            single.ReloadCommand.Execute(null);
            Assert.Equal("4.jpg", single.SelectedItem.Value.Name);
        }

        [Fact]
        public void MarksCommittedOnAPhotoGoWithItInAChangedCopyOfTheValue()
        {
            var value = Pack(Photo("1.jpg"), Photo("2.jpg"));
            var viewModel = new DialogViewModel { DataFileValue = value };
            viewModel.ReloadCommand.Execute(null);
            // Loading alone does not copy the value.
            Assert.Same(value, viewModel.DataFileValue);

            var anotations = viewModel.Items[1].Anotations;
            // Items is assigned a new list that holds one more annotation, an arrow.
            anotations.Items = anotations.Items.Concat(new[] { new ImageAnotation { Tool = DialogViewModel.ViewerTools.DrawArrow, Color = "Red", Thickness = 4 } }).ToList();

            var copy = viewModel.DataFileValue;
            Assert.NotSame(value, copy);
            Assert.True(copy.IsChanged);
            // The original's second photo still has no pack of its own; the marks exist only in
            // the copy.
            Assert.Null(value.Metadata.PhotoPack.Items[1].Metadata.PhotoPack);
            var photo = copy.Metadata.PhotoPack.Items[1];
            Assert.True(photo.IsChanged);
            // The marks are kept as a single new item in the photo's own pack, described as
            // Anotations, with the annotations as UTF-8 JSON for data.
            var stream = photo.Metadata.PhotoPack.Items.Single();
            Assert.True(stream.IsNew);
            Assert.Equal("Anotations", stream.Description);
            Assert.Contains("\"Color\":\"Red\"", Encoding.UTF8.GetString(stream.Data));
        }
    }
}
