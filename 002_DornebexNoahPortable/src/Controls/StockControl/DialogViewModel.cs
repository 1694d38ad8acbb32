using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable.Controls.StockControl
{
    /// <summary>
    /// The stock, read-only: the stock items a page at a time, the selected item's info and
    /// changes, and the requests and the orders in the state chosen for each. The service's stock
    /// callbacks (ClientCallback hands them on as event signals) keep it current.
    /// </summary>
    public class DialogViewModel : BaseModel
    {
        /// <summary>
        /// The changes, requests and orders have no pager: the first rows the service gives.
        /// </summary>
        private static readonly RequestPage firstRows = new RequestPage { Page = 1, ItemsPerPage = 100 };

        private readonly StaticEventNotifications.EventSignalNotifier onEventSignal;
        private readonly Dictionary<object, int> loads = new Dictionary<object, int>();
        private int itemsTotal;
        private StockItem selectedItem;
        private StockItemInfo selectedItemInfo;
        private StockRequestState requestsState;
        private StockOrderState ordersState;

        public DialogViewModel()
        {
            // The notifications hold their handlers weakly: the field keeps this one as long as the
            // view model lives.
            onEventSignal = OnEventSignal;
            StaticEventNotifications.AddEventSignalRaised(onEventSignal);
        }

        public ObservableCollection<StockItem> Items { get; } = new ObservableCollection<StockItem>();
        public ObservableCollection<StockItemChange> Changes { get; } = new ObservableCollection<StockItemChange>();
        public ObservableCollection<StockRequest> Requests { get; } = new ObservableCollection<StockRequest>();
        public ObservableCollection<StockOrder> Orders { get; } = new ObservableCollection<StockOrder>();

        public StockRequestState[] RequestStates { get; } = (StockRequestState[])Enum.GetValues(typeof(StockRequestState));
        public StockOrderState[] OrderStates { get; } = (StockOrderState[])Enum.GetValues(typeof(StockOrderState));

        /// <summary>
        /// The page of items the service is asked for.
        /// </summary>
        public RequestPage ItemsRequestPage { get; } = new RequestPage { Page = 1, ItemsPerPage = 50, CalculateTotalItems = true };

        /// <summary>
        /// Another page lets go of the selection and lists that page.
        /// </summary>
        public int ItemsPage
        {
            get { return ItemsRequestPage.Page; }
            set
            {
                if (ItemsRequestPage.Page != value)
                {
                    ItemsRequestPage.Page = value;
                    RaisePropertyChanged();
                    SelectedItem = null;
                    LoadItems();
                }
            }
        }

        /// <summary>
        /// All the items there are, as the last listing gave it; raised after each listing (the
        /// window then sets the pager).
        /// </summary>
        public int ItemsTotal
        {
            get { return itemsTotal; }
            private set
            {
                itemsTotal = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Another item lists its info and changes afresh.
        /// </summary>
        public StockItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    RaisePropertyChanged();
                    SelectedItemInfo = null;
                    Load(Changes, value == null ? null : x => Tuple.Create(x.ListStockItemChanges(out var total, value.Id, firstRows), total), (x, id) => x.LoadStockItemChange(id));
                    LoadInfo();
                }
            }
        }

        public StockItemInfo SelectedItemInfo
        {
            get { return selectedItemInfo; }
            private set
            {
                selectedItemInfo = value;
                RaisePropertyChanged();
            }
        }

        public StockRequestState RequestsState
        {
            get { return requestsState; }
            set
            {
                if (requestsState != value)
                {
                    requestsState = value;
                    RaisePropertyChanged();
                    LoadRequests();
                }
            }
        }

        public StockOrderState OrdersState
        {
            get { return ordersState; }
            set
            {
                if (ordersState != value)
                {
                    ordersState = value;
                    RaisePropertyChanged();
                    LoadOrders();
                }
            }
        }

        /// <summary>
        /// What the view model runs off the UI thread and has not finished (the tests wait on it).
        /// </summary>
        internal Task Loading { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Lists what the window shows when it opens; the callbacks keep it current after.
        /// </summary>
        public void Start()
        {
            LoadItems();
            LoadRequests();
            LoadOrders();
        }

        /// <summary>
        /// The item selected stays selected when the page lists it again.
        /// </summary>
        private void LoadItems()
        {
            var selected = SelectedItem?.Id;
            Load(Items, x => Tuple.Create(x.ListStockItems(out var total, null, null, null, ItemsRequestPage), total), (x, id) => x.LoadStockItem(id), total =>
            {
                ItemsTotal = total;
                SelectedItem = Items.FirstOrDefault(x => x.Id == selected);
            });
        }

        private void LoadRequests()
        {
            var state = RequestsState;
            Load(Requests, x => Tuple.Create(x.ListStockRequests(out var total, new[] { state }, firstRows), total), (x, id) => x.LoadStockRequest(id));
        }

        private void LoadOrders()
        {
            var state = OrdersState;
            Load(Orders, x => Tuple.Create(x.ListStockOrders(out var total, new[] { state }, firstRows), total), (x, id) => x.LoadStockOrder(id));
        }

        private void LoadInfo()
        {
            var item = SelectedItem;
            if (item == null)
                return;
            Run(() =>
            {
                var info = Global.CallAPI(x => x.LoadStockItemInfo(item.Id), true);
                Global.Action(() =>
                {
                    if (SelectedItem == item)
                        SelectedItemInfo = info;
                });
            });
        }

        /// <summary>
        /// Lists the ids and loads each off the UI thread; then, on it, they become the list, unless
        /// a later listing of the same list has started meanwhile. loaded gets the total. Nothing to
        /// list (listIds null) empties the list; a call that does not reach the server is logged and
        /// gives nothing, a server's fault ends the listing (the list stays as it was) and is logged.
        /// </summary>
        private void Load<T>(ObservableCollection<T> list, Func<IWebService, Tuple<Guid[], int>> listIds, Func<IWebService, Guid, T> load, Action<int> loaded = null) where T : class
        {
            int version;
            lock (loads)
                version = loads[list] = (loads.TryGetValue(list, out var last) ? last : 0) + 1;
            Run(() =>
            {
                var ids = listIds == null ? null : Global.CallAPI(listIds, true);
                var rows = (ids?.Item1 ?? new Guid[0]).Select(id => Global.CallAPI(x => load(x, id), true)).Where(x => x != null).ToArray();
                Global.Action(() =>
                {
                    lock (loads)
                        if (loads[list] != version)
                            return;
                    list.Clear();
                    foreach (var row in rows)
                        list.Add(row);
                    loaded?.Invoke(ids?.Item2 ?? 0);
                });
            });
        }

        private void Run(Action work)
        {
            var task = Task.Run(work);
            Global.ExecuteAsyncCompressTask(task, "StockControl");
            Loading = Loading.IsCompleted ? task : Task.WhenAll(Loading, task);
        }

        /// <summary>
        /// A stock callback. What it carries takes its place in the list it belongs to: a request or
        /// an order while in the state shown, a change of the selected item (whose info is read
        /// again), an item updated on the page shown. An item created or deleted moves the others:
        /// the page is listed again.
        /// </summary>
        private void OnEventSignal(string key, object value)
        {
            var deleted = key?.EndsWith("Deleted") == true;
            switch (value)
            {
                case StockItem item when key == nameof(ClientCallback.StockItemUpdated):
                    if (Items.Any(x => x.Id == item.Id))
                    {
                        var selected = SelectedItem?.Id == item.Id;
                        Put(Items, item, x => x.Id, true);
                        if (selected)
                            SelectedItem = item;
                    }
                    break;
                case StockItem _:
                    LoadItems();
                    break;
                case StockItemChange change when change.IdStockItem == SelectedItem?.Id:
                    Put(Changes, change, x => x.Id, !deleted);
                    LoadInfo();
                    break;
                case StockRequest request:
                    Put(Requests, request, x => x.Id, !deleted && request.State == RequestsState);
                    break;
                case StockOrder order:
                    Put(Orders, order, x => x.Id, !deleted && order.State == OrdersState);
                    break;
            }
        }

        /// <summary>
        /// value takes the place of the row with its Id, or with !keep that row goes; a value kept
        /// with no row yet goes on top.
        /// </summary>
        private static void Put<T>(ObservableCollection<T> list, T value, Func<T, Guid> id, bool keep)
        {
            var i = list.Select(id).ToList().IndexOf(id(value));
            if (i >= 0)
                list.RemoveAt(i);
            if (keep)
                list.Insert(Math.Max(i, 0), value);
        }
    }
}
