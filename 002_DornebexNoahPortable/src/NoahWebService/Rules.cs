using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace Dornebex.Noah.Portable.NoahWebService {
    // What the contracts do on the client beyond carrying data.

    public partial class Accession {
        // Set while the characterization window serializes its work: Json then leaves PedigreeInfo out.
        public static bool IgnorePedigreeInfo { get; set; }

        public bool ShouldSerializePedigreeInfo() {
            return !IgnorePedigreeInfo;
        }
    }

    public partial class AccessionPedigreeInfo {
        // The female branch first, then the male one; origins keep their order inside a branch.
        public IEnumerable<AccessionOrigin> GetOrderedOrigins(IEnumerable<AccessionOrigin> origins, Accession accession) {
            return origins.OrderBy(x => x.Branch);
        }
    }

    public partial class VarietyZ {
        public string GetDenominationsString() {
            return string.Join(", ", (Denominations ?? new Denomination[0]).Where(x => x.Enabled).Select(x => x.Name));
        }
    }

    public partial class Trial {
        public TrialItem ItemById(Guid id) {
            return Items?.FirstOrDefault(x => x.Id == id);
        }
    }

    public partial class TrialItem {
        public bool IsFruit() {
            return "fruit".Equals(Kind);
        }
    }

    public partial class InventoryTaskInfo {
        public event EventHandler OnRequireReload;

        public void RaiseOnRequireReload() {
            OnRequireReload?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class DataDefinitionProfile {
        public bool HasIdDataDefinition(Guid idDataDefinition) {
            return IdDataDefinitions?.Contains(idDataDefinition) == true;
        }
    }

    public partial class DataDefinitionProfiles {
        // Every profile is offered; the menu leaves those sharing no definition with idDataDefinitions inactive.
        public List<DataDefinitionProfile> GetProfiles(IEnumerable<Guid> idDataDefinitions) {
            return (List ?? new DataDefinitionProfile[0]).ToList();
        }
    }

    public partial class DataDefinitionValidationMultiEnum {
        // The values of every group that holds value (value included), or null when none does.
        public long[] GetGroupValues(long value) {
            var groups = (GroupNames ?? new Group[0]).Where(x => x.Values?.Contains(value) == true).ToArray();
            return groups.Length == 0 ? null : groups.SelectMany(x => x.Values).Distinct().ToArray();
        }
    }

    public partial class DataDefinitionValidationString {
        [System.Runtime.Serialization.DataMember(Name = "Regex")] public string RegexPattern { get; set; }

        public Regex Regex => RegexPattern == null ? null : new Regex(RegexPattern);
    }

    public partial class DataDefinitionStyle {
        // The colour of the first rule that the value meets: an enum option by its Id, a number within
        // Minimum..Maximum, anything else by its invariant text.
        public Brush GetBackgroundColor(object value) {
            var rule = value == null ? null : BackgroundColors?.FirstOrDefault(x => x.Matches(value));
            return rule == null ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(rule.Color));
        }

        public partial class BackgroundColor {
            public bool Matches(object value) {
                if (value is Guid id)
                    return IdEnumValue == id;
                if (value is decimal || value is long || value is int) {
                    var number = Convert.ToDecimal(value);
                    return IdEnumValue == null && (Minimum ?? number) <= number && number <= (Maximum ?? number);
                }
                return Value != null && Value == Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public partial class DataGroup {
        public Color UIColor => string.IsNullOrEmpty(UIColorCode) ? Colors.Transparent : (Color)ColorConverter.ConvertFromString(UIColorCode);

        public Brush UIColorBrush => new SolidColorBrush(UIColor);
    }

    public partial class Location {
        // The windows show a location whole (LocationLabel): its name.
        public override string ToString() {
            return Name;
        }
    }

    public partial class DataEnumValue {
        public Brush BackgroundBrush => string.IsNullOrEmpty(BackgroundColor) ? null : new SolidColorBrush((Color)ColorConverter.ConvertFromString(BackgroundColor));
    }

    public partial class CharacterizationDataValue {
        public CharacterizationDataValue() {
        }

        public CharacterizationDataValue(CharacterizationDataValueMode mode, DataDefinition dataDefinition) {
            IsNew = true;
            Mode = mode;
            IdDataDefinition = dataDefinition.Id;
        }

        // Turns this value into the given history entry: every field that a reader of the value
        // looks at is overwritten, so one instance can be reused for a whole history.
        public void LoadFrom(CharacterizationDataValueHistory history) {
            Id = history.Id;
            IdDataValue = history.IdDataValue;
            Mode = history.Mode;
            UpdatedAt = history.Date;
            IsSegregate = history.IsSegregate;
            AdditionalNote = history.AdditionalNote;
            IdUser = history.IdUser;
            CountData = null;
            Previous = null;
            History = null;
            DataFileValue = null;
        }
    }

    public partial class DataFileValueMetadata {
        public partial class ImageTransformation {
            // No member of the transformation is known to the client, so there is nothing here to
            // apply to the image: it is left as it is.
            public void Apply() {
            }
        }
    }

    public partial class DataFileValue {
        public DataFileValue() {
        }

        // A value of an offline work (idOfflineWork -1 when online); without id it is a new file.
        public DataFileValue(long idOfflineWork, Guid? id, string name, byte[] data = null) {
            IdOfflineWork = idOfflineWork;
            Id = id ?? Guid.NewGuid();
            IsNew = id == null;
            Name = name;
            Data = data;
        }

        public long IdOfflineWork { get; set; }

        public object Clone() {
            var clone = (DataFileValue)MemberwiseClone();
            if (Metadata != null) {
                clone.Metadata = (DataFileValueMetadata)Metadata.Clone();
            }
            return clone;
        }

        // This value and, depth first, the photos of its pack; filter (when given) picks which.
        public IEnumerable<DataFileValue> EnumerateDataFileValues(Func<DataFileValue, bool> filter = null) {
            if (filter == null || filter(this))
                yield return this;
            foreach (var item in Metadata?.PhotoPack?.Items ?? new DataFileValue[0])
                foreach (var value in item.EnumerateDataFileValues(filter))
                    yield return value;
        }

        // Each value given, alone or in a list, with its nested values; nulls are skipped.
        public static IEnumerable<DataFileValue> EnumerateDataFileValues(Func<DataFileValue, bool> filter, params object[] values) {
            foreach (var value in values) {
                var list = value as IEnumerable ?? new[] { value };
                foreach (var item in list.OfType<DataFileValue>())
                    foreach (var nested in item.EnumerateDataFileValues(filter))
                        yield return nested;
            }
        }

        // A pack is to be deleted once every photo in it is.
        public void UpdateIsToDelete() {
            var items = Metadata?.PhotoPack?.Items;
            if (items == null || items.Length == 0)
                return;
            foreach (var item in items)
                item.UpdateIsToDelete();
            Metadata.IsToDelete = items.All(x => x.Metadata?.IsToDelete == true);
        }

        // Drops from the pack the photos marked for deletion, at every level.
        public void RemoveDeleted() {
            var pack = Metadata?.PhotoPack;
            if (pack?.Items == null)
                return;
            pack.Items = pack.Items.Where(x => x.Metadata?.IsToDelete != true).ToArray();
            foreach (var item in pack.Items)
                item.RemoveDeleted();
        }

        // Frees the bytes once they are saved; the file stays reachable through its Id.
        public void Clear() {
            Data = null;
        }

        // Where the value's bytes live on this machine: the temp NoahCache folder (one sub-folder
        // per offline work), named by Id and the file's own extension unless another is given.
        public string GetFilename(string extension = null, long? idOfflineWork = null) {
            var work = idOfflineWork ?? IdOfflineWork;
            var folder = Path.Combine(Path.GetTempPath(), "NoahCache", work > 0 ? "Offline" + work : string.Empty);
            System.IO.Directory.CreateDirectory(folder);
            return Path.Combine(folder, Id.ToString("N") + (extension ?? Path.GetExtension(Name ?? string.Empty)));
        }
    }

    public partial class DataFileValueMetadata {
        public object Clone() {
            var clone = (DataFileValueMetadata)MemberwiseClone();
            if (PhotoPack?.Items != null) {
                clone.PhotoPack = new PhotoPackMetadata { Items = PhotoPack.Items.Select(x => (DataFileValue)x.Clone()).ToArray() };
            }
            return clone;
        }

        public partial class PhotoPackMetadata {
            // The photos that carry their bytes, at every level of the pack.
            public IEnumerable<DataFileValue> EnumerateStreams() {
                return DataFileValue.EnumerateDataFileValues(x => x.Data != null, Items ?? new DataFileValue[0]);
            }
        }
    }
}
