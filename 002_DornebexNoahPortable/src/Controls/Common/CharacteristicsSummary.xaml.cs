/*
 * Shows the summary characteristics of one accession, either as a list of templated rows or as a
 * single icon with a count. A change to IdAccession, Items or TemplateFullDataDefinition calls
 * Rebuild on the UI thread. So does an update notice for the accession's characterization group.
 * Rebuild draws a caller-supplied Items list as given, or loads the accession's summary values on
 * a pool thread through GetListItems. GetListItems turns each value into an Item with
 * CreateListItem. Draw hands the finished list to the items control through the dispatcher, and a
 * version counter stops an outdated load from overwriting a newer one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.Globalization;
using Newtonsoft.Json;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Interaction logic for CharacteristicsSummary.xaml
    /// </summary>
	public partial class CharacteristicsSummary : UserControl, IWeakEventListener
	{
		#region Dependency Properties
        /// <summary>
        /// The default is Guid.Empty. Rebuild clears the list for Guid.Empty, but for null it loads
        /// nothing and leaves the current list in place.
        /// </summary>
        public static readonly DependencyProperty IdAccessionProperty =
            DependencyProperty.Register("IdAccession", typeof(Guid?), typeof(CharacteristicsSummary),
            new UIPropertyMetadata(Guid.Empty, new PropertyChangedCallback(IdAccessionChangedCallBack)));

        /// <summary>
        /// When this is non-null, Rebuild draws it directly and never looks at IdAccession.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(List<object>), typeof(CharacteristicsSummary),
            new UIPropertyMetadata(null, new PropertyChangedCallback(ItemsChangedCallBack)));

        public static readonly DependencyProperty TemplateFullDataDefinitionProperty =
            DependencyProperty.Register("TemplateFullDataDefinition", typeof(DataTemplate), typeof(CharacteristicsSummary),
            new UIPropertyMetadata(null, new PropertyChangedCallback(TemplateFullDataDefinitionChangedCallBack)));

        /// <summary>
        /// PrefixChangedCallBack compares this without regard to case against "Female" and "Male"
        /// to choose which image to show.
        /// </summary>
        public static readonly DependencyProperty PrefixProperty =
            DependencyProperty.Register("Prefix", typeof(String), typeof(CharacteristicsSummary),
            new UIPropertyMetadata(string.Empty, new PropertyChangedCallback(PrefixChangedCallBack)));
		#endregion

        /// <summary>
        /// Set to true through ref by CreateListItem when any shown value is segregate, and reset
        /// at the start of every rebuild. Draw reads it to choose the header row.
        /// </summary>
        private bool accessionSegregate = false;
        /// <summary>
        /// Written by GetListItems from the loaded accession, and cleared when the accession id
        /// changes through the wrapper or is Guid.Empty.
        /// </summary>
        private Guid idCharacterization;
        /// <summary>
        /// Holds the characterization group of the last loaded accession. ReceiveWeakEvent compares
        /// incoming update ids against it. It stays null until a load finds an accession.
        /// </summary>
        private Guid? idCharacterizationGroup = null;
        /// <summary>
        /// Incremented by each Rebuild. RebuildItems draws only if the version it captured still
        /// equals this value.
        /// </summary>
        private int rebuildVersion;
        public bool Wrap { get; set; }
        public System.Windows.Controls.Orientation Orientation { get; set; }
        /// <summary>
        /// When false, Rebuild blocks its caller until the load task and its continuation finish.
        /// The dispatched UI updates still run afterwards.
        /// </summary>
        public bool AsyncRebuild { get; set; } = true;
        public Guid? IdAccession
        {
            get
            {
                return GetValue(IdAccessionProperty) as Guid?;
            }
            set
            {
                // Compares against IconData's copy rather than the dependency value. An assignment
                // equal to that copy skips SetValue, and with it the rebuild callback.
                if(this.IconData.IdAccession != value)
                {
                    idCharacterization = Guid.Empty;
                    this.IconData.IdAccession = value;
                    SetValue(IdAccessionProperty, value);
                }
            }
        }

		public List<object> Items
		{
			get
			{
				return GetValue(ItemsProperty) as List<object>;
			}
			set
			{
				SetValue(ItemsProperty, value);
			}
		}

		public DataTemplate TemplateFullDataDefinition
		{
			get
			{
				return GetValue(TemplateFullDataDefinitionProperty) as DataTemplate;
			}
			set
			{
				SetValue(TemplateFullDataDefinitionProperty, value);
			}
		}

        public string Prefix
        {
            get { return GetValue(PrefixProperty) as string; }
            set { SetValue(PrefixProperty, value); }
        }

        /// <summary>
        /// When true, Draw adds the header row even if no value is segregate.
        /// </summary>
        public bool ApplySegregateLabelWidth { get; set; }

        private bool showBorder;
        public bool ShowBorder
        {
            get { return showBorder; }
            // Looks up "BorderOn" or "BorderOff" in the application resources. If the key is
            // missing, the style becomes null.
            set { showBorder = value; ctrContainer.Style = Application.Current.Resources[showBorder ? "BorderOn" : "BorderOff"] as Style; }
        }

        /// <summary>
        /// When true, Draw shows only IconData and drops every summary row.
        /// </summary>
        public bool ShowAsIcon { get; set; }

        public CharacteristicsSummaryDataTemplateSelector ItemsTemplateSelector { get; set; }

        public IconDataModel IconData { get; set; }

        /// <summary>
        /// Raised on the UI thread by Draw after IconData.Counter is updated and before ItemsSource
        /// is replaced.
        /// </summary>
        public event EventHandler CounterChanged;

        public CharacteristicsSummary()
        {
            InitializeComponent();

            // In the designer the constructor stops here, so IconData stays null and no update
            // listener is registered.
            if (Global.IsInDesignMode)
                return;

            ItemsTemplateSelector = ctrItemsControl.ItemTemplateSelector as CharacteristicsSummaryDataTemplateSelector;

            // Seals each DataTemplate among the control's resources, so none of them can be
            // modified afterwards.
            foreach(var resource in this.Resources)
            {
                if(resource is DataTemplate dt)
                {
                    if (!dt.IsSealed)
                        dt.Seal();
                }
            }

            this.IconData = new IconDataModel();
            this.lblLoading.Visibility = Visibility.Collapsed;
            this.ctrItemsControl.Visibility = Visibility.Collapsed;
            // Uses the weak event pattern, so the notification source does not keep this control
            // alive.
            ObjectUpdatedEventManager<CharacterizationGroup>.AddListener(Global.EventNotifications, this);
        }

        ~CharacteristicsSummary()
        {

        }

        public void Rebuild()
        {
            // Reads the dependency properties here, on the calling thread, because dependency
            // objects check thread access. The pool-thread lambda works only with these copies.
            var items = Items;
            var idAccession = IdAccession;
            // Each rebuild supersedes any load still running from an earlier one.
            var version = ++rebuildVersion;
            // Shows the loading label until the continuation below swaps it back for the list.
            this.lblLoading.Visibility = Visibility.Visible;
            this.ctrItemsControl.Visibility = Visibility.Collapsed;

            var rebuildAction = new Func<Task>(async () => 
            {
                try
                {
                    // Cleared before any rows are built, so the header reflects only the current
                    // load.
                    this.accessionSegregate = false;
                    CreateContainer();

                    // Caller-supplied items are drawn as they are. No load runs and
                    // accessionSegregate stays false.
                    if (items != null)
                    {
                        Draw(items);
                        return;
                    }

                    // Guid.Empty empties the list right away, while a null id falls through and
                    // leaves the previous rows.
                    if(idAccession == Guid.Empty)
                    {
                        idCharacterization = Guid.Empty;
                        Action(() => { this.ctrItemsControl.ItemsSource = null; });
                        return;
                    }

                    if(idAccession != null)
                        await RebuildItems(idAccession, version);
                }
                catch (Exception)
                {

                }
            });

            if (AsyncRebuild)
            {
                // The continuation runs whether the rebuild finished, returned early or threw, so
                // the loading label is always hidden again.
                Task.Run(rebuildAction).ContinueWith(
                    t => 
                    {
                        this.Action(() => { this.lblLoading.Visibility = Visibility.Collapsed; this.ctrItemsControl.Visibility = Visibility.Visible; }); 
                    });
            }
            else
            {
                // Same work, but Wait holds the caller until the continuation has queued its UI
                // update.
                Task.Run(rebuildAction).ContinueWith(
                    t => 
                    {
                        this.Action(() => { this.lblLoading.Visibility = Visibility.Collapsed; this.ctrItemsControl.Visibility = Visibility.Visible; }); 
                    }).Wait();
            }
        }

        /// <summary>
        /// Runs the delegate immediately on the UI thread. From any other thread it only queues the
        /// delegate and returns before it has run.
        /// </summary>
        public void Action(Action action)
        {
            if(this.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                this.Dispatcher.InvokeAsync(action);
            }
        }

		#region Code
        private void CreateContainer()
        {
            Action( delegate 
            {
                // Wrap takes precedence over Orientation. For example, Wrap false with Orientation
                // Vertical selects "ItemsControlNoWrapVertical".
                ItemsPanelTemplate newPanel = Resources[Wrap ? "ItemsControlWrap" :
                    (Orientation == Orientation.Horizontal ? "ItemsControlNoWrapHorizontal" : "ItemsControlNoWrapVertical")] as ItemsPanelTemplate;

                // Assigns the panel only when it differs, which avoids rebuilding the panel on
                // every rebuild.
                if (ctrItemsControl.ItemsPanel != newPanel)
                {
                    ctrItemsControl.ItemsPanel = newPanel;
                }
            });

        }

        /// <summary>
        /// GetListItems writes the three fields through ref from a pool thread.
        /// A load that a later Rebuild superseded draws nothing.
        /// </summary>
        private async Task RebuildItems(Guid? idAccession, int version)
        {
            // Sets the icon's accession before the load, so the icon shows the new accession even
            // while rows are pending.
            IconData.IdAccession = idAccession;
            await Task.Run(() => 
            {
                // GetListItems blocks this pool thread. The result is drawn only if no newer
                // Rebuild has incremented rebuildVersion meanwhile.
                var result = GetListItems(idAccession, ref idCharacterization, ref accessionSegregate, ref idCharacterizationGroup);
                if (version == rebuildVersion)
                    Draw(result);
            });
        }

        /// <summary>
        /// Static, so callers without a control can build the same rows. The three ref arguments
        /// receive the accession's characterization, whether anything is segregate, and the group
        /// id.
        /// </summary>
        public static List<object> GetListItems(Guid? idAccession, ref Guid idCharacterization, ref bool accessionSegregate, ref Guid? idCharacterizationGroup)
        {
            // Cleared first so that a failed lookup leaves no stale group, and group notices stop
            // triggering rebuilds.
            idCharacterizationGroup = null;
            List<object> items = new List<object>();

            var accession = CacheObject.LoadAccession(idAccession ?? Guid.Empty);
            // An unknown accession yields an empty list and leaves idCharacterization unchanged.
            if (accession == null)
                return items;

            idCharacterization = accession.IdCharacterization;

            idCharacterizationGroup = accession.IdCharacterizationGroup;
            var summaryList = CacheObject.ListCharacteristicsSummary(accession.IdCharacterizationGroup);
            if (summaryList != null)
            {
                try
                {
                    // Requests every data definition and every value of the list in two batch
                    // calls before CreateListItem handles the items one by one.
                    CacheObject.LoadDataDefinitionMultiple(summaryList.Select(x => x.IdDataDefinition), true);
                    CacheObject.GetDataValueMultiple(new CharacterizationDataValue[][] { summaryList }, true, false);
                    // An exception stops the loop, and the catch keeps every row built before the
                    // failure.
                    foreach (var summaryItem in summaryList)
                    {
                        var listItem = CreateListItem(accession, summaryItem, ref accessionSegregate);
                        if (listItem != null)
                            items.Add(listItem);
                    }
                }
                catch (Exception)
                {

                }
            }

            return items;
        }



        /// <summary>
        /// Returns null to drop a row. With ignoreEmpty false, rows without a value or with an
        /// empty text are kept.
        /// </summary>
        public static Item CreateListItem(Accession accession, CharacterizationDataValue summaryItem, ref bool accessionSegregate, bool ignoreEmpty = true)
        {
            var dataDefinition = CacheObject.LoadDataDefinition(summaryItem.IdDataDefinition);

            if (dataDefinition == null)
                return null;

            // A characteristic with no recorded value is skipped unless the caller asks for empty
            // rows.
            if (summaryItem.IdDataValue == null && ignoreEmpty)
                return null;

            // The segregate flag is raised before any value is read, so it stays set even if the
            // row is later dropped.
            if (summaryItem.IsSegregate == true)
                accessionSegregate = true;

            var item = new Item() 
            { 
                Name = dataDefinition.Name,
                ShowPreviousDistinctMark = Global.ShowPreviousDistinctMark(accession, summaryItem.IdDataValue, summaryItem.IsSegregate, summaryItem.Previous != null, summaryItem.Previous?.IdDataValue, summaryItem.Previous?.IsSegregate),
                IsCopied = summaryItem.Mode == CharacterizationDataValueMode.Copied,
                IsPrediction = summaryItem.Mode == CharacterizationDataValueMode.Prediction
            };

            // Value mode picks a special template when the previous value was segregate and the
            // current one is not. Name mode shows the name only, and every other mode shows the
            // full definition.
            switch(dataDefinition.CompanyData.CharacteristicsSummary)
            {
                case CompanyDataCharacteristicsSummary.Value:
                    if (summaryItem.Previous?.IsSegregate == true && summaryItem.IsSegregate != true)
                        item.Template = "DataDefinitionValueGotHomozygous";
                    else
                        item.Template = "DataDefinitionValue";
                    break;
                case CompanyDataCharacteristicsSummary.Name:
                    item.Template = "DataDefinitionName";
                    break;
                default:
                    item.Template = "FullDataDefinition";
                    break;
            }

            // Each branch below returns null when the typed value cannot be loaded. An asterisk
            // before a text marks a segregate value.
            if(summaryItem.IdDataValue != null)
            {
                switch (dataDefinition.Type)
                {
                    case DataType.Bit:
                        var boolValue = CacheObject.GetDataBitValue(summaryItem.IdDataValue.Value, false);
                        if (boolValue == null)
                            return null;

                        // In Name mode a false bit strikes the name through rather than printing
                        // "No".
                        switch(dataDefinition.CompanyData.CharacteristicsSummary)
                        {
                            case CompanyDataCharacteristicsSummary.Name:
                                item.Strikethrough = !boolValue.Value;
                                break;
                            case CompanyDataCharacteristicsSummary.NameValue:
                            case CompanyDataCharacteristicsSummary.Value:
                                item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + (boolValue.Value ? "Yes" : "No");
                                break;
                        }

                        // Every mode except No gets a tooltip. A segregate true gives "*Yes".
                        if(dataDefinition.CompanyData.CharacteristicsSummary != CompanyDataCharacteristicsSummary.No)
                            item.Tooltip = (summaryItem.IsSegregate == true ? "*" : string.Empty) + (boolValue.Value ? "Yes" : "No");
                        break;

                    case DataType.Decimal:
                        var decimalValue = CacheObject.GetDataDecimalValue(summaryItem.IdDataValue.Value, false);
                        if (decimalValue == null)
                            return null;

                        // Uses the validation format or "G" with the current culture. For example,
                        // 3.5 with scale "cm", segregate, becomes "*3.5 cm".
                        item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + decimalValue.Value.ToString(dataDefinition.Validation?.Decimal?.StringFormat ?? "G") + (dataDefinition.Scale != null ? " " + dataDefinition.Scale.Name : "");
                        item.Tooltip = item.Value;
                        break;

                    case DataType.Enum:
                        var value = CacheObject.GetDataIntValue(summaryItem.IdDataValue.Value, false);
                        if (value == null)
                            return null;

                        // Matches the stored integer against the enum values. With no match, Value
                        // stays null and the row is dropped later unless Name mode applies.
                        var enumValue = dataDefinition.EnumValues.Where(x => x.Value == value.Value).FirstOrDefault();
                        if(enumValue != null)
                        {
                            item.Value = (enumValue.IsSegregate == true || summaryItem.IsSegregate == true ? "*" : string.Empty) + enumValue.DisplayName;
                            item.Tooltip = (enumValue.IsSegregate == true || summaryItem.IsSegregate == true ? "*" : string.Empty) + enumValue.FullName;
                            // A segregate enum option marks the whole accession as segregate, even
                            // when the stored value itself is not.
                            if (enumValue.IsSegregate == true)
                                accessionSegregate = true;
                        }
                        break;

                    case DataType.MultiEnum:
                        var flags = CacheObject.GetDataIntValue(summaryItem.IdDataValue.Value, false);
                        if (flags == null)
                            return null;

                        // Keeps every option that shares a bit with the stored flags. For example,
                        // flags 5 selects options 1 and 4, and also an option 3, because 3 & 5 =
                        // 1. Names are ordered by Ordinal, then Value.
                        var nameResult = string.Join(", ",
                            dataDefinition.EnumValues.Where(x => (x.Value & flags.Value) != 0)
                                .OrderBy(x => x.Ordinal)
                                .ThenBy(x => x.Value)
                                .Select(x => x.DisplayName));
                        var fullNameResult = string.Join(", ",
                            dataDefinition.EnumValues.Where(x => (x.Value & flags.Value) != 0)
                                .OrderBy(x => x.Ordinal)
                                .ThenBy(x => x.Value)
                                .Select(x => x.FullName));

                        if (flags.HasValue)
                        {
                            item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + nameResult;
                            item.Tooltip = (summaryItem.IsSegregate == true ? "*" : string.Empty) + fullNameResult;
                            if (summaryItem.IsSegregate == true)
                                accessionSegregate = true;
                        }
                        break;

                    case DataType.Int:

                        var intValue = CacheObject.GetDataIntValue(summaryItem.IdDataValue.Value, false);
                        if (intValue == null)
                            return null;

                        // Uses the style format or "N0" with the invariant culture. For example,
                        // 12345 becomes "12,345", with the scale name appended when one exists.
                        var intFormat = dataDefinition.Style?.Integer?.Format ?? "N0";
                        item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + intValue.Value.ToString(intFormat, System.Globalization.CultureInfo.InvariantCulture) + (dataDefinition.Scale != null ? " " + dataDefinition.Scale.Name : "");
                        item.Tooltip = item.Value;
                        break;

                    case DataType.String:
                        var stringValue = CacheObject.GetDataStringValue(summaryItem.IdDataValue.Value, false);
                        if (stringValue == null)
                            return null;

                        item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + stringValue;
                        item.Tooltip = item.Value;
                        break;

                    case DataType.Audio:
                    case DataType.Photo:
                        var fileValue = CacheObject.LoadDataFileValue(summaryItem.IdDataValue.Value);
                        // A file without a description produces no row.
                        if (fileValue == null || string.IsNullOrEmpty(fileValue.Description))
                            return null;

                        item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + fileValue.Description;
                        item.Tooltip = item.Value;
                        break;

                    case DataType.Date:
                        var dateValue = CacheObject.GetDataDateValue(summaryItem.IdDataValue.Value, false);
                        if (dateValue == null)
                            return null;

                        // A null format leaves ToString with its default date format.
                        var dateFormat = dataDefinition.Style?.Date?.StringFormat;
                        item.Value = (summaryItem.IsSegregate == true ? "*" : string.Empty) + dateValue.Value.ToString(dateFormat);
                        item.Tooltip = item.Value;
                        break;
                }
            }

            // Name-mode rows are kept even without a value text, with the segregate asterisk
            // placed before the name instead.
            if(dataDefinition.CompanyData.CharacteristicsSummary == CompanyDataCharacteristicsSummary.Name)
            {
                item.Name = string.Format("{0}{1}", (summaryItem.IsSegregate == true ? "*" : string.Empty), item.Name);
                return item;
            }

            // Any other row without a text is dropped when empty rows are ignored.
            if (ignoreEmpty && string.IsNullOrEmpty(item.Value))
                return null;

            return item;
        }

        /// <summary>
        /// Builds the display list on the calling thread and applies it on the UI thread. listItems
        /// is not changed.
        /// </summary>
        private void Draw(List<object> listItems)
        {
            List<object> items = new List<object>();
            if(ShowAsIcon)
            {
                items.Add(IconData);
            }
            else
            {
                // The header row carries only a template that tells whether any value is
                // segregate, and it is added before the data rows.
                if (ApplySegregateLabelWidth || this.accessionSegregate)
                    items.Add(new Item() { Template = accessionSegregate ? "AccessionSegregate" : "AccessionNoSegregate" });
                foreach(var item in listItems)
                    items.Add(item);
            }

            // TextDecorationCollection instances are created inside this dispatched delegate, so
            // they belong to the UI thread.
            Action( delegate 
            {
                foreach(var item in items)
                {
                    if(item is Item ci)
                    {
                        if (ci.Strikethrough)
                        {
                            ci.TextDecorations = new TextDecorationCollection();
                            ci.TextDecorations.Add(TextDecorations.Strikethrough);
                        }
                        else
                        {
                            ci.TextDecorations = null;
                        }
                    }
                }

                // Reads the dependency property here because this delegate runs on the UI thread.
                this.IconData.IdAccession = this.IdAccession;
                // Counts only the data rows, so the header row and the icon are not included.
                this.IconData.Counter = listItems.Count;
                this.CounterChanged?.Invoke(this, EventArgs.Empty);
                ctrItemsControl.ItemsSource = items;
            });
        }
        #endregion

        #region CallBacks
        private static void PrefixChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var ctrl = (CharacteristicsSummary)property;
            // Any prefix other than Female or Male hides both images.
            ctrl.femaleImage.Visibility = String.Compare(ctrl.Prefix, "Female", true) == 0 ? Visibility.Visible : Visibility.Collapsed;
            ctrl.maleImage.Visibility = String.Compare(ctrl.Prefix, "Male", true) == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void ItemsChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var ctr = (CharacteristicsSummary)property;
            // Rebuild is routed through the dispatcher because property callbacks can come from
            // any thread.
            ctr.Action(new Action(() =>
            {
                ctr.Rebuild();
            }));
        }

        private static void TemplateFullDataDefinitionChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var ctr = (CharacteristicsSummary)property;

            ctr.Action(new Action(() =>
            {
                // Hands the new template to the selector before rebuilding, so the new rows pick
                // it up.
                ctr.ItemsTemplateSelector.TemplateFullDataDefinition = ctr.TemplateFullDataDefinition;
                ctr.Rebuild();
            }));
        }

        private static void IdAccessionChangedCallBack(DependencyObject property, DependencyPropertyChangedEventArgs args)
        {
            var ctr = (CharacteristicsSummary)property;

            ctr.Action(new Action(() =>
            {
                ctr.Rebuild();
            }));
        }
        #endregion

        /// <summary>
        /// Rebuilds only for update notices about the characterization group of the currently
        /// loaded accession.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if(managerType == typeof(ObjectUpdatedEventManager<CharacterizationGroup>))
            {
                if(e is ObjectUpdatedEventArgs<CharacterizationGroup> ou)
                {
                    if(ou.Id == idCharacterizationGroup)
                    {
                        this.Action(new Action(() => { Rebuild(); }));
                    }
                }
            }

            // Returns true for every event, including ones from other managers, which tells the
            // weak event manager the event was handled.
            return true;
        }

        /// <summary>
        /// Only members marked JsonProperty are serialized, and every member here is marked.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        public class Item
        {
            [JsonProperty]
            public String Name { get; set; }
            [JsonProperty]
            public String Value { get; set; }
            [JsonProperty]
            public String Tooltip { get; set; }
            [JsonProperty]
            public String Template { get; set; }
            [JsonProperty]
            public Boolean Strikethrough { get; set; }
            [JsonProperty]
            public TextDecorationCollection TextDecorations { get; set; }
            [JsonProperty]
            public bool IsCalculated { get; set; }
            [JsonProperty]
            public bool ShowPreviousDistinctMark { get; set; }
            [JsonProperty]
            public bool IsCopied { get; set; }
            [JsonProperty]
            public bool IsPrediction { get; set; }
        }

        /// <summary>
        /// Bound by the icon view. Each setter raises PropertyChanged only when the value really
        /// changes.
        /// </summary>
        public class IconDataModel : BaseModel
        {
            private Guid? idAccession;
            public Guid? IdAccession
            {
                get { return idAccession; }
                set { if(idAccession != value) { idAccession = value; RaisePropertyChanged("IdAccession"); } }
            }

            private int counter;
            public int Counter
            {
                get { return counter; }
                set { if(counter != value) { counter = value; RaisePropertyChanged("Counter"); } }
            }
        }
    }
}
