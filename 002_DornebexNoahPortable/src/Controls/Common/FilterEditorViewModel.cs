/*
 * Builds the state behind a column-filter popup: a list of checkable values (a year/month/day tree
 * for dates), a text search over the top-level values, and commands that turn the checked values
 * into a filter result or close the popup. The parameterized constructor reads the incoming filter
 * and the distinct column values, creates one Item per value with its initial check state, and
 * assigns the list to Items. Item keeps a tree's check states consistent: checking a node checks
 * its whole subtree, and each ancestor becomes true, false or null (partial) from its children.
 * The view model subscribes weakly to IsSelected on every item so NoneSelected stays current, and
 * OkCommand is enabled only while NoneSelected is false. OkCommand and DateFilterCommand write
 * Filter, where null means no filtering, and every command closes Popup when one is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Dornebex.Noah.Lib.Tools;
using System.Windows.Controls.Primitives;
using Dornebex.Noah.Portable.NoahWebService;
using System.Collections.Specialized;
using Dornebex.Noah.Portable.Tools.Commands;
using System.Windows.Controls;
using Dornebex.Noah.Portable.Dialogs;

namespace Dornebex.Noah.Portable.Controls.Common
{
    /// <summary>
    /// Editing state for a single column: Filter is both the input, read in the constructor, and
    /// the output, written by OkCommand or DateFilterCommand.
    /// </summary>
    public class FilterEditorViewModel : BaseModel, IWeakEventListener
    {
        #region DataDefinition
        private DataDefinition dataDefinition;
        public DataDefinition DataDefinition
        {
            get
            {
                return dataDefinition;
            }
            set
            {
                if (dataDefinition != value)
                {
                    dataDefinition = value;
                    RaisePropertyChanged("DataDefinition");
                }
            }
        }
        #endregion

        #region Popup
        /// <summary>
        /// Optional; the commands close it by setting IsOpen to false and do nothing to it when it
        /// is null.
        /// </summary>
        private Popup popup;
        public Popup Popup
        {
            get
            {
                return popup;
            }
            set
            {
                if (popup != value)
                {
                    popup = value;
                    RaisePropertyChanged("Popup");
                }
            }
        }
        #endregion Popup

        #region Search
        private string search;
        public string Search
        {
            get
            {
                return search;
            }
            set
            {
                if (search != value)
                {
                    search = value;
                    RaisePropertyChanged("Search");
                    // FilteredItems is computed from Search, so it is announced here to make bound
                    // views query it again.
                    RaisePropertyChanged("FilteredItems");
                }
            }
        }
        #endregion Search

        #region Filter
        /// <summary>
        /// Null means the column is not filtered; OkCommand sets null when nothing or everything is
        /// checked.
        /// </summary>
        private FilterConfiguration filter;

        public FilterConfiguration Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (filter != value)
                {
                    filter = value;
                    RaisePropertyChanged("Filter");
                }
            }
        }
        /// <summary>
        /// A filter result: the column's definition plus the items whose Value fields are the
        /// accepted values, or a single item holding a DateRange for the quick date filters.
        /// </summary>
        public class FilterConfiguration : BaseModel
        {
            private DataDefinition dataDefinition;
            private List<Item> items;

            public DataDefinition DataDefinition
            {
                get
                {
                    return dataDefinition;
                }
                set
                {
                    if (dataDefinition != value)
                    {
                        dataDefinition = value;
                        RaisePropertyChanged("DataDefinition");
                    }
                }
            }

            public List<Item> Items
            {
                get
                {
                    return items;
                }
                set
                {
                    if (items != value)
                    {
                        items = value;
                        RaisePropertyChanged("Items");
                    }
                }
            }

            /// <summary>
            /// Items starts as an empty list, so the view model constructor can read
            /// filter.Items.Count without a null check, and an empty list counts as "all values
            /// accepted".
            /// </summary>
            public FilterConfiguration()
            {
                Items = new List<Item>();
            }
        }
        #endregion

        #region Items
        /// <summary>
        /// One checkable value or date group; SubItems and Parent link items into a tree, and
        /// Parent is kept up to date from SubItems' collection changes.
        /// </summary>
        public class Item : BaseModel, IWeakEventListener
        {
            #region IsSelected
            /// <summary>
            /// Set while a change spreads through the tree, so the nested IsSelected sets made by
            /// that spreading only store their value and raise events. Being per thread, it does
            /// not block changes made on other threads.
            /// </summary>
            [ThreadStatic]
            static bool ignoreSelectedRecursive;

            /// <summary>
            /// Three states: true checked, false unchecked, null meaning some but not all children
            /// are checked.
            /// </summary>
            private bool? isSelected = false;
            public bool? IsSelected
            {
                get
                {
                    return isSelected;
                }
                set
                {
                    if (isSelected != value)
                    {
                        RaisePropertyChanging("IsSelected");
                        isSelected = value;
                        // Only the outermost set spreads the change; children and ancestors set
                        // from inside find the flag on and do not spread again, which keeps one
                        // click from recursing indefinitely.
                        if (!ignoreSelectedRecursive)
                        {
                            ignoreSelectedRecursive = true;
                            try
                            {
                                // A null (partial) value is never pushed down; only an explicit
                                // true or false overwrites the subtree.
                                if (isSelected.HasValue)
                                {
                                    SetIsSelectedRecursive(isSelected.Value);
                                }
                                // Runs after the subtree is updated, so the ancestors' counts see
                                // the new child values.
                                UpdateParentSelectedState();
                            }
                            finally
                            {
                                ignoreSelectedRecursive = false;
                            }
                        }
                        RaisePropertyChanged("IsSelected");
                    }
                }
            }

            /// <summary>
            /// Breadth-first walk that writes the value into this item and every descendant.
            /// Because the caller has set the static flag, each write only stores and notifies and
            /// does not start another walk. The first write, to this item, changes nothing because
            /// the value is already stored.
            /// </summary>
            private void SetIsSelectedRecursive(bool isSelected)
            {
                var queue = new Queue<Item>();
                queue.Enqueue(this);
                while (queue.Count > 0)
                {
                    var curr = queue.Dequeue();
                    curr.IsSelected = isSelected;
                    if (curr.SubItems != null)
                    {
                        foreach (var item in curr.SubItems)
                        {
                            queue.Enqueue(item);
                        }
                    }
                }
            }

            /// <summary>
            /// Recomputes every ancestor from its direct children, from the nearest one to the
            /// root. Example: a month with 3 days, 2 checked and 1 unchecked, gives selectedCount 2
            /// and unselectedCount 1. Neither equals 3, so the month becomes null. A null child
            /// counts in neither total, so it also forces the parent to null. A parent with no
            /// children matches the unselected test first and becomes false.
            /// </summary>
            private void UpdateParentSelectedState()
            {
                Item parent = Parent;
                while (parent != null)
                {
                    int selectedCount = parent.SubItems == null ? 0 : parent.SubItems.Where(x => x.IsSelected.HasValue && x.IsSelected.Value).Count();
                    int unselectedCount = parent.SubItems == null ? 0 : parent.SubItems.Where(x => x.IsSelected.HasValue && !x.IsSelected.Value).Count();
                    if (unselectedCount == (parent.SubItems?.Count ?? 0))
                    {
                        parent.IsSelected = false;
                    }
                    else if (selectedCount == (parent.SubItems?.Count ?? 0))
                    {
                        parent.IsSelected = true;
                    }
                    else
                    {
                        parent.IsSelected = null;
                    }
                    // Each ancestor is set before its own parent is computed, so partial states
                    // carry up the chain, such as day to month to year.
                    parent = parent.Parent;
                }
            }

            #endregion IsSelected

            #region Name
            private string name;

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    if (name != value)
                    {
                        name = value;
                        RaisePropertyChanged("Name");
                    }
                }
            }
            #endregion Name

            #region BackgroundBrush
            private Brush backgroundBrush;
            public Brush BackgroundBrush
            {
                get
                {
                    return backgroundBrush;
                }
                set
                {
                    if (backgroundBrush != value)
                    {
                        backgroundBrush = value;
                        RaisePropertyChanged("BackgroundBrush");
                    }
                }
            }

            #endregion

            #region Value
            /// <summary>
            /// Holds the filter value: a bool, enum value, string, or a DateRange for date nodes;
            /// null only for the "[Empty]" item.
            /// </summary>
            private object value;
            public object Value
            {
                get
                {
                    return value;
                }
                set
                {
                    // On object this is a reference comparison, so setting a newly boxed equal
                    // value still counts as a change.
                    if (this.value != value)
                    {
                        this.value = value;
                        RaisePropertyChanged("Value");
                    }
                }
            }
            #endregion

            #region SubItems
            /// <summary>
            /// Replacing the collection moves the weak CollectionChanged subscription to the new
            /// one, so changes to the old collection no longer touch Parent links.
            /// </summary>
            private ObservableCollection<Item> subItems;
            public ObservableCollection<Item> SubItems
            {
                get
                {
                    return subItems;
                }
                set
                {
                    if (subItems != value)
                    {
                        RaisePropertyChanging("SubItems");
                        if (subItems != null)
                        {
                            CollectionChangedEventManager.RemoveListener(subItems, this);
                        }
                        subItems = value;
                        if (subItems != null)
                        {
                            CollectionChangedEventManager.AddListener(subItems, this);
                            // The collection may already hold items, so a synthetic Add for its
                            // whole content sets their Parent to this item.
                            ReceiveWeakEvent(typeof(CollectionChangedEventManager), subItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, subItems));
                        }
                        RaisePropertyChanged("SubItems");
                    }
                }
            }
            #endregion SubItems

            #region Parent
            /// <summary>
            /// Assigned through ReceiveWeakEvent when this item is added to or removed from another
            /// item's SubItems; UpdateParentSelectedState follows it upward.
            /// </summary>
            private Item parent;
            public Item Parent
            {
                get
                {
                    return parent;
                }
                set
                {
                    if (parent != value)
                    {
                        RaisePropertyChanging("Parent");
                        parent = value;
                        RaisePropertyChanged("Parent");
                    }
                }
            }
            #endregion Parent

            #region IsExpanded
            private bool isExpanded;

            public bool IsExpanded
            {
                get
                {
                    return isExpanded;
                }
                set
                {
                    if (isExpanded != value)
                    {
                        RaisePropertyChanging("IsExpanded");
                        isExpanded = value;
                        RaisePropertyChanged("IsExpanded");
                    }
                }
            }
            #endregion IsExpanded

            #region IWeakEventListener Members

            /// <summary>
            /// Keeps Parent in step with SubItems: removed items lose their parent and added items
            /// get this one. Items are cast to Item, so the collection may hold only Items. Returns
            /// true for any event.
            /// </summary>
            public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
            {
                if (managerType == typeof(CollectionChangedEventManager) && e is NotifyCollectionChangedEventArgs nccea)
                {
                    if (nccea.OldItems != null)
                    {
                        foreach (var item in nccea.OldItems.Cast<Item>())
                        {
                            item.Parent = null;
                        }
                    }
                    if (nccea.NewItems != null)
                    {
                        foreach (var item in nccea.NewItems.Cast<Item>())
                        {
                            item.Parent = this;
                        }
                    }
                }
                return true;
            }
            #endregion IWeakEventListener Members

        }
        #endregion Items

        #region Items
        /// <summary>
        /// Top-level items: the value list, or the year nodes for dates, plus an optional "[Empty]"
        /// item first.
        /// </summary>
        private List<Item> items;

        public List<Item> Items
        {
            get
            {
                return items;
            }
            // Moves the IsSelected subscriptions from every item in the old tree to every item in
            // the new one. Only items present at assignment time are subscribed.
            set
            {
                if (items != value)
                {
                    if (items != null)
                    {
                        foreach (var item in GetAllItemsRecursive(items))
                        {
                            PropertyChangedEventManager.RemoveListener(item, this, "IsSelected");
                        }
                    }
                    items = value;
                    if (items != null)
                    {
                        foreach (var item in GetAllItemsRecursive(items))
                        {
                            PropertyChangedEventManager.AddListener(item, this, "IsSelected");
                        }
                        // A call with a null sender passes the sender test in
                        // Item_PropertyChanged, so NoneSelected is computed at once for the new
                        // list.
                        Item_PropertyChanged(null, null);
                    }
                    RaisePropertyChanged("Items");
                    RaisePropertyChanged("FilteredItems");
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match of Search against the top-level names only, so for
        /// dates a year node is kept or dropped with all its months and days. Example: Search "ye"
        /// keeps "Yes" and drops "No". With no items an empty array is returned.
        /// </summary>
        public IEnumerable<Item> FilteredItems
        {
            get
            {
                if (items == null)
                {
                    return new Item[0];
                }
                else
                {
                    if (string.IsNullOrEmpty(Search))
                    {
                        return items;
                    }
                    else
                    {
                        return Items.Where(x => x.Name.IndexOf(Search, StringComparison.InvariantCultureIgnoreCase) != -1);
                    }
                }

            }
        }
        #endregion Items

        #region NoneSelected
        /// <summary>
        /// True when no item in the tree has IsSelected true; OkCommand's CanExecute reads it.
        /// </summary>
        private bool noneSelected;
        public bool NoneSelected
        {
            get
            {
                return noneSelected;
            }
            set
            {
                if (noneSelected != value)
                {
                    noneSelected = value;
                    RaisePropertyChanged("NoneSelected");
                }
            }
        }
        #endregion NoneSelected

        #region Commands
        public SimpleCommand SelectCommand { get; set; }

        public SimpleCommand DateFilterCommand { get; set; }

        public SimpleCommand OkCommand { get; set; }

        public SimpleCommand CancelCommand { get; set; }
        #endregion Commands

        #region Implementation
        public FilterEditorViewModel()
        {
            // The parameter names a preset: "All", "None", "Evaluated" (every item except
            // "[Empty]") or "NotEvaluated" (only "[Empty]"). Any other value, or a non-string,
            // does nothing. When there is no "[Empty]" item, "Evaluated" checks everything and
            // "NotEvaluated" clears everything.
            SelectCommand = new SimpleCommand(
                              o => true,
                              o =>
                              {
                                  if (o is string s)
                                  {
                                      if (s == "All")
                                      {
                                          foreach (var item in GetAllItemsRecursive(Items))
                                          {
                                              item.IsSelected = true;
                                          }
                                      }
                                      if (s == "None")
                                      {
                                          foreach (var item in GetAllItemsRecursive(Items))
                                          {
                                              item.IsSelected = false;
                                          }
                                      }
                                      if (s == "Evaluated")
                                      {
                                          foreach (var item in GetAllItemsRecursive(Items))
                                          {
                                              item.IsSelected = item != notEvaluatedItem;
                                          }
                                      }
                                      if (s == "NotEvaluated")
                                      {
                                          foreach (var item in GetAllItemsRecursive(Items))
                                          {
                                              item.IsSelected = item == notEvaluatedItem;
                                          }
                                      }
                                  }
                              });
            // The parameter is a relative period name passed to GetDateRange, so an unknown name
            // throws there. The result replaces Filter with one DateRange item, and the checked
            // list is left untouched.
            DateFilterCommand = new SimpleCommand(
                     _ => true,
                     o =>
                     {
                         if (o is string s)
                         {
                             var dateRange = GetDateRange(s);
                             Filter = new FilterConfiguration
                             {
                                 DataDefinition = DataDefinition,
                                 Items = new List<Item> { new Item { Value = dateRange } }
                             };
                             if (Popup != null)
                             {
                                 Popup.IsOpen = false;
                             }
                         }
                     });
            // Can run only while at least one item is checked.
            OkCommand = new SimpleCommand(
                     _ => !NoneSelected,
                     _ =>
                     {
                         List<Item> selected = null;
                         IEnumerable<Item> all = null;
                         // For dates only leaves are compared: day items, and "[Empty]" which has
                         // no SubItems. Year and month nodes are skipped, so a partial year never
                         // enters the filter by itself.
                         if (DataDefinition.Type == DataType.Date)
                         {
                             all = GetAllItemsRecursive(Items).Where(x => x.SubItems == null || x.SubItems.Count == 0);
                             selected = all.Where(x => x.IsSelected.GetValueOrDefault()).ToList();
                         }
                         else
                         {
                             // Outside dates the total is all top-level items, but checked items
                             // come only from those matching Search, so hidden checked items are
                             // left out of the filter.
                             all = Items;
                             selected = FilteredItems.Where(x => x.IsSelected.GetValueOrDefault()).ToList();
                         }

                         // Nothing checked or everything checked both mean no restriction, so
                         // Filter becomes null. Example: 4 leaves with all 4 checked gives null;
                         // with 3 checked the filter holds those 3.
                         if (selected.Count == 0 || all.Count() == selected.Count)
                         {
                             Filter = null;
                         }
                         else
                         {
                             Filter = new FilterConfiguration
                             {
                                 DataDefinition = DataDefinition,
                                 Items = selected
                             };
                         }
                         if (Popup != null)
                         {
                             Popup.IsOpen = false;
                         }
                     });
            // Registers NoneSelected on this model with OkCommand, whose CanExecute reads that
            // property.
            OkCommand.AddPropertyDependency("NoneSelected", this);
            // Closes the popup and leaves Filter as it was.
            CancelCommand = new SimpleCommand(
                     _ => true,
                     _ =>
                     {
                         if (Popup != null)
                         {
                             Popup.IsOpen = false;
                         }
                     });
        }

        /// <summary>
        /// The "[Empty]" item for null values; it is set only when a null value occurs, and
        /// SelectCommand compares items against it.
        /// </summary>
        private readonly Item notEvaluatedItem;
        /// <summary>
        /// Chains to the parameterless constructor so the commands exist before Items is assigned.
        /// A null filter is replaced by an empty one, so every item starts checked. Each branch on
        /// the data type builds its items, and the "[Empty]" item is added last.
        /// </summary>
        public FilterEditorViewModel(FilterConfiguration filter, DataDefinition dataDefinition, IEnumerable<CharacterizationDialogViewModel.CharacterizationItemData> distinctValues)
            : this()
        {
            List<Item> newItems = new List<Item>();
            if (filter == null)
            {
                filter = new FilterConfiguration { DataDefinition = dataDefinition };
            }
            Filter = filter;
            DataDefinition = dataDefinition;
            if (dataDefinition.Type == DataType.Bit)
            {
                // Yes comes before No, and each appears only when some row holds that bool.
                foreach (bool b in new[] { true, false })
                {
                    if (distinctValues.Any(x => x.CurrentValue != null && x.CurrentValue.Equals(b)))
                    {
                        var newItem = new Item();
                        newItem.Name = b ? "Yes" : "No";
                        newItem.Value = b;
                        // An item starts checked when the filter is empty or when some filter item
                        // has an equal Value, compared with Equals and not by reference.
                        newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                        newItems.Add(newItem);
                    }
                }
            }
            else
            if (dataDefinition.Type == DataType.Enum)
            {

                // Non-null values are taken as enum holders and ordered by their Ordinal; each
                // item shows FullName and stores the enum's Value.
                foreach (var i in distinctValues.Where(x => x.CurrentValue != null).OrderBy(x => (x.CurrentValue as CharacterizationDialogViewModel.CharacterizationItemDataEnumValues).Enum.Ordinal).Select(x => x.CurrentValue as CharacterizationDialogViewModel.CharacterizationItemDataEnumValues))
                {
                    var newItem = new Item();
                    newItem.Name = i.Enum.FullName;
                    newItem.Value = i.Enum.Value;
                    newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                    newItem.BackgroundBrush = i.Enum.BackgroundBrush;
                    newItems.Add(newItem);
                }
            }
            else if (dataDefinition.Type == DataType.MultiEnum)
            {

                // Each row holds a comma-separated list of display names. Example: rows "A, B" and
                // "B" give parts A, B, B, which Distinct reduces to A and B.
                var allParts = new List<string>();
                foreach (string s in distinctValues.Where(x => x.CurrentValue != null).Select(x => x.CurrentValue as string))
                {
                    allParts.AddRange(s.Split(',').Select(x => x.Trim()));
                }

                allParts = allParts.Distinct().ToList();

                // Items follow the definition's enum order, and a value appears only when its
                // DisplayName occurs in some row.
                foreach (var i in dataDefinition.EnumValues.Where(x => allParts.Any(y => y == x.DisplayName)).OrderBy(x => x.Ordinal))
                {
                    var newItem = new Item();
                    newItem.Name = i.FullName;
                    newItem.Value = i.Value;
                    newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                    // Value is unboxed as int here, so an item with an equal enum value already in
                    // the list is not added twice.
                    if (!newItems.Any(x => (int)x.Value == i.Value))
                    {
                        newItems.Add(newItem);
                    }
                }

            }
            else if (dataDefinition.Type == DataType.Date)
            {
                // Three lookups, keyed by "yyyy", "yyyy-MM" and "yyyy-MM-dd" with month and day
                // padded to two digits. Each day node is created once under its month, and each
                // month once under its year. Example: month 3, day 7 of a year Y gives keys "Y",
                // "Y-03" and "Y-03-07".
                var all_yyyy = new Dictionary<string, Item>();
                var all_yyyy_MM = new Dictionary<string, Item>();
                var all_yyyy_MM_dd = new Dictionary<string, Item>();
                // Ascending order by DateTime? (nulls first) adds months and days to their parents
                // in date order. Null values are skipped here and only covered by the "[Empty]"
                // item.
                foreach (var distinctValue in distinctValues.OrderBy(x => x.CurrentValue as DateTime?))
                {
                    var value = distinctValue.CurrentValue as DateTime?;
                    Item all_yyyy_item = null;
                    Item all_yyyy_MM_item = null;
                    Item all_yyyy_MM_dd_item = null;
                    if (value.HasValue)
                    {
                        int yyyy = value.Value.Year;
                        int MM = value.Value.Month;
                        int dd = value.Value.Day;
                        string yyyy_Key = $"{yyyy}";
                        string yyyy_MM_Key = $"{yyyy}-{MM:00}";
                        string yyyy_MM_dd_Key = $"{yyyy}-{MM:00}-{dd:00}";
                        if (all_yyyy.ContainsKey(yyyy_Key))
                        {
                            all_yyyy_item = all_yyyy[yyyy_Key];
                        }
                        else
                        {
                            // A year node covers from January 1 at midnight up to one second
                            // before the next year.
                            all_yyyy_item = new Item() { Name = yyyy.ToString(), Value = new DateRange() { From = new DateTime(yyyy, 1, 1), To = new DateTime(yyyy + 1, 1, 1).AddSeconds(-1) }, SubItems = new ObservableCollection<Item>() };
                            all_yyyy.Add(yyyy_Key, all_yyyy_item);
                        }
                        if (all_yyyy_MM.ContainsKey(yyyy_MM_Key))
                        {
                            all_yyyy_MM_item = all_yyyy_MM[yyyy_MM_Key];
                        }
                        else
                        {
                            // The name shows the month number, year and the month name in the
                            // current culture; the range ends one second before the next month
                            // starts.
                            all_yyyy_MM_item = new Item() { Name = $"{MM:00}-{yyyy} ({value.Value:MMMM})", Value = new DateRange() { From = new DateTime(yyyy, MM, 1), To = new DateTime(yyyy, MM, 1).AddMonths(1).AddSeconds(-1) }, SubItems = new ObservableCollection<Item>() };
                            all_yyyy_item.SubItems.Add(all_yyyy_MM_item);
                            all_yyyy_MM.Add(yyyy_MM_Key, all_yyyy_MM_item);
                        }
                        if (all_yyyy_MM_dd.ContainsKey(yyyy_MM_dd_Key))
                        {
                            all_yyyy_MM_dd_item = all_yyyy_MM_dd[yyyy_MM_dd_Key];
                        }
                        else
                        {
                            // Day nodes get no SubItems, which makes them the leaves that
                            // OkCommand collects.
                            all_yyyy_MM_dd_item = new Item() { Name = $"{dd:00}-{MM:00}-{yyyy}", Value = new DateRange() { From = new DateTime(yyyy, MM, dd), To = new DateTime(yyyy, MM, dd).AddDays(1).AddSeconds(-1) } };
                            all_yyyy_MM_item.SubItems.Add(all_yyyy_MM_dd_item);
                            all_yyyy_MM_dd.Add(yyyy_MM_dd_Key, all_yyyy_MM_dd_item);
                        }
                    }
                }

                foreach (var i in all_yyyy.Keys)
                {
                    newItems.Add(all_yyyy[i]);
                }

                // Walks parents before children. With an empty filter every node is checked.
                // Otherwise a node whose range equals a filter range by CompareTo is checked,
                // which checks its whole subtree and updates its ancestors. Example: a filter
                // holding one day's range checks that day and turns its month and year to partial;
                // nodes with no match stay false.
                foreach (var i in GetAllItemsRecursive(newItems))
                {
                    var dateRange = i.Value as DateRange;
                    if (filter.Items.Count == 0)
                    {
                        i.IsSelected = true;
                    }
                    else
                    {
                        foreach (var j in filter.Items)
                        {
                            var jdateRange = j.Value as DateRange;
                            if (jdateRange != null)
                            {
                                if (dateRange.CompareTo(jdateRange) == 0)
                                {
                                    i.IsSelected = true;
                                }
                            }
                        }
                    }
                }
            }
            else if (dataDefinition.Type == DataType.Int)
            {
                // Only non-empty string values are listed, ordered numerically so "9" comes before
                // "10". Value stays the original string.
                foreach (var dd in distinctValues.Where(x => !string.IsNullOrEmpty(x.CurrentValue as string)).OrderBy(x => int.Parse(x.CurrentValue.ToString())))
                {
                    var newItem = new Item();
                    newItem.Name = dd.CurrentValue.ToString();
                    newItem.Value = dd.CurrentValue;
                    newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                    newItems.Add(newItem);
                }
            }

            else if (dataDefinition.Type == DataType.Decimal)
            {
                // Parsing with the invariant culture sorts strings that use "." as the decimal
                // separator; Value stays the original string.
                foreach (var dd in distinctValues.Where(x => !string.IsNullOrEmpty(x.CurrentValue as string)).OrderBy(x => decimal.Parse(x.CurrentValue.ToString(), CultureInfo.InvariantCulture)))
                {
                    var newItem = new Item();
                    newItem.Name = dd.CurrentValue.ToString();
                    newItem.Value = dd.CurrentValue;
                    newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                    newItems.Add(newItem);
                }
            }
            else if (dataDefinition.Type == DataType.String)
            {
                // Ordered by the raw values; null or empty strings get no item.
                foreach (var dd in distinctValues.OrderBy(x => x.CurrentValue))
                {
                    var s = dd.CurrentValue?.ToString();
                    if (string.IsNullOrEmpty(s))
                    {
                        continue;
                    }
                    var newItem = new Item();
                    newItem.Name = s;
                    newItem.Value = dd.CurrentValue;
                    newItem.IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => newItem.Value.Equals(x.Value));
                    newItems.Add(newItem);
                }
            }
            else if (dataDefinition.Type == DataType.Audio || dataDefinition.Type == DataType.Photo)
            {

            }
            // Inserted first so "[Empty]" heads the list. It starts checked when the filter is
            // empty or holds a null value.
            if (distinctValues.Any(x => x.CurrentValue == null))
            {
                notEvaluatedItem = new Item() { Name = "[Empty]", Value = null, IsSelected = filter.Items.Count == 0 || filter.Items.Any(x => x.Value == null) };
                newItems.Insert(0, notEvaluatedItem);
            }

            // The Items setter subscribes to every item and computes NoneSelected.
            Items = newItems;
        }

        /// <summary>
        /// Converts a relative period name into a DateRange based on today's local date. Each range
        /// starts at midnight and ends one second before the next period starts. Any other name
        /// throws NotImplementedException.
        /// </summary>
        public static DateRange GetDateRange(string dateName)
        {
            DateRange dateRange;
            var now = DateTime.Now.Date;
            // Days back to Monday. Example: Sunday is 0, (0 + 6) % 7 = 6, so diff is -6; Wednesday
            // is 3, (3 + 6) % 7 = 2, so diff is -2; Monday gives 0.
            int diff = -(((int)now.DayOfWeek + 6) % 7);
            var thisWeek = (new DateTime(now.Year, now.Month, now.Day)).AddDays(diff);
            var thisMonth = new DateTime(now.Year, now.Month, 1);
            var thisYear = new DateTime(now.Year, 1, 1);
            switch (dateName)
            {
                case "Tomorrow":
                    dateRange = new DateRange { From = (new DateTime(now.Year, now.Month, now.Day)).AddDays(1) };
                    dateRange.To = dateRange.From.AddDays(1).AddSeconds(-1);
                    break;
                case "Today":
                    dateRange = new DateRange { From = new DateTime(now.Year, now.Month, now.Day) };
                    dateRange.To = dateRange.From.AddDays(1).AddSeconds(-1);
                    break;
                case "Yesterday":
                    dateRange = new DateRange { From = (new DateTime(now.Year, now.Month, now.Day)).AddDays(-1) };
                    dateRange.To = dateRange.From.AddDays(1).AddSeconds(-1);
                    break;
                case "NextWeek":
                    dateRange = new DateRange { From = thisWeek.AddDays(7) };
                    dateRange.To = dateRange.From.AddDays(7).AddSeconds(-1);
                    break;
                case "CurrentWeek":
                    dateRange = new DateRange { From = thisWeek };
                    dateRange.To = dateRange.From.AddDays(7).AddSeconds(-1);
                    break;
                case "LastWeek":
                    dateRange = new DateRange { From = thisWeek.AddDays(-7) };
                    dateRange.To = dateRange.From.AddDays(7).AddSeconds(-1);
                    break;
                case "NextMonth":
                    dateRange = new DateRange { From = thisMonth.AddMonths(1) };
                    dateRange.To = dateRange.From.AddMonths(1).AddSeconds(-1);
                    break;
                case "CurrentMonth":
                    dateRange = new DateRange { From = thisMonth };
                    dateRange.To = dateRange.From.AddMonths(1).AddSeconds(-1);
                    break;
                case "LastMonth":
                    dateRange = new DateRange { From = thisMonth.AddMonths(-1) };
                    dateRange.To = dateRange.From.AddMonths(1).AddSeconds(-1);
                    break;
                case "NextYear":
                    dateRange = new DateRange { From = thisYear.AddYears(1) };
                    dateRange.To = dateRange.From.AddYears(1).AddSeconds(-1);
                    break;
                case "CurrentYear":
                    dateRange = new DateRange { From = thisYear };
                    dateRange.To = dateRange.From.AddYears(1).AddSeconds(-1);
                    break;
                case "LastYear":
                    dateRange = new DateRange { From = thisYear.AddYears(-1) };
                    dateRange.To = dateRange.From.AddYears(1).AddSeconds(-1);
                    break;
                default:
                    throw new NotImplementedException();
            }
            return dateRange;
        }


        /// <summary>
        /// A closed interval; the builders here set To one second before the next period, so
        /// adjacent ranges do not overlap.
        /// </summary>
        public class DateRange : IComparable<DateRange>
        {
            public DateTime From { get; set; }
            public DateTime To { get; set; }

            public bool IsInside(DateTime date)
            {
                return date >= From && date <= To;
            }
            /// <summary>
            /// True when this range lies wholly within other.
            /// </summary>
            public bool IsInside(DateRange other)
            {
                return From >= other.From && To <= other.To;
            }

            /// <summary>
            /// Orders by From and then by To, and returns 0 only when both bounds are equal; the
            /// constructor uses that 0 to match date nodes against filter items.
            /// </summary>
            public int CompareTo(DateRange other)
            {
                if (From == other.From)
                {
                    if (To == other.To)
                    {
                        return 0;
                    }
                    else
                    {
                        return To > other.To ? 1 : -1;
                    }
                }
                else
                {
                    return From > other.From ? 1 : -1;
                }
            }
        }

        /// <summary>
        /// Lazy depth-first, pre-order walk: each item comes before its SubItems. For dates the
        /// order is year, its first month, that month's days, then the next month. The tree is read
        /// while the walk runs, so the order above holds as long as no SubItems change in the
        /// meantime.
        /// </summary>
        private IEnumerable<Item> GetAllItemsRecursive(IEnumerable<Item> current)
        {
            foreach (var i in current)
            {
                yield return i;
                if (i.SubItems != null)
                {
                    foreach (var j in GetAllItemsRecursive(i.SubItems))
                    {
                        yield return j;
                    }
                }
            }
        }


        /// <summary>
        /// Recomputes NoneSelected when an IsSelected change arrives, or when called with a null
        /// sender as the Items setter does. A partial (null) node counts as unchecked, but a
        /// partial node always has a checked descendant, so the result matches the leaves.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!(sender is Item) || e?.PropertyName == "IsSelected")
            {
                NoneSelected = Items == null || !GetAllItemsRecursive(Items).Where(x => x.IsSelected.GetValueOrDefault()).Any();
            }
        }
        #endregion

        #region IWeakEventListener Members

        /// <summary>
        /// Handles only PropertyChanged from Items and forwards it to Item_PropertyChanged. It
        /// returns false for other event managers, which tells the weak event manager the event was
        /// not handled.
        /// </summary>
        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType == typeof(PropertyChangedEventManager))
            {
                if (sender is Item)
                {
                    Item_PropertyChanged(sender, e as PropertyChangedEventArgs);
                }
                return true;
            }
            return false;
        }
        #endregion IWeakEventListener Members
    }

}
