/*
 * Describes one configurable grid column as a property-change-notifying model whose persisted form
 * is JSON. Every setter returns early on an equal value, so PropertyChanged fires only on a real
 * change. Templates and styles exist twice: as live WPF objects, which are never serialized, and
 * as name strings, which are. Placement against other columns is expressed through nullable Guids.
 * Free-form column data travels in Data, and RaiseOnBeforeGoOffline lets code holding this
 * instance notify subscribers of OnBeforeGoOffline.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
	/// <summary>
	/// With OptIn, only members marked [JsonProperty] are written or read. After deserialization,
	/// the DataTemplate and Style properties therefore stay null and only their *Name strings are
	/// filled.
	/// </summary>
	[JsonObject(MemberSerialization.OptIn)]
	public class CharacterizationDialogCustomColumn : BaseModel
	{
		#region Enums
		/// <summary>
		/// Newtonsoft writes enums as integers unless told otherwise, so stored values are 0 for
		/// Pedigree through 8 for CharacterizationGroupIcons. Inserting or reordering members would
		/// change what saved data means.
		/// </summary>
		public enum CustomColumnTypeEnum
		{
			Pedigree = 0,
			Summary,
			FemaleSummary,
			MaleSummary,
			FastScroll,
			Denominations,
			RecodeAccession,
			MultipleClientsSelector,
			CharacterizationGroupIcons
		}
		#endregion Enums

		#region Fields
		private Guid id;
		private string gridHeaderTitle;
		private string headerTitle;
		private bool hidden;
		private CustomColumnTypeEnum customColumnType;
		private DataTemplate headerHorizontalTemplate;
		private string headerHorizontalTemplateName;
		private DataTemplate headerVerticalTemplate;
		private string headerVerticalTemplateName;
		private Style headerHorizontalStyle;
		private string headerHorizontalStyleName;
		private Style headerVerticalStyle;
		private string headerVerticalStyleName;
		private DataTemplate cellTemplate;
		private string cellTemplateName;
		/// <summary>
		/// Defaults to Auto sizing, which fits the column to its header and cells. A deserialized
		/// Width replaces this default.
		/// </summary>
		private DataGridLength width = new DataGridLength(1.0, DataGridLengthUnitType.Auto);
		/// <summary>
		/// Nullable, so an unset position stays distinct from Guid.Empty and serializes as null.
		/// </summary>
		private Guid? insertBefore;
		private Guid? insertAfter;
		private Guid? sameDataContextIndex;

		/// <summary>
		/// Typed as object. Its JSON form comes from the converter declared on Data, not from
		/// default serialization.
		/// </summary>
		private object data;
		#endregion Fields

		#region Properties
		[JsonProperty]
		public Guid Id
		{
			get { return this.id; }
			// The equality guard keeps re-assigning the current value from raising
			// PropertyChanged. The same pattern repeats in every setter below.
			set
			{
				if (this.id == value)
					return;

				this.id = value;
				RaisePropertyChanged("Id");
			}
		}

		[JsonProperty]
		public string GridHeaderTitle
		{
			get { return this.gridHeaderTitle; }
			set
			{
				// String == compares contents, so assigning an equal but separate string instance
				// raises nothing.
				if (this.gridHeaderTitle == value)
					return;

				this.gridHeaderTitle = value;
				RaisePropertyChanged("GridHeaderTitle");
			}
		}

		[JsonProperty]
		public string HeaderTitle
		{
			get { return this.headerTitle; }
			set
			{
				if (this.headerTitle == value)
					return;

				this.headerTitle = value;
				RaisePropertyChanged("HeaderTitle");
			}
		}

		[JsonProperty]
		public bool Hidden
		{
			get { return this.hidden; }
			set
			{
				if (this.hidden == value)
					return;

				this.hidden = value;
				RaisePropertyChanged("Hidden");
			}
		}

		[JsonProperty]
		public CustomColumnTypeEnum CustomColumnType
		{
			get { return this.customColumnType; }
			set
			{
				if (this.customColumnType == value)
					return;
				this.customColumnType = value;
				RaisePropertyChanged("CustomColumnType");
			}
		}
		[JsonIgnore]
		public DataTemplate HeaderHorizontalTemplate
		{
			get { return this.headerHorizontalTemplate; }
			set
			{
				// DataTemplate == compares references, so a different but equivalent template
				// instance still raises a change.
				if (this.headerHorizontalTemplate == value)
					return;

				this.headerHorizontalTemplate = value;
				RaisePropertyChanged("HeaderHorizontalTemplate");
				}
		}
		[JsonProperty]
		public string HeaderHorizontalTemplateName
		{
			get { return this.headerHorizontalTemplateName; }
			set
			{
				if (this.headerHorizontalTemplateName == value)
					return;

				this.headerHorizontalTemplateName = value;
				RaisePropertyChanged("HeaderHorizontalTemplateName");
			}
		}
		[JsonIgnore]
		public DataTemplate HeaderVerticalTemplate
		{
			get { return this.headerVerticalTemplate; }
			set
			{
				if (this.headerVerticalTemplate == value)
					return;

				this.headerVerticalTemplate = value;
				RaisePropertyChanged("HeaderVerticalTemplate");
			}
		}
		[JsonProperty]
		public string HeaderVerticalTemplateName
		{
			get { return this.headerVerticalTemplateName; }
			set
			{
				if (this.headerVerticalTemplateName == value)
					return;

				this.headerVerticalTemplateName = value;
				RaisePropertyChanged("HeaderVerticalTemplateName");
			}
		}
		[JsonIgnore]
		public Style HeaderHorizontalStyle
		{
			get { return this.headerHorizontalStyle; }
			set
			{
				if (this.headerHorizontalStyle == value)
					return;

				this.headerHorizontalStyle = value;
				RaisePropertyChanged("HeaderHorizontalStyle");
			}
		}
		[JsonProperty]
		public string HeaderHorizontalStyleName
		{
			get { return this.headerHorizontalStyleName; }
			set
			{
				if (this.headerHorizontalStyleName == value)
					return;

				this.headerHorizontalStyleName = value;
				RaisePropertyChanged("HeaderHorizontalStyleName");
			}
		}
		[JsonIgnore]
		public Style HeaderVerticalStyle
		{
			get { return this.headerVerticalStyle; }
			set
			{
				if (this.headerVerticalStyle == value)
					return;

				this.headerVerticalStyle = value;
				RaisePropertyChanged("HeaderVerticalStyle");
			}
		}
		[JsonProperty]
		public string HeaderVerticalStyleName
		{
			get { return this.headerVerticalStyleName; }
			set
			{
				if (this.headerVerticalStyleName == value)
					return;

				this.headerVerticalStyleName = value;
				RaisePropertyChanged("HeaderVerticalStyleName");
			}
		}
		[JsonIgnore]
		public DataTemplate CellTemplate
		{
			get { return this.cellTemplate; }
			set
			{
				if (this.cellTemplate == value)
					return;

				this.cellTemplate = value;
				RaisePropertyChanged("CellTemplate");
			}
		}
		[JsonProperty]
		public string CellTemplateName
		{
			get { return this.cellTemplateName; }
			set
			{
				if (this.cellTemplateName == value)
					return;

				this.cellTemplateName = value;
				RaisePropertyChanged("CellTemplateName");
			}
		}
		[JsonProperty]
		public DataGridLength Width
		{
			get { return this.width; }
			set
			{
				// DataGridLength is a struct compared by value, so re-assigning an identical width
				// does not notify.
				if (this.width == value)
					return;

				this.width = value;
				RaisePropertyChanged("Width");
			}
		}
		[JsonProperty]
		public Guid? InsertBefore
		{
			get { return this.insertBefore; }
			set
			{
				// For Guid?, two nulls compare equal and null versus any Guid compares unequal.
				// Clearing an already-null value therefore raises nothing.
				if (this.insertBefore == value)
					return;

				this.insertBefore = value;
				RaisePropertyChanged("InsertBefore");
				}
		}
		[JsonProperty]
		public Guid? InsertAfter
		{
			get { return this.insertAfter; }
			set
			{
				if (this.insertAfter == value)
					return;

				this.insertAfter = value;
				RaisePropertyChanged("InsertAfter");
				}
		}
		[JsonProperty]
		public Guid? SameDataContext
		{
			get { return this.sameDataContextIndex; }
			set
			{
				if (this.sameDataContextIndex == value)
					return;

				this.sameDataContextIndex = value;
				RaisePropertyChanged("SameDataContext");
			}
		}
		/// <summary>
		/// object == is reference equality. Two boxed values that are equal, such as two separately
		/// boxed 5s, still count as a change and notify.
		/// </summary>
		[JsonProperty]
		[JsonConverter(typeof(CharacterizationDialogViewModel.CurrentValueObjectSerializer))]
		public object Data
		{
			get { return this.data; }
			set
			{
				if (this.data == value)
					return;

				this.data = value;
				RaisePropertyChanged("Data");
			}
		}
		#endregion Properties

		#region Events
		public event EventHandler OnBeforeGoOffline;
		#endregion Events

		#region Internals
		internal void RaiseOnBeforeGoOffline()
		{
			// With no subscribers this is a no-op. Handlers run synchronously on the caller's
			// thread before this method returns.
			this.OnBeforeGoOffline?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// What a save keeps of the column: its Data.
		/// </summary>
		internal object SaveObject()
		{
			// Returns the same reference held in Data, not a copy.
			return this.Data;
		}
		#endregion Internals

		#region Constructor
		/// <summary>
		/// A new instance starts with Guid.Empty Id, Hidden false, CustomColumnType Pedigree (0),
		/// Auto width and all other references null.
		/// </summary>
		public CharacterizationDialogCustomColumn()
		{
		}
		#endregion Constructor
	}
}
