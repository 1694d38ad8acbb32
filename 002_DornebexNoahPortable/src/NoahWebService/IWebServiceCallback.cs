/*
 * This is the callback contract through which the service pushes notifications to the client:
 * changes to cache dependencies, packages, tasks, users, messages and stock, progress reports,
 * raised event subscriptions and parts of buffers. Every operation is one-way, so the service does
 * not wait for the client. The client's handlers can neither return a value nor report a fault
 * back to the service. Each handler receives the changed contract, or only the ids involved.
 */
using System;
using System.ServiceModel;

namespace Dornebex.Noah.Portable.NoahWebService {
    public interface IWebServiceCallback {
        /// <summary>
        /// Each string names a cache dependency whose cached entries are no longer valid.
        /// </summary>
        [OperationContract(IsOneWay = true)] void InvalidateCacheDependencies(string[] cacheDependencies);
        [OperationContract(IsOneWay = true)] void PackageExtractionCreated(PackageExtraction packageExtraction);
        [OperationContract(IsOneWay = true)] void PackageExtractionUpdated(PackageExtraction packageExtraction);
        [OperationContract(IsOneWay = true)] void PackageExtractionDeleted(PackageExtraction packageExtraction);
        [OperationContract(IsOneWay = true)] void PackageUpdated(Package package);
        [OperationContract(IsOneWay = true)] void SavedObject(Guid id);
        [OperationContract(IsOneWay = true)] void TaskAssigned(Guid idTask, Guid idUser);
        [OperationContract(IsOneWay = true)] void TaskNewChange(TaskChange taskChange);
        [OperationContract(IsOneWay = true)] void TaskUnassigned(Guid idTask, Guid idUser);
        /// <summary>
        /// Task here is the service's Task contract in this namespace, not
        /// System.Threading.Tasks.Task, which this file does not import.
        /// </summary>
        [OperationContract(IsOneWay = true)] void TaskUpdated(Task task);
        [OperationContract(IsOneWay = true)] void UserUpdated(User user);
        [OperationContract(IsOneWay = true)] void MessageAdded(Guid idMessage, Message message);
        [OperationContract(IsOneWay = true)] void ProgressChanged(ProgressChangedNotifier progress);
        [OperationContract(IsOneWay = true)] void StockItemCreated(StockItem stockItem);
        [OperationContract(IsOneWay = true)] void StockItemUpdated(StockItem stockItem);
        [OperationContract(IsOneWay = true)] void StockItemDeleted(StockItem stockItem);
        [OperationContract(IsOneWay = true)] void StockRequestCreated(StockRequest stockRequest);
        [OperationContract(IsOneWay = true)] void StockRequestUpdated(StockRequest stockRequest);
        [OperationContract(IsOneWay = true)] void StockRequestDeleted(StockRequest stockRequest);
        [OperationContract(IsOneWay = true)] void StockItemChangeCreated(StockItemChange stockItemChange);
        [OperationContract(IsOneWay = true)] void StockItemChangeUpdated(StockItemChange stockItemChange);
        [OperationContract(IsOneWay = true)] void StockItemChangeDeleted(StockItemChange stockItemChange);
        [OperationContract(IsOneWay = true)] void StockOrderCreated(StockOrder stockOrder);
        [OperationContract(IsOneWay = true)] void StockOrderUpdated(StockOrder stockOrder);
        [OperationContract(IsOneWay = true)] void StockOrderDeleted(StockOrder stockOrder);
        /// <summary>
        /// The data arrives as raw bytes, and one call can concern several subscriptions at once.
        /// </summary>
        [OperationContract(IsOneWay = true)] void EventSubscriptionRaised(string eventName, string idSession, Guid[] idEventSubscription, byte[] data);
        /// <summary>
        /// Offset places the bytes within the buffer named by name, so one buffer can arrive over
        /// several calls.
        /// </summary>
        [OperationContract(IsOneWay = true)] void ReceiveBufferStream(string name, long offset, byte[] data);
    }
}
