/*
 * Loads stored characterization values into per-cell view-model state, restores cells after
 * deserialization, collects changed values for saving and uploads attached files. ReloadData turns
 * one stored value into display text and paired Old/Current properties, and it clears values that
 * fall outside the dialog's selected day or week. FixViewModel rebinds a cell to its row and
 * definition, turns enum text back into enum items, re-runs validation and puts the cell's file
 * values into Global.Cache. GetValues runs the row's custom column contexts, then has each cell
 * append its value, and returns the values of changed cells. UploadDataFileValues uploads new,
 * changed or deletable files and then invalidates the cache entries that FixViewModel added under
 * the same file Ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using Newtonsoft.Json;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools.Behavior;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs;

public partial class CharacterizationDialogViewModel : BaseModel, DataGridDragCellBehavior.IDragCellSelectNotification, IDisposable, IWeakEventListener
{
	public partial class CharacterizationItemData : BaseModel
	{
        /// <summary>
        /// Only audio and photo cells yield anything. The first-level pass returns the current file
        /// and then each history file, deduplicated by Id. The full pass hands that first-level set
        /// to DataFileValue.EnumerateDataFileValues and yields whatever it returns.
        /// </summary>
        public IEnumerable<DataFileValue> EnumerateAllDataFileValues(bool onlyFirstLevel)
		{
			if (DataDefinition.Type != DataType.Audio && DataDefinition.Type != DataType.Photo)
			{
				yield break;
			}
			if (onlyFirstLevel)
			{
				// Deduplication by Id means a file that is both the current value and a history
				// entry is returned once. The set is local to the iterator, so each enumeration
				// starts empty.
				HashSet<Guid> returned = new HashSet<Guid>();
				if (CurrentValue is DataFileValue dfv && !returned.Contains(dfv.Id))
				{
					returned.Add(dfv.Id);
					yield return dfv;
				}
				if ((History?.Length ?? 0) > 0)
				{
					foreach (DataFileValue v in History.Where((CharacterizationItemDataHistory x) => x.CurrentValue is DataFileValue).Select((CharacterizationItemDataHistory x) => x.CurrentValue as DataFileValue))
					{
						if (!returned.Contains(v.Id))
						{
							returned.Add(v.Id);
							yield return v;
						}
					}
				}
				yield break;
			}

			foreach (DataFileValue v in DataFileValue.EnumerateDataFileValues(null, EnumerateAllDataFileValues(onlyFirstLevel: true)))
			{
				yield return v;
			}
		}

        /// <summary>
        /// A null input is treated as an empty value, so every property is still reset. If any step
        /// throws, the reload ends and the properties assigned up to that point are kept.
        /// </summary>
        public void ReloadData(CharacterizationDataValue currentValue, bool doEmptyFrequency = true)
		{
			try
			{
				bool? isSegregate;
				CharacterizationItemDataEnumValues selectedEnumValue;
				if (currentValue == null)
				{
					currentValue = new CharacterizationDataValue();
				}
				object valueFromGuid = Global.GetValueFromGuid(currentValue.IdDataValue, dataDefinition.Type);
				object valueFromGuid2 = Global.GetValueFromGuid(currentValue.Previous?.IdDataValue, dataDefinition.Type);
				OldValue = valueFromGuid;
				OldIsSegregate = currentValue.IsSegregate;
				IsSegregate = currentValue.IsSegregate;
				CurrentValue = valueFromGuid;
				CountData = currentValue.CountData;
				ValueDate = currentValue.UpdatedAt;
				AdditionalNotes = currentValue.AdditionalNote;
				OldAdditionalNotes = currentValue.AdditionalNote;
				IdUser = currentValue.IdUser;
				switch (dataDefinition.Type)
				{
				case DataType.Bit:
					break;
				case DataType.Decimal:
					if (valueFromGuid != null)
					{
						string decimalFormat = dataDefinition.Validation?.Decimal?.StringFormat;
						// Commas are stripped from the definition's format, and "F" is used when
						// none is set. For example, "#,##0.00" becomes "##0.00", so 1234.5 shows
						// as "1234.50" in the invariant culture. The default "F" gives the same
						// result.
						decimalFormat = ((!string.IsNullOrEmpty(decimalFormat)) ? Regex.Replace(decimalFormat, ",", "") : "F");
						valueFromGuid = ((decimal)valueFromGuid).ToString(decimalFormat, CultureInfo.InvariantCulture);
					}
					OldValue = valueFromGuid;
					CurrentValue = valueFromGuid;
					ValidateValue = ValidateDecimal();
					break;
				case DataType.Int:
					if (valueFromGuid != null)
					{
						// Unlike decimals, group separators are kept here: with the default "N0",
						// 1234567 becomes "1,234,567". Old and Current both get the same formatted
						// string.
						string integerFormat = dataDefinition.Style?.Integer?.Format ?? "N0";
						valueFromGuid = ((long)valueFromGuid).ToString(integerFormat, CultureInfo.InvariantCulture);
					}
					OldValue = valueFromGuid;
					CurrentValue = valueFromGuid;
					ValidateValue = ValidateInt();
					break;
				case DataType.String:
					ValidateValue = ValidateString();
					break;
				}
				// The stored long is matched against EnumValues, and the matched item becomes both
				// Old and Current, or null when nothing matches. An enum item's own IsSegregate
				// overrides the stored flag; otherwise the stored flag is kept.
				if (dataDefinition.Type == DataType.Enum)
				{
					if (valueFromGuid is long value)
					{
						isSegregate = IsSegregate;
						selectedEnumValue = (CharacterizationItemDataEnumValues)(OldValue = (CurrentValue = EnumValues.Where((CharacterizationItemDataEnumValues x) => x.Enum.Value == value).FirstOrDefault()));
						if (selectedEnumValue != null)
						{
							if (selectedEnumValue.Enum.IsSegregate.HasValue)
							{
								OldIsSegregate = (isSegregate = selectedEnumValue.Enum.IsSegregate.Value);
								IsSegregate = isSegregate;
							}
							else
							{
								OldIsSegregate = isSegregate;
								IsSegregate = isSegregate;
							}
						}
					}
				}
				else if (dataDefinition.Type == DataType.MultiEnum && valueFromGuid is long flags)
				{
					// Each enum value whose bits overlap the stored flags is listed, ordered by
					// Ordinal then Value. For example, flags 5 over values 1, 2 and 4 give the
					// names of 1 and 4 joined with ", ".
					OldValue = (CurrentValue = string.Join(", ", from x in EnumValues
						where (x.Enum.Value & flags) != 0L
						orderby x.Enum.Ordinal, x.Enum.Value
						select x.Enum.DisplayName));
				}
				// Frequency values count only for the dialog's selected date, and FrequencyWeek
				// values only for its week. An older value is blanked and IsChanged reset to 0,
				// but its History and Mode are still loaded below. Passing doEmptyFrequency false
				// keeps the value.
				if (doEmptyFrequency && ((dataDefinition.InputType == DataDefinitionInputType.Frequency && !(currentValue.UpdatedAt.Date == Row.DialogViewModel.SelectedDate.Date)) || (dataDefinition.InputType == DataDefinitionInputType.FrequencyWeek && !Global.DatesAreInTheSameWeek(currentValue.UpdatedAt.Date, Row.DialogViewModel.SelectedDate.Date))))
				{
					OldIsSegregate = default(bool?);
					OldValue = null;
					IsSegregate = default(bool?);
					CurrentValue = null;
					AdditionalNotes = null;
					IsChanged = 0;
				}
				// Without stored history an empty array is used, so after a completed reload
				// History is never null.
				if (currentValue.History != null)
				{
					History = CharacterizationItemDataHistory.Load(DataDefinition, currentValue.History).ToArray();
				}
				else
				{
					History = new CharacterizationItemDataHistory[0];
				}
				Mode = currentValue.Mode;
				OldMode = currentValue.Mode;
			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Reattaches a cell to its row and definition and fetches both its collapsed and expanded
        /// templates from the dialog. It then normalises Old/Current values and validates them.
        /// Last, it caches the current file tree and the first-level history files.
        /// </summary>
        internal void FixViewModel(CharacterizationItem item, DataDefinition dataDefinition, bool addToCache)
		{
			DataFileValue dataFileValue = null;
			Row = item;
			DataDefinition = dataDefinition;
			Template = item.DialogViewModel.GetTemplate(dataDefinition, expanded: false);
			TemplateExpanded = item.DialogViewModel.GetTemplate(dataDefinition, expanded: true);
			if (DataDefinition.Type == DataType.Enum)
			{
				if (OldValue is string oldEnumText)
				{
					// Enum values held as text carry five characters before the Guid, and those
					// characters are skipped. Shorter or malformed text makes the Guid constructor
					// throw. An Id not found in EnumValues yields null.
					Guid idOldEnumValue = new Guid(oldEnumText.Substring(5));
					OldValue = EnumValues.Where((CharacterizationItemDataEnumValues x) => x.Enum.Id == idOldEnumValue).FirstOrDefault();
				}
				if (CurrentValue is string currentEnumText)
				{
					Guid idCurrentEnumValue = new Guid(currentEnumText.Substring(5));
					CurrentValue = EnumValues.Where((CharacterizationItemDataEnumValues x) => x.Enum.Id == idCurrentEnumValue).FirstOrDefault();
				}
			}
			switch (DataDefinition.Type)
			{
			case DataType.Decimal:
				ValidateValue = ValidateDecimal();
				break;
			case DataType.Int:
				ValidateValue = ValidateInt();
				break;
			case DataType.String:
				ValidateValue = ValidateString();
				break;
			case DataType.Photo:
				ValidateValue = ValidateString();
				break;
			}
			string oldText = OldValue as string;
			// An empty string is treated the same as no old value.
			if (oldText != null && oldText.Length == 0)
			{
				OldValue = null;
			}
			if (OldValue is DataFileValue oldFile)
			{
				dataFileValue = CurrentValue as DataFileValue;
				// When the old and current files share an Id, OldValue is pointed at the current
				// instance, so both properties refer to one object.
				if (dataFileValue != null && oldFile.Id == dataFileValue.Id)
				{
					OldValue = dataFileValue;
				}
			}
			if (CurrentValue is DataFileValue currentFile)
			{
				foreach (DataFileValue file in currentFile.EnumerateDataFileValues(null))
				{
					// The key and the dependency both use the Id's 32-digit "N" form, with a
					// ten-year expiry. UploadDataFileValues invalidates that dependency after a
					// successful upload.
					Global.Cache.Add("LoadDataFileValue." + file.Id.ToString("N"), file, DateTime.UtcNow.AddYears(10), file.Id.ToString("N"));
				}
			}
			if (History?.Length > 0)
			{
				// Only the history files themselves are cached here; unlike the current file,
				// their nested files are not enumerated.
				foreach (DataFileValue historyFile in from x in History
					where x.CurrentValue is DataFileValue
					select x.CurrentValue as DataFileValue)
				{
					Global.Cache.Add("LoadDataFileValue." + historyFile.Id.ToString("N"), historyFile, DateTime.UtcNow.AddYears(10), historyFile.Id.ToString("N"));
				}
			}
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public partial class CharacterizationItem : BaseModel, ISelectable
	{
		/// <summary>
		/// Back-reference to the owning dialog. It is excluded from JSON, so it must come from the
		/// constructor or setter.
		/// </summary>
		private CharacterizationDialogViewModel dialogViewModel;

		private Guid id;

		private CharacterizationConcept concept;

		private CharacterizationItemData[] data;

		private ProgressBarViewModel progress = new ProgressBarViewModel();

		private CharacterizationItemData lastFocused;

		private bool isIconsChanged;

		private bool isSelected;

		private bool isSelectedForCopy;

		private Brush background = Brushes.Transparent;

		private int? numberOfEvaluated;

		private long? offlineRowId;

		[JsonIgnore]
		public CharacterizationDialogViewModel DialogViewModel
		{
			get
			{
				return dialogViewModel;
			}
			set
			{
				if (dialogViewModel != value)
				{
					dialogViewModel = value;
					RaisePropertyChanged("DialogViewModel");
				}
			}
		}

		[JsonProperty]
		public Guid Id
		{
			get
			{
				return id;
			}
			set
			{
				if (id != value)
				{
					id = value;
					RaisePropertyChanged("Id");
				}
			}
		}

		[JsonProperty]
		public CharacterizationConcept Concept
		{
			get
			{
				return concept;
			}
			set
			{
				// Setting a concept links it back to this row and takes the row Id from the
				// concept's group, or Guid.Empty when there is none.
				if (concept != value)
				{
					concept = value;
					if (concept != null)
					{
						concept.CharacterizationItem = this;
						Id = concept.CharacterizationGroup?.Id ?? Guid.Empty;
					}
					RaisePropertyChanged("Concept");
				}
			}
		}

		[JsonProperty]
		public CharacterizationItemData[] Data
		{
			get
			{
				return data;
			}
			set
			{
				if (data != value)
				{
					data = value;
					RaisePropertyChanged("Data");
				}
			}
		}

		[JsonIgnore]
		public ProgressBarViewModel Progress
		{
			get
			{
				return progress;
			}
			set
			{
				if (progress != value)
				{
					RaisePropertyChanging("Progress");
					progress = value;
					RaisePropertyChanged("Progress");
				}
			}
		}

		[JsonIgnore]
		public CharacterizationItemData LastFocused
		{
			get
			{
				return lastFocused;
			}
			set
			{
				if (lastFocused != value)
				{
					lastFocused = value;
					RaisePropertyChanged("LastFocused");
				}
			}
		}

		[JsonProperty]
		public bool IsChanged
		{
			get
			{
			    // The value is computed on read: it is true if the icons changed, any cell's
			    // IsChanged is non-zero, or any custom data context reports a change.
			    if (!IsIconsChanged && !data.Where((CharacterizationItemData x) => x.IsChanged != 0).Any() && (concept.CustomColumnDataContext == null || !concept.CustomColumnDataContext.Where((object x) => x is ICharacterizationDialogCustomDataContextIsChanged characterizationDialogCustomDataContextIsChanged && characterizationDialogCustomDataContextIsChanged.IsChanged).Any()))
			    {
			        return false;
			    }

			    return true;
			}
			set
			{
				// The assigned value is ignored; the setter only raises a notification so that
				// bindings read the computed getter again.
				RaisePropertyChanged("IsChanged");
			}
		}

		[JsonProperty]
		public bool IsIconsChanged
		{
			get
			{
				return isIconsChanged;
			}
			set
			{
				if (isIconsChanged != value)
				{
					isIconsChanged = value;
					RaisePropertyChanged("IsIconsChanged");
					RaisePropertyChanged("IsChanged");
				}
			}
		}

		[JsonIgnore]
		public bool IsSelected
		{
			get
			{
				return isSelected;
			}
			set
			{
				if (isSelected == value)
				{
					return;
				}
				isSelected = value;
				// On selection, MultiEnum cells refresh their per-value selected flags. RowColor
				// is reset to -1 on every change, whether selecting or deselecting.
				if (isSelected)
				{
					CharacterizationItemData[] array = Data;
					foreach (CharacterizationItemData characterizationItemData in array)
					{
						if (characterizationItemData.DataDefinition?.Type == DataType.MultiEnum)
						{
							characterizationItemData.UpdateIsEnumValuesSelected();
						}
					}
				}
				RaisePropertyChanged("IsSelected");
				Concept.RowColor = -1;
			}
		}

		[JsonIgnore]
		public bool IsSelectedForCopy
		{
			get
			{
				return isSelectedForCopy;
			}
			set
			{
				if (isSelectedForCopy != value)
				{
					isSelectedForCopy = value;
					RaisePropertyChanged("IsSelectedForCopy");
				}
			}
		}

		[JsonIgnore]
		public Brush Background
		{
			get
			{
				return background;
			}
			set
			{
				if (background != value)
				{
					RaisePropertyChanging("Background");
					background = value;
					RaisePropertyChanged("Background");
				}
			}
		}

		[JsonProperty]
		public int? NumberOfEvaluated
		{
			get
			{
				return numberOfEvaluated;
			}
			set
			{
				if (numberOfEvaluated != value)
				{
					numberOfEvaluated = value;
					RaisePropertyChanged("NumberOfEvaluated");
				}
			}
		}

		[JsonIgnore]
		public long? OfflineRowId
		{
			get
			{
				return offlineRowId;
			}
			set
			{
				if (offlineRowId != value)
				{
					offlineRowId = value;
					RaisePropertyChanged("OfflineRowId");
				}
			}
		}
        
		public CharacterizationItem()
		{
		}

		public CharacterizationItem(CharacterizationDialogViewModel dialogViewModel)
		{
			this.dialogViewModel = dialogViewModel;
		}

        /// <summary>
        /// Called with commit false before saving and with commit true after it. A read-only
        /// concept contributes nothing. Returns true only if at least one changed cell's value was
        /// added to values.
        /// </summary>
        internal bool GetValues(List<CharacterizationDataValue> values, List<CharacterizationGroupExtra> extra, bool commit, long? idOfflineWork, DateTime commitDate, Guid? idCancelSignal = null)
		{
			bool added = false;
			if (Concept.IsReadOnly)
			{
				return false;
			}
			if (Concept.CustomColumnDataContext != null && Concept.CustomColumnDataContext.Count > 0)
			{
				foreach (object item in Concept.CustomColumnDataContext)
				{
					if (!(item is ICharacterizationDialogCustomColumnDataContext characterizationDialogCustomColumnDataContext))
					{
						continue;
					}
					// A failing BeforeCommit or AfterCommit stops the method before any cell is
					// read, so values gets nothing from this row. Extras already added from
					// earlier contexts stay in the list.
					if (!commit && !characterizationDialogCustomColumnDataContext.BeforeCommit())
					{
						return false;
					}
					if (extra != null)
					{
						CharacterizationGroupExtra itemExtra = characterizationDialogCustomColumnDataContext.GetExtra();
						if (itemExtra != null)
						{
							extra.Add(itemExtra);
						}
					}
					if (commit && !characterizationDialogCustomColumnDataContext.AfterCommit())
					{
						return false;
					}
				}
			}
			List<CharacterizationDataValue> dataToCommit = new List<CharacterizationDataValue>();
			foreach (CharacterizationItemData itemData in Data)
			{
				// Every cell appends to the local list, including unchanged cells. The pre-save
				// and post-save hooks receive this whole list, not only the changes.
				itemData.GetValue(dataToCommit, commit, idOfflineWork, commitDate);
			}
			if (!commit && Concept.OnPreSave != null)
			{
				Concept.OnPreSave(dataToCommit);
			}
			if (commit && Concept.OnPostSave != null)
			{
				Concept.OnPostSave(dataToCommit);
			}
			if (values != null)
			{
				foreach (CharacterizationItemData itemData in Data)
				{
					if (itemData.IsChanged != 0)
					{
						// A cell is matched to its value by definition Id, and only the first
						// match is used.
						CharacterizationDataValue characterizationDataValue = dataToCommit.Where((CharacterizationDataValue x) => x.IdDataDefinition == itemData.DataDefinition.Id).FirstOrDefault();
						if (characterizationDataValue != null)
						{
							added = true;
							values.Add(characterizationDataValue);
						}
					}
				}
			}
			return added;
		}

		/// <summary>
		/// Gathers files from each value's current and historic file trees, using a set so the same
		/// object is uploaded once. Returns null when nothing needs uploading.
		/// </summary>
		public static DataFileValue[] UploadDataFileValues(IEnumerable<CharacterizationDataValue> dataToCommit, Guid? idCancelSignal)
		{
			HashSet<DataFileValue> files = null;
			foreach (CharacterizationDataValue value in dataToCommit)
			{
				foreach (DataFileValue file in DataFileValue.EnumerateDataFileValues(null, value.DataFileValue, value.DataFileValueHistoric))
				{
					// The delete flag is refreshed before the test below, so files marked for
					// deletion are included.
					file.UpdateIsToDelete();
					if (file.IsNew || file.IsChanged || file.Metadata.IsToDelete)
					{
						if (files == null)
						{
							files = new HashSet<DataFileValue>();
						}
						files.Add(file);
					}
				}
			}
			if (files?.Count > 0)
			{
				foreach (DataFileValue file in files)
				{
					if (file.Metadata != null && !file.Metadata.CreatedBy.HasValue)
					{
						// Files without a creator are stamped with the current user before upload.
						file.Metadata.CreatedBy = Global.User.Id;
					}
				}
				if (DataFileValue.UploadDataFileValue(files, idCancelSignal))
				{
					// Cache dependencies are invalidated only when the upload reports success. The
					// file array is returned either way.
					foreach (Guid id in files.Select((DataFileValue x) => x.Id))
					{
						Global.Cache.InvalidateDependency(id.ToString("N"), false);
					}
				}
			}
			return (files?.Count > 0) ? files.ToArray() : null;
		}

		internal void SetLastFocused(CharacterizationItemData data)
		{
			LastFocused = data;
		}
	}

	[JsonObject(MemberSerialization.OptIn)]
	public partial class CharacterizationConceptFileBrowserDirectoryInfo : BaseModel
	{
		private int? totalImages;

		private int? totalImagesOffline;
	}
}
