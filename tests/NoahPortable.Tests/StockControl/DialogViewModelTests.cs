/*
 * Drives the Stock Control view model through its properties and through the service's stock
 * notifications sent via ClientCallback. Loading is the task of the listing in progress and is
 * awaited before the lists are checked. The effects of the notifications are awaited by polling
 * with SpinWait.
 */
using System;
using System.Threading;
using Task = System.Threading.Tasks.Task;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.StockControl;
using Dornebex.Noah.Portable.NoahWebService;
using Xunit;

namespace NoahPortable.Tests.StockControl
{
    /// <summary>
    /// The Stock Control screen's view model. No server answers here: every listing it asks for
    /// fails, is logged, and leaves its list empty.
    /// </summary>
    [Collection("Global")]
    public class DialogViewModelTests
    {
        private readonly ClientCallback callback = new ClientCallback();
        private readonly DialogViewModel vm = new DialogViewModel();

        [Fact]
        public async Task AnotherPageIsAskedForAndLetsGoOfTheSelectionAndItsChanges()
        {
            var item = new StockItem { Id = Guid.NewGuid() };
            vm.Items.Add(item);
            vm.SelectedItem = item;
            vm.Changes.Add(new StockItemChange { IdStockItem = item.Id });

            // Changing the page updates the request and clears the selection at once. The items
            // and changes go when the new listing ends.
            vm.ItemsPage = 3;

            Assert.Equal(3, vm.ItemsRequestPage.Page);
            Assert.Null(vm.SelectedItem);
            await vm.Loading;
            Assert.Empty(vm.Items);
            Assert.Empty(vm.Changes);
        }

        [Fact]
        public async Task RequestsComeAndGoByTheStateChosen()
        {
            vm.RequestsState = StockRequestState.Ordered;
            await vm.Loading;
            var held = new StockRequest { Id = Guid.NewGuid(), State = StockRequestState.Ordered };
            vm.Requests.Add(held);

            var created = new StockRequest { Id = Guid.NewGuid(), State = StockRequestState.Ordered };
            // A new request in the chosen Ordered state is put first in the list.
            callback.StockRequestCreated(created);
            Assert.True(SpinWait.SpinUntil(() => vm.Requests.IndexOf(created) == 0, 5000));

            // Moving to Received takes the held request out of a list that shows only Ordered
            // requests.
            callback.StockRequestUpdated(new StockRequest { Id = held.Id, State = StockRequestState.Received });
            Assert.True(SpinWait.SpinUntil(() => !vm.Requests.Contains(held), 5000));
            Assert.Equal(new[] { created }, vm.Requests);
        }

        [Fact]
        public async Task StockCallbacksRefreshTheItemsPageAndTheSelectedItemsChanges()
        {
            var item = new StockItem { Id = Guid.NewGuid(), Name = "Tips 200 µl" };
            vm.Items.Add(item);
            vm.SelectedItem = item;
            await vm.Loading;

            var change = new StockItemChange { Id = Guid.NewGuid(), IdStockItem = item.Id, Amount = -2 };
            // A change for the selected item is added to that item's Changes.
            callback.StockItemChangeCreated(change);
            Assert.True(SpinWait.SpinUntil(() => vm.Changes.Contains(change), 5000));

            var renamed = new StockItem { Id = item.Id, Name = "Tips 200 µl, filtered" };
            callback.StockItemUpdated(renamed);
            // The update replaces the item by id, both in Items and as the selection.
            Assert.True(SpinWait.SpinUntil(() => vm.SelectedItem == renamed, 5000));
            Assert.Equal(new[] { renamed }, vm.Items);

            // A deleted item moves the others: the page is listed again.
            callback.StockItemDeleted(renamed);
            Assert.True(SpinWait.SpinUntil(() => vm.Items.Count == 0 && vm.SelectedItem == null, 5000));
        }
    }
}
