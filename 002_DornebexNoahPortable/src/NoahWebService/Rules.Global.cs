using System;
using System.Globalization;
using System.IO;

namespace Dornebex.Noah.Portable.NoahWebService {
    // What the contracts do through the service and the cache (Global, CacheObject).

    public partial class Package {
        [System.Runtime.Serialization.DataMember(Name = "Info")] private PackageInfo info;

        // What the server sent or, when that is nothing (a saved copy's is cleared), the cache's info of the package.
        public PackageInfo Info { get { return info ?? CacheObject.LoadPackageInfo(Id); } set { info = value; } }
    }

    public partial class CharacterizationDataValue {
        // The value is kept on the server by the Id of its data row.
        public void Is(long value) { IdDataValue = CacheObject.GetDataId(value); }
        public void Is(decimal value) { IdDataValue = CacheObject.GetDataId(value); }
        public void Is(string value) { IdDataValue = CacheObject.GetDataId(value); }
        public void Is(DateTime value) { IdDataValue = CacheObject.GetDataId(value); }

        // Finds the data row of UIValue (as the editor writes it for each type: numbers in the
        // invariant culture, with or without group separators) or of the file value.
        public void SetIdDataValue(DataDefinition dataDefinition) {
            if (DataFileValue != null) {
                IdDataValue = DataFileValue.Id;
                return;
            }
            if (UIValue == null) {
                IdDataValue = null;
                return;
            }
            switch (dataDefinition.Type) {
                case DataType.Bit: IdDataValue = CacheObject.GetDataId(bool.Parse(UIValue)); break;
                case DataType.Decimal: Is(decimal.Parse(UIValue, NumberStyles.Number, CultureInfo.InvariantCulture)); break;
                case DataType.Int:
                case DataType.Enum:
                case DataType.MultiEnum: Is(long.Parse(UIValue, NumberStyles.Number, CultureInfo.InvariantCulture)); break;
                case DataType.Date: Is(DateTime.ParseExact(UIValue, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                default: Is(UIValue); break;
            }
        }

        public void Save() {
            Global.CallAPI(x => x.SaveCharacterizationDataValue(this));
            IsNew = false;
        }
    }

    public partial class DataFileValue {
        // Sends each file (new, changed or marked for deletion) and its bytes; true when all went.
        public static bool UploadDataFileValue(System.Collections.Generic.IEnumerable<DataFileValue> values, Guid? idCancelSignal) {
            try {
                foreach (var value in values)
                    value.SaveAsync(false).Wait();
                return true;
            } catch (Exception ex) {
                Global.Log(ex);
                return false;
            }
        }

        // Sends the file and its bytes; unless forced, only a new or changed file, or one marked
        // for deletion, is sent.
        public System.Threading.Tasks.Task SaveAsync(bool force = true) {
            return System.Threading.Tasks.Task.Run(() => {
                if (!force && !IsNew && !IsChanged && Metadata?.IsToDelete != true)
                    return;
                Global.CallAPI(x => x.SaveDataFileValue(this, Data));
                IsNew = false;
                IsChanged = false;
            });
        }

        // Writes the bytes into file: those held in memory, else those read from the service in
        // chunks (progress gets the share done). DownloadedFilename then names the file.
        public System.Threading.Tasks.Task DownloadAsync(System.IO.FileInfo file, long? idOfflineWork, Action<double> progress) {
            return System.Threading.Tasks.Task.Run(() => {
                using (var stream = file.Open(FileMode.Create, FileAccess.Write, FileShare.None)) {
                    if (Data != null) {
                        stream.Write(Data, 0, Data.Length);
                    } else {
                        int offset = 0, total = 0;
                        do {
                            var chunk = Global.CallAPI(x => x.LoadDataFileValueData(out total, Id, offset, 1 << 20));
                            if (chunk == null || chunk.Length == 0)
                                break;
                            stream.Write(chunk, 0, chunk.Length);
                            offset += chunk.Length;
                            progress?.Invoke(total == 0 ? 1 : (double)offset / total);
                        } while (offset < total);
                    }
                }
                DownloadedFilename = file.FullName;
            });
        }

        // Keeps the bytes with an offline work (in its folder, GetFilename); with download, bytes
        // not in memory are read from the service, else such a file is left as it is.
        public System.Threading.Tasks.Task SaveOfflineAsync(long idOfflineWork, bool download) {
            if (Data == null && !download)
                return System.Threading.Tasks.Task.CompletedTask;
            return DownloadAsync(new System.IO.FileInfo(GetFilename(null, idOfflineWork)), idOfflineWork, null);
        }
    }

    public partial class DataFileValueRelatedDocument {
        public System.Threading.Tasks.Task Save() {
            return System.Threading.Tasks.Task.Run(() => {
                Global.CallAPI(x => x.SaveDataFileValue(SpecialReference, Data));
                IsNew = false;
            });
        }
    }
}
