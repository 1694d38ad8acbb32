/*
 * Turns the service's duplex callbacks into client-side effects and ignores the rest. Cache
 * invalidations are queued on Global.ThreadPool: the cache entries are dropped first, then
 * StaticEventNotifications tells the listeners registered for those dependencies. Progress and
 * stock notifications are passed to Global.ActionAsync and raised through
 * StaticEventNotifications. Buffer-stream chunks are relayed straight to their listeners. Every
 * other callback has an empty body.
 */
using System;
using Dornebex.Noah.Portable.NoahWebService;
using Noah_Protocol = Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable
{
	/// <summary>
	/// With ConcurrencyMode.Multiple, WCF may run several of these callbacks at once on its own
	/// threads. With UseSynchronizationContext false, they are not marshalled to the UI thread, so
	/// shared lists they reach must handle concurrent access.
	/// </summary>
	[System.ServiceModel.CallbackBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	public class ClientCallback : NoahWebService.IWebServiceCallback
	{
		public void InvalidateCacheDependencies(String[] cacheDependencies)
		{
			// A null or empty array queues no work at all.
			if (cacheDependencies != null && cacheDependencies.Length > 0)
			{
				// Ajoute la demande dans un queue
				Global.ThreadPool.Enqueue(new Action<object>((o) =>
				{
					// The array is passed to the queued action as its state argument and cast back
					// here. All of its dependencies are invalidated before any listener runs, so a
					// handler that reads the cache can't see an entry that is still waiting to be
					// dropped in the same batch.
					foreach (String dependency in (o as String[]))
					{
						// Invalidation du cache en premier
						Global.Cache.InvalidateDependency(dependency, false);
					}

					// Lance l'event pour chaque élément du cache notifié grace au protocole EventCacheInvalidated
					StaticEventNotifications.InvokeCacheInvalidated(null, null, o as String[]);
				}), cacheDependencies);
			}
		}

		/// <summary>
		/// The notifications from here to MessageAdded are accepted and dropped: the callback
		/// contract requires each member, but the client does nothing with them.
		/// </summary>
		public void PackageExtractionCreated(PackageExtraction packageExtraction)
		{
		}

		public void PackageExtractionUpdated(PackageExtraction packageExtraction)
		{
		}

		public void PackageExtractionDeleted(PackageExtraction packageExtraction)
		{
		}

		public void PackageUpdated(Package package)
		{
		}

		public void SavedObject(Guid id)
		{
		}

		public void TaskAssigned(Guid idTask, Guid idUser)
		{
		}

		public void TaskNewChange(TaskChange taskChange)
		{
		}

		public void TaskUnassigned(Guid idTask, Guid idUser)
		{
		}

		public void TaskUpdated(Noah_Protocol.Task task)
		{
		}

		public void UserUpdated(User user)
		{
		}

		public void MessageAdded(Guid idMessage, Message message)
		{
		}

		public void ProgressChanged(ProgressChangedNotifier progress)
		{
			// Progress is raised through Global.ActionAsync instead of on the WCF callback thread.
			Global.ActionAsync(() =>
			{
				StaticEventNotifications.InvokeProgressChanged(progress);
			});
		}

		public void StockItemCreated(StockItem stockItem)
		{
			// Each stock handler uses nameof for its key, so subscribers of AddEventSignalRaised
			// compare against strings such as "StockItemCreated" and get the received object as
			// the value.
			HandOn(nameof(StockItemCreated), stockItem);
		}

		public void StockItemUpdated(StockItem stockItem)
		{
			HandOn(nameof(StockItemUpdated), stockItem);
		}

		public void StockItemDeleted(StockItem stockItem)
		{
			HandOn(nameof(StockItemDeleted), stockItem);
		}

		public void StockRequestCreated(StockRequest stockRequest)
		{
			HandOn(nameof(StockRequestCreated), stockRequest);
		}

		public void StockRequestUpdated(StockRequest stockRequest)
		{
			HandOn(nameof(StockRequestUpdated), stockRequest);
		}

		public void StockRequestDeleted(StockRequest stockRequest)
		{
			HandOn(nameof(StockRequestDeleted), stockRequest);
		}

		public void StockItemChangeCreated(StockItemChange stockItemChange)
		{
			HandOn(nameof(StockItemChangeCreated), stockItemChange);
		}

		public void StockItemChangeUpdated(StockItemChange stockItemChange)
		{
			HandOn(nameof(StockItemChangeUpdated), stockItemChange);
		}

		public void StockItemChangeDeleted(StockItemChange stockItemChange)
		{
			HandOn(nameof(StockItemChangeDeleted), stockItemChange);
		}

		public void StockOrderCreated(StockOrder stockOrder)
		{
			HandOn(nameof(StockOrderCreated), stockOrder);
		}

		public void StockOrderUpdated(StockOrder stockOrder)
		{
			HandOn(nameof(StockOrderUpdated), stockOrder);
		}

		public void StockOrderDeleted(StockOrder stockOrder)
		{
			HandOn(nameof(StockOrderDeleted), stockOrder);
		}

		/// <summary>
		/// The stock callbacks reach the screens as event signals keyed by the callback's name, raised
		/// through Global.ActionAsync as ProgressChanged is, since the screens' lists are bound on the UI thread.
		/// </summary>
		private static void HandOn(string callback, object stockObject)
		{
			Global.ActionAsync(() =>
			{
				StaticEventNotifications.InvokeEventSignalRaised(callback, stockObject);
			});
		}

		/// <summary>
		/// Subscription events and their payload are ignored on this client.
		/// </summary>
		public void EventSubscriptionRaised(string eventName, string idSession, Guid[] idEventSubscription, byte[] data)
		{
		}

		public void ReceiveBufferStream(string name, long offset, byte[] data)
		{
			// A listener's exception is swallowed here, so a failing handler is not returned to
			// the service as a callback fault.
			try
			{
				StaticEventNotifications.InvokeReceiveBufferStream(name, offset, data);
			}
			catch
			{

			}
		}
	}
}
