/*
 * Backs one cell of a multi-client selection column. It keeps the chosen clients as Items
 * alongside a baseline list of Guids and derives IsChanged and IsEmpty from them. CustomColumn
 * must be set first, because Load, GetExtra, the selection command and BeforeGoOffline all read
 * CustomColumn.Data, which carries the client list and the XML element name. Load parses saved XML
 * into Items and a fresh baseline, the shared SelectClientsCommand replaces Selecteds from a
 * dialog, and GetExtra writes the selection back as XML. Commit and AfterCommit move the baseline
 * to the current selection. HistoryDialogItemViewModel separately turns history records into
 * per-entry item data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Dornebex.Noah.Lib.Serialization;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Tools.Commands;

namespace Dornebex.Noah.Portable.Dialogs
{
	/// <summary>
	/// Default opt-out serialization writes every public property not marked [JsonIgnore]. Row,
	/// CustomColumn and SelectClientsCommand are excluded explicitly.
	/// </summary>
	[JsonObject]
	public class DataDefinitionCustomColumnMultipleClientsSelector : BaseModel, ICharacterizationDialogCustomColumnDataContext, ICharacterizationDialogCustomDataContextIsChanged
	{
		#region Fields
		
		private CharacterizationDialogViewModel.CharacterizationItem row;
		private CharacterizationDialogCustomColumn customColumn;
		private bool isChanged;
		private bool isEmpty;
		private List<Item> selecteds;
		private List<Guid> originalSelecteds;

		/// <summary>
		/// Static, so one command object serves every instance. The cell to act on arrives as the
		/// command parameter.
		/// </summary>
		private static SimpleCommand selectClientsCommand;
		#endregion Fields

		#region Properties
		[JsonIgnore]
		public CharacterizationDialogViewModel.CharacterizationItem Row
		{
			get { return this.row; }
			set
			{
				if (this.row == value)
					return;

				// IsChanged and IsEmpty are recomputed before PropertyChanged("Row"), so listeners
				// reacting to Row already see updated flags.
				RaisePropertyChanging("Row");
				this.row = value;
				this.UpdateIsChanged();
				this.UpdateIsEmpty();
				RaisePropertyChanged("Row");
			}
		}

		[JsonIgnore]
		public CharacterizationDialogCustomColumn CustomColumn
		{
			get { return this.customColumn; }
			set
			{
				if (this.customColumn == value)
					return;

				RaisePropertyChanging("CustomColumn");
				this.customColumn = value;
				RaisePropertyChanged("CustomColumn");
			}
		}
		
		[JsonProperty]
		public bool IsChanged
		{
			get { return this.isChanged; }
			set
			{
				if (this.isChanged == value)
					return;

				RaisePropertyChanging("IsChanged");
				this.isChanged = value;
				RaisePropertyChanged("IsChanged");
			}
		}

		[JsonProperty]
		public bool IsEmpty
		{
			get { return this.isEmpty; }
			set
			{
				if (this.isEmpty == value)
					return;

				RaisePropertyChanging("IsEmpty");
				this.isEmpty = value;
				RaisePropertyChanged("IsEmpty");
			}
		}

		[JsonProperty]
		public List<Item> Selecteds
		{
			get { return this.selecteds; }
			set
			{
				if (this.selecteds == value)
					return;

				RaisePropertyChanging("Selecteds");
				this.selecteds = value;
				RaisePropertyChanged("Selecteds");
				// Only assigning a new list recomputes the flags. Adding to or removing from the
				// existing list in place leaves IsChanged and IsEmpty stale.
				this.UpdateIsChanged();
				this.UpdateIsEmpty();
			}
		}
		
		[JsonProperty]
		public List<Guid> OriginalSelecteds
		{
			get { return this.originalSelecteds; }
			// Unlike the other setters, this one raises no notification and does not recompute
			// IsChanged.
			set { this.originalSelecteds = value; }
		}
		[JsonIgnore]
		[System.Xml.Serialization.XmlIgnore]
		public SimpleCommand SelectClientsCommand
		{
			get { return DataDefinitionCustomColumnMultipleClientsSelector.selectClientsCommand; }
		}
		#endregion Properties

		#region Constructor
		public DataDefinitionCustomColumnMultipleClientsSelector()
		{
			// CanExecute is true only for a cell with a Row whose Concept is not read-only.
			// Execute ignores any parameter that is not a cell of this type.
			if (selectClientsCommand == null)
				selectClientsCommand = new SimpleCommand(delegate (object p) { var cell = p as DataDefinitionCustomColumnMultipleClientsSelector; return cell != null && cell.row != null && !cell.row.Concept.IsReadOnly; }, o => { var item = o as DataDefinitionCustomColumnMultipleClientsSelector; if (item != null) SelectClients(item); });
		}
		#endregion Constructor

		#region Private Methods
		private static void SelectClients(DataDefinitionCustomColumnMultipleClientsSelector dataContext)
		{
			var customColumnData = dataContext.CustomColumn.Data as CharacterizationDialogCustomColumnMultipleClientsSelector;
			var vm = new SelectClientsDialog.ViewModel();
			var dialog = new SelectClientsDialog(vm);
			// The current selection is passed as Ids so the dialog can preselect it. A null
			// Selecteds counts as no selection.
			vm.ReloadClients(customColumnData.Clients,
				(dataContext.Selecteds ?? Enumerable.Empty<Item>()).Select(x => x.Id));
			dialog.ShowDialog();
			// A null dialog result counts as cancel and leaves Selecteds untouched. On confirm, a
			// new list replaces the old one, so the setter recomputes both flags.
			if (dialog.MyDialogResult.GetValueOrDefault())
			{
				var selecteds = new List<Item>();
				foreach (var item in vm.Items.Where(x => x.IsSelected))
				{
					selecteds.Add(new Item()
					{
						Id = item.Client.Id,
						Name = item.Client.Name
					});
				}

				dataContext.Selecteds = selecteds;
			}
		}

		private void UpdateIsChanged()
		{
			// Ids are sorted and joined in "N" form, making the comparison order-insensitive. For
			// example, selection [B, A] and baseline [A, B] give equal strings, so IsChanged is
			// false. Null and empty lists both give "", and duplicates count, so [A, A] differs
			// from [A].
			var originalIds = Selecteds == null ? string.Empty : string.Join(",", Selecteds.OrderBy(x => x.Id).Select(x => x.Id.ToString("N")));
			var newIds = originalSelecteds == null ? string.Empty : string.Join(",", originalSelecteds.OrderBy(x => x).Select(x => x.ToString("N")));
			this.IsChanged = !originalIds.Equals(newIds);
		}

		private void UpdateIsEmpty()
		{
			this.IsEmpty = this.Selecteds == null || this.Selecteds.Count == 0;
		}
		#endregion Private Methods

		#region Interface ICharacterizationDialogCustomColumnDataContext
		public void Load(string extraXml)
		{
			// Null or empty input returns without touching Selecteds, the baseline or IsChanged.
			if (string.IsNullOrEmpty(extraXml))
				return;

			var xml = new XmlDocument();
			xml.LoadXml(extraXml);

			var data = this.CustomColumn.Data as CharacterizationDialogCustomColumnMultipleClientsSelector;
			// Looks for a child of the root named after the column data's Name. If it is absent,
			// current state is left as it was.
			var rootNode = xml.DocumentElement.SelectSingleNode(data.Name);
			if (rootNode == null)
				return;

			var items = new List<Item>();
			foreach (var item in rootNode.SelectNodes("item").Cast<XmlNode>())
			{
				Guid itemIdGuid;
				// Entries whose text is not a Guid, or whose client the cache does not return, are
				// skipped silently and are excluded from the baseline.
				if (Guid.TryParse(item.InnerText, out itemIdGuid))
				{
					var client = CacheObject.LoadClient(itemIdGuid);
					if (client != null)
					{
						items.Add(new Item()
						{
							Id = itemIdGuid,
							Name = client.Name
						});
					}
				}
			}
			// The baseline is set before Selecteds so the setter's UpdateIsChanged compares
			// against it. IsChanged is then forced false.
			this.originalSelecteds = new List<Guid>(items?.Select(x => x.Id) ?? Enumerable.Empty<Guid>());
			this.Selecteds = items;
			this.IsChanged = false;
		}

		public bool Commit(bool apply)
		{
			// Returns false when nothing changed. With apply false, it only reports the change.
			// With apply true, it also adopts the current selection as the new baseline.
			if (this.IsChanged == false)
				return false;

			if (apply)
			{
				this.originalSelecteds = new List<Guid>(selecteds?.Select(x => x.Id) ?? Enumerable.Empty<Guid>());
				this.IsChanged = false;
			}

			return true;
		}

		public string GetExtra()
		{
			var serializer = new CustomXmlSerializer(true);
			var data = this.CustomColumn.Data as CharacterizationDialogCustomColumnMultipleClientsSelector;
			// An empty selection still yields an empty element here, whereas the explicit
			// interface version returns null.
			serializer.WriteStartElement(data.Name);

			if ((this.Selecteds?.Count ?? 0) > 0)
			{
				foreach (var item in this.Selecteds)
				{
					serializer.WriteGuid("item", item.Id);
				}
			}

			serializer.WriteEndElement();
			return serializer.GetXml();
		}

		public bool Validate()
		{
			return true;
		}

		public bool BeforeCommit()
		{
			return true;
		}

		public bool AfterCommit()
		{
			this.originalSelecteds = new List<Guid>(selecteds?.Select(x => x.Id) ?? Enumerable.Empty<Guid>());
			this.UpdateIsChanged();
			return true;
		}

		public bool Execute()
		{
			return true;
		}

		public bool BeforeGoOffline()
		{
			// Loads the column's client list only when it is still null, blocking the caller until
			// the asynchronous listing calls back. If ids is null, Clients becomes an empty list,
			// so later calls skip the reload.
			if (this.CustomColumn.Data is CharacterizationDialogCustomColumnMultipleClientsSelector data && data.Clients == null)
			{
				var wait = new System.Threading.AutoResetEvent(false);
				CacheObject.ListClientAsync(true,
					(ids, ex) =>
					{
						try
						{
							var clients = new List<NoahWebService.Client>();
							if (ids != null)
							{
								foreach (var id in ids)
								{
									var client = CacheObject.LoadClient(id);
									if (client != null)
										clients.Add(client);
								}
							}
						
							data.Clients = clients;
						}
						finally
						{
							// Set runs in finally, so the waiting thread is released even if
							// loading a client throws.
							wait.Set();
						}
					});
				wait.WaitOne();
			}

			return true;
		}
		#endregion Interface ICharacterizationDialogCustomColumnDataContext

		#region Explicit Interface ICharacterizationDialogCustomColumnDataContext
		NoahWebService.CharacterizationGroupExtra ICharacterizationDialogCustomColumnDataContext.GetExtra()
		{
			// Returns null when the column data is not of the expected type or nothing is
			// selected. Otherwise it wraps the XML with Row.Id, so Row must be set.
			if (this.CustomColumn.Data is CharacterizationDialogCustomColumnMultipleClientsSelector data)
			{
				if (this.Selecteds == null || this.Selecteds.Count == 0)
					return null;

				var serializer = new CustomXmlSerializer(true);
				serializer.WriteStartElement(data.Name);

				if ((this.Selecteds?.Count ?? 0) > 0)
				{
					foreach (var item in this.Selecteds)
					{
						serializer.WriteGuid("item", item.Id);
					}
				}

				serializer.WriteEndElement();
				var xml = serializer.GetXml();

				return new NoahWebService.CharacterizationGroupExtra()
				{
					IdCharacterizationGroup = this.Row.Id,
					Extra = xml
				};
			}

			return null;
		}
		#endregion Explicit Interface ICharacterizationDialogCustomColumnDataContext

		[JsonObject(MemberSerialization.OptIn)]
		public class Item
		{
			/// <summary>
			/// OptIn limits serialization to these two properties.
			/// </summary>
			[JsonProperty]
			public Guid Id { get; set; }

			[JsonProperty]
			public string Name { get; set; }
		}
	}

	/// <summary>
	/// Wraps one history entry's item data so a view can bind to Value with change notification.
	/// </summary>
	public class HistoryDialogItemViewModel : BaseModel
	{
		#region Properties
		private CharacterizationDialogViewModel.CharacterizationItemData value;
		public CharacterizationDialogViewModel.CharacterizationItemData Value
		{
			get { return this.value; }
			set
			{
				if (this.value == value)
					return;

				RaisePropertyChanging("Value");
				this.value = value;
				RaisePropertyChanged("Value");
			}
		}
		#endregion Properties

		#region Methods
		internal static IEnumerable<CharacterizationDialogViewModel.CharacterizationItemData> Convert(CharacterizationDialogViewModel.CharacterizationItemData cell, NoahWebService.CharacterizationDataValueHistory[] history)
		{
			// This is an iterator, so nothing runs until it is enumerated. Each history record is
			// copied into a new value and a new item data that shares the cell's Row,
			// DataDefinition and Template.
			foreach (var historyItem in history)
			{
				var itemData = new CharacterizationDialogViewModel.CharacterizationItemData(false)
				{
					Row = cell.Row,
					DataDefinition = cell.DataDefinition,
					Template = cell.Template
				};
				var value = new NoahWebService.CharacterizationDataValue();
				value.LoadFrom(historyItem);
				itemData.ReloadData(value, false);

				yield return itemData;
			}
		}
		#endregion Methods
	}
}
