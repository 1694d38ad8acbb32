using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Behavior;
using Dornebex.Noah.Portable.Tools.Commands;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.Controls.Common.DataFilePhotoGallery
{
    /// <summary>
    /// The photos of a data-file value (those of its pack, or the value itself when it has none):
    /// one shown large, zoomed and panned through ZoomAndPanController, with the marks that
    /// AnotationEditor draws on it, and all of them as thumbnails. A photo's streams (its
    /// thumbnails, its marks) are values of its own pack, named by type in their Description. The
    /// gallery works on a copy of the value, which DataFileValue gives back once marks change it.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        public enum ViewerTools
        {
            Hand,
            DrawPath,
            DrawArrow,
            DrawBoxRegion,
            DrawFreeRegion
        }

        /// <summary>
        /// A picture, read and decoded on the pool the first time it is asked for; one that cannot
        /// be had ends loaded without image.
        /// </summary>
        public class ImageItem : BaseModel
        {
            private bool isLoading;
            private bool isLoaded;
            private BitmapSource image;

            public bool IsLoaded
            {
                get { return isLoaded; }
                private set
                {
                    if (isLoaded != value)
                    {
                        RaisePropertyChanging();
                        isLoaded = value;
                        RaisePropertyChanged();
                    }
                }
            }

            public BitmapSource Image
            {
                get { return image; }
                private set
                {
                    if (image != value)
                    {
                        RaisePropertyChanging();
                        image = value;
                        RaisePropertyChanged();
                    }
                }
            }

            /// <summary>
            /// decodeWidth: the width to decode to (a thumbnail's), 0 for the whole picture.
            /// </summary>
            internal void Load(Func<byte[]> read, int decodeWidth)
            {
                if (isLoading)
                    return;
                isLoading = true;
                Global.ThreadPool.Enqueue(() =>
                {
                    BitmapSource bitmap = null;
                    try
                    {
                        bitmap = Decode(read(), decodeWidth);
                    }
                    catch (Exception ex)
                    {
                        Global.Log("PhotoGallery", "Exception", ex.ToString());
                    }
                    Global.Action(() =>
                    {
                        Image = bitmap;
                        IsLoaded = true;
                    });
                });
            }

            private static BitmapSource Decode(byte[] data, int decodeWidth)
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(data);
                bitmap.DecodePixelWidth = decodeWidth;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        public class GalleryItem : BaseModel
        {
            private bool isSelected;

            internal GalleryItem(DataFileValue value)
            {
                Value = value;
            }

            /// <summary>
            /// The photo.
            /// </summary>
            public DataFileValue Value { get; }

            public ImageItem Image { get; } = new ImageItem();
            public ImageItem Thumbnail { get; } = new ImageItem();
            public ImageAnotations Anotations { get; } = new ImageAnotations();

            internal bool AnotationsRequested { get; set; }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        RaisePropertyChanged();
                    }
                }
            }
        }

        private DataFileValue dataFileValue;
        private DataFileValue working;
        private List<GalleryItem> items = new List<GalleryItem>();
        private GalleryItem selectedItem;
        private ViewerTools selectedTool = ViewerTools.Hand;
        private bool autoHideActionsBar;
        private bool autoHideListBar;
        private string drawColor = "Red";
        private double drawThickness = 3;
        private bool loadingAnotations;

        public DialogViewModel()
        {
            ReloadCommand = new SimpleCommand(o => DataFileValue != null, o => Reload());
            ChangeZoomCommand = new SimpleCommand(o => true, o => ZoomAndPanController?.Zoom("+".Equals(o) ? 1.25 : 1 / 1.25));
        }

        /// <summary>
        /// The value shown; once marks change it, the changed copy.
        /// </summary>
        public DataFileValue DataFileValue
        {
            get { return dataFileValue; }
            set
            {
                if (dataFileValue != value)
                {
                    dataFileValue = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The offline work whose folder keeps the photos' files (null online).
        /// </summary>
        public long? IdOfflineWork { get; set; }

        /// <summary>
        /// Only to look: no marks can be drawn.
        /// </summary>
        public bool ReadOnly { get; set; }

        public bool CanAnotate => !ReadOnly;

        public Array Tools { get; } = Enum.GetValues(typeof(ViewerTools));
        public string[] Colors { get; } = { "Red", "Yellow", "Lime", "Cyan", "Magenta", "White", "Black" };

        public ZoomAndPanBehavior ZoomAndPanController { get; set; }
        public ImageAnotationsEditor AnotationEditor { get; set; }

        public SimpleCommand ReloadCommand { get; }
        public SimpleCommand ChangeZoomCommand { get; }

        public List<GalleryItem> Items
        {
            get { return items; }
            private set
            {
                items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The photo shown large; its picture and marks load when it is chosen.
        /// </summary>
        public GalleryItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem != value)
                {
                    RaisePropertyChanging();
                    if (selectedItem != null)
                        selectedItem.IsSelected = false;
                    selectedItem = value;
                    if (selectedItem != null)
                    {
                        selectedItem.IsSelected = true;
                        Open(selectedItem);
                    }
                    RaisePropertyChanged();
                }
            }
        }

        public ViewerTools SelectedTool
        {
            get { return selectedTool; }
            set
            {
                if (selectedTool != value)
                {
                    RaisePropertyChanging();
                    selectedTool = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool AutoHideActionsBar
        {
            get { return autoHideActionsBar; }
            set
            {
                if (autoHideActionsBar != value)
                {
                    autoHideActionsBar = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool AutoHideListBar
        {
            get { return autoHideListBar; }
            set
            {
                if (autoHideListBar != value)
                {
                    autoHideListBar = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The colour and width (on screen) of the marks to draw.
        /// </summary>
        public string DrawColor
        {
            get { return drawColor; }
            set
            {
                if (drawColor != value)
                {
                    drawColor = value;
                    RaisePropertyChanged();
                }
            }
        }

        public double DrawThickness
        {
            get { return drawThickness; }
            set
            {
                if (drawThickness != value)
                {
                    drawThickness = value;
                    RaisePropertyChanged();
                }
            }
        }

        private static bool IsStream(DataFileValue value)
        {
            return value.Description == Dialog.SMALL_THUMBNAIL_TYPE || value.Description == Dialog.LARGUE_THUMBNAIL_TYPE || value.Description == Dialog.ANOTATIONS_TYPE;
        }

        private static DataFileValue StreamOf(DataFileValue photo, string type)
        {
            return photo.Metadata?.PhotoPack?.Items?.FirstOrDefault(x => x.Description == type);
        }

        /// <summary>
        /// The photos of the value (none marked to delete), keeping the one shown.
        /// </summary>
        private void Reload()
        {
            working = ReadOnly ? DataFileValue : (DataFileValue)DataFileValue.Clone();
            var photos = (working.Metadata?.PhotoPack?.Items ?? new DataFileValue[0]).Where(x => !IsStream(x)).ToList();
            if (photos.Count == 0)
                photos.Add(working);

            var shown = SelectedItem?.Value.Id;
            Items = photos.Where(x => x.Metadata?.IsToDelete != true).Select(x => new GalleryItem(x)).ToList();
            foreach (var item in Items)
            {
                var photo = item.Value;
                item.Anotations.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(ImageAnotations.Items) && !loadingAnotations)
                        SaveAnotations(photo, item.Anotations);
                };
                item.Thumbnail.Load(() => ReadBytes(StreamOf(photo, Dialog.SMALL_THUMBNAIL_TYPE) ?? photo), 128);
            }
            SelectedItem = Items.FirstOrDefault(x => x.Value.Id == shown) ?? Items.FirstOrDefault();
        }

        private void Open(GalleryItem item)
        {
            item.Image.Load(() => ReadBytes(item.Value), 0);

            var stream = StreamOf(item.Value, Dialog.ANOTATIONS_TYPE);
            if (stream == null || item.AnotationsRequested)
                return;
            item.AnotationsRequested = true;
            Global.ThreadPool.Enqueue(() =>
            {
                try
                {
                    var saved = JsonConvert.DeserializeObject<ImageAnotations>(Encoding.UTF8.GetString(ReadBytes(stream)));
                    Global.Action(() =>
                    {
                        // Marks committed meanwhile stay after the saved ones.
                        loadingAnotations = true;
                        item.Anotations.Items = saved.Items.Concat(item.Anotations.Items).ToList();
                        loadingAnotations = false;
                    });
                }
                catch (Exception ex)
                {
                    Global.Log("PhotoGallery", "Exception", ex.ToString());
                }
            });
        }

        /// <summary>
        /// The bytes of a value: those it holds, else its file here (the offline work's or the
        /// cache's), which the service fills when it is missing.
        /// </summary>
        private byte[] ReadBytes(DataFileValue value)
        {
            if (value.Data != null)
                return value.Data;
            var file = new System.IO.FileInfo(value.GetFilename(null, IdOfflineWork));
            if (!file.Exists || file.Length == 0)
            {
                try
                {
                    value.DownloadAsync(file, IdOfflineWork, null).Wait();
                }
                catch
                {
                    file.Delete();
                    throw;
                }
            }
            return System.IO.File.ReadAllBytes(file.FullName);
        }

        /// <summary>
        /// The photo's marks, as JSON, into its stream of marks (a new one the first time); the
        /// photo and the value are then changed, and the value the gallery gives back is the copy.
        /// </summary>
        private void SaveAnotations(DataFileValue photo, ImageAnotations anotations)
        {
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(anotations));
            var stream = StreamOf(photo, Dialog.ANOTATIONS_TYPE);
            if (stream == null)
            {
                stream = new DataFileValue(IdOfflineWork ?? -1, null, Dialog.ANOTATIONS_TYPE + ".json", data)
                {
                    Description = Dialog.ANOTATIONS_TYPE,
                    Metadata = new DataFileValueMetadata { ContentType = "application/json", CreatedAt = DateTime.UtcNow }
                };
                photo.Metadata = photo.Metadata ?? new DataFileValueMetadata { CreatedAt = DateTime.UtcNow };
                photo.Metadata.PhotoPack = photo.Metadata.PhotoPack ?? new DataFileValueMetadata.PhotoPackMetadata();
                photo.Metadata.PhotoPack.Items = (photo.Metadata.PhotoPack.Items ?? new DataFileValue[0]).Concat(new[] { stream }).ToArray();
            }
            else
            {
                stream.Data = data;
                stream.IsChanged = true;
            }
            photo.IsChanged = true;
            working.IsChanged = true;
            DataFileValue = working;
        }
    }
}
