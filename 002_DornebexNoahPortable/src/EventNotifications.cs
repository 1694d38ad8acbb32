/*
 * Keeps weakly referenced listener lists for a set of client-wide notifications: event signals,
 * saved objects, progress, buffer-stream chunks, and cache invalidations keyed by dependency name.
 * Add and Remove helpers store delegates in WeakReference lists, and Invoke helpers call the ones
 * still alive with DynamicInvoke, dropping collected entries as they go. A subscriber must keep
 * its own delegate instance referenced, or its entry disappears once it is collected.
 * EventNotifications is a separate, ordinary event source for CharacterizationGroup updates, which
 * ObjectUpdatedEventManager can subscribe to weakly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Noah_Protocol = Dornebex.Noah.Portable.NoahWebService;

namespace Dornebex.Noah.Portable
{
	public static class StaticEventNotifications
	{
		public delegate void EventSignalNotifier(String key, Object value);
		/// <summary>
		/// The event-signal and saved-object lists are not locked, unlike the progress and
		/// buffer-stream lists below.
		/// </summary>
		private static readonly List<WeakReference<System.Object>> eventSignalRaised = new List<WeakReference<System.Object>>();
		public static void AddEventSignalRaised(EventSignalNotifier onRaised) { AddToList(eventSignalRaised, onRaised); }
		public static void RemoveEventSignalRaised(EventSignalNotifier onRaised) { RemoveFromList(eventSignalRaised, onRaised); }
		public static void InvokeEventSignalRaised(String key, Object value) { InvokeFromList(eventSignalRaised, key, value); }

		public delegate void SavedObjectNotifier(Guid id);
		private static readonly List<WeakReference<System.Object>> savedObjectNotifier = new List<WeakReference<System.Object>>();
		public static void AddSavedObjectNotifier(SavedObjectNotifier onSavedObject) { AddToList(savedObjectNotifier, onSavedObject); }
		public static void RemoveSavedObjectNotifier(SavedObjectNotifier onSavedObject) { RemoveFromList(savedObjectNotifier, onSavedObject); }
		public static void InvokeSavedObject(Guid id) { InvokeFromList(savedObjectNotifier, id); }

		// The service's callbacks (ClientCallback) come on several WCF threads at once: these lists are locked.
		public delegate void ProgressChangedHandler(ProgressChangedNotifier progress);
		private static readonly List<WeakReference<System.Object>> progressChanged = new List<WeakReference<System.Object>>();
		public static void AddProgressChanged(ProgressChangedHandler onProgressChanged) { lock (progressChanged) AddToList(progressChanged, onProgressChanged); }
		public static void RemoveProgressChanged(ProgressChangedHandler onProgressChanged) { lock (progressChanged) RemoveFromList(progressChanged, onProgressChanged); }
		public static void InvokeProgressChanged(ProgressChangedNotifier progress) { lock (progressChanged) InvokeFromList(progressChanged, progress); }

		public delegate void ReceiveBufferStreamHandler(string name, long offset, byte[] data);
		private static readonly List<WeakReference<System.Object>> receiveBufferStream = new List<WeakReference<System.Object>>();
		public static void AddReceiveBufferStream(ReceiveBufferStreamHandler onReceive) { lock (receiveBufferStream) AddToList(receiveBufferStream, onReceive); }
		public static void RemoveReceiveBufferStream(ReceiveBufferStreamHandler onReceive) { lock (receiveBufferStream) RemoveFromList(receiveBufferStream, onReceive); }
		public static void InvokeReceiveBufferStream(string name, long offset, byte[] data) { lock (receiveBufferStream) InvokeFromList(receiveBufferStream, name, offset, data); }

		public delegate void CacheInvalidatedNotifier(String key, Object data);

		// Contiendra pour chaque cache invalidé (cacheKey), une liste d'instances s'étant déclarés à la recevoir
		private static readonly Dictionary<string, List<WeakReference<System.Object>>> cacheInvalidated = new Dictionary<string, List<WeakReference<System.Object>>>();

		/// <summary>
		/// Registration runs later on Global.ThreadPool, so an invalidation raised right after this
		/// call may come before the handler is in the lists. The same handler is added under every
		/// dependency given.
		/// </summary>
		public static void AddCacheInvalidated(string[] dependencies, CacheInvalidatedNotifier handler)
		{
			// Ajoute l'écouteur dans le queue
			Global.ThreadPool.Enqueue(() =>
			{
				lock (cacheInvalidated)
				{
					foreach (string cacheRelated in dependencies)
					{
						// Null keys and the key formed from Guid.Empty are skipped, so no listener
						// is registered for them.
						if (cacheRelated == null || cacheRelated == Guid.Empty.ToString("N"))
							continue;

						List<WeakReference<Object>> eventList;
						if (cacheInvalidated.ContainsKey(cacheRelated))
							eventList = cacheInvalidated[cacheRelated];
						else
						{
							eventList = new List<WeakReference<object>>();
							cacheInvalidated.Add(cacheRelated, eventList);
						}
						AddToList(eventList, handler);
					}
				}
			});
		}

		/// <summary>
		/// With keyRelated null, the handler is removed from every key. Otherwise only that key's
		/// list is searched. In both cases a list left empty takes its key with it.
		/// </summary>
		public static void RemoveCacheInvalidated(CacheInvalidatedNotifier handler, String keyRelated = null)
		{
			lock (cacheInvalidated)
			{
				if (keyRelated == null)
				{
					List<string> toRemove = null;
					foreach (string key in cacheInvalidated.Keys) // Boucle dans la cache de stockage des listeners par key
					{
						List<WeakReference<Object>> events = cacheInvalidated[key];
						if (events != null)
						{
							RemoveFromList(events, handler);

							if (events.Count == 0) // Ajout du key à la liste des keys vides
							{
								if (toRemove == null)
									toRemove = new List<string>();
								toRemove.Add(key);
							}
						}
					}
					// Suppression progressive des keys vides
					if (toRemove != null)
					{
						// Keys are removed after the loop over Keys, because changing the
						// dictionary while enumerating it throws.
						foreach (string key in toRemove)
						{
							cacheInvalidated.Remove(key);
						}
					}
				}
				else
				{
					if (cacheInvalidated.ContainsKey(keyRelated))// Avons nous des événements liés a ce cache
					{
						List<WeakReference<Object>> events = cacheInvalidated[keyRelated];
						if (events != null)
						{
							RemoveFromList(events, handler);

							if (events.Count == 0)
								cacheInvalidated.Remove(keyRelated);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the live delegates under the lock and calls them only after it is released, so
		/// a handler can add or remove listeners without deadlocking on cacheInvalidated.
		/// </summary>
		public static void InvokeCacheInvalidated(String key, Object data, String[] dependencies)
		{
			List<Delegate> eventList = new List<Delegate>();

			List<string> toRemove = null;

			lock (cacheInvalidated)
			{
				if (dependencies != null)
				{
					foreach (string cacheRelated in dependencies)
					{
						if (cacheRelated != null && cacheInvalidated.ContainsKey(cacheRelated))// Avons nous des événements liés a ce cache
						{
							List<WeakReference<Object>> events = cacheInvalidated[cacheRelated];
							// AddRange enumerates GetForInvokeFromList straight away, so the dead
							// entries it removes are gone before Count is checked, all still
							// inside the lock.
							eventList.AddRange(GetForInvokeFromList(events));
							if (events.Count == 0)
							{
								if (toRemove == null)
									toRemove = new List<string>();
								toRemove.Add(cacheRelated);
							}
						}
					}
				}

				if (key != null)
				{
					if (cacheInvalidated.ContainsKey(key))// Avons nous des événements liés a ce cache
					{
						List<WeakReference<Object>> events = cacheInvalidated[key];
						eventList.AddRange(GetForInvokeFromList(events));
						if (events.Count == 0)
						{
							if (toRemove == null)
								toRemove = new List<string>();
							toRemove.Add(key);
						}
					}
				}

				if (toRemove != null)
				{
					foreach (var a in toRemove)
					{
						cacheInvalidated.Remove(a);
					}
				}
			}

			// Distinct removes duplicates of the same delegate instance, yet each remaining one is
			// called once per name in dependencies. Example: with dependencies ["A","B"] and a
			// handler registered only on "A", that handler runs twice, with "A" and then with "B".
			// When key is non-null it also runs once more with key.
			foreach (var item in eventList.Distinct())
			{
				if (key != null)
					item?.DynamicInvoke(new object[] { key, data });
				if (dependencies != null)
				{
					foreach (var cil in dependencies) // Pour chaque cache event qui a ete declenche
					{
						if (item == null)
							continue;

						item.DynamicInvoke(new object[] { cil, data });
					}
				}
			}
		}

		/// <summary>
		/// Duplicates are found by reference. Two distinct delegate instances for the same method
		/// are both stored, while RemoveFromList matches by Target and Method and so removes both.
		/// </summary>
		private static void AddToList(List<WeakReference<Object>> target, Object e)
		{
			// Add only if not already added
			foreach (var item in target)
			{
				Object o;
				if (item.TryGetTarget(out o))
				{
					if (o == e)
					{
						return;
					}
				}
			}
			target.Add(new WeakReference<Object>(e));
		}
		private static void RemoveFromList(List<WeakReference<Object>> target, Object e)
		{
			// The loop runs backwards so RemoveAt doesn't shift entries that are still to be
			// visited. A null list gives a count of 0 and no iteration.
			for (int i = (target?.Count ?? 0) - 1; i >= 0; i--)
			{
				WeakReference<Object> item = target[i];
				Object o;
				if (item != null && item.TryGetTarget(out o))
				{
					var current = o as Delegate;
					var eventToRemove = e as Delegate;

					if (current.Target == eventToRemove.Target && current.Method == eventToRemove.Method)
					{
						target.RemoveAt(i);
					}
				}
				else
				{
					// Entries whose target was collected are pruned while the list is searched.
					target.RemoveAt(i);
				}
			}
		}
		/// <summary>
		/// Callers pass the arguments in the delegate's parameter order, since DynamicInvoke binds
		/// them by position. An exception from a handler stops the loop and reaches the caller.
		/// </summary>
		private static void InvokeFromList(List<WeakReference<Object>> target, params object[] args)
		{
			for (int i = target.Count - 1; i >= 0; i--)
			{
				WeakReference<Object> item = target[i];
				Object o;
				if (item.TryGetTarget(out o))
				{
					var eventToCall = o as Delegate;
					eventToCall.DynamicInvoke(args);
				}
				else
				{
					target.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// A lazy iterator that also deletes collected entries while it walks backwards, so it must
		/// be enumerated while the caller holds the list's lock.
		/// </summary>
		private static IEnumerable<Delegate> GetForInvokeFromList(List<WeakReference<Object>> target)
		{
			for (int i = target.Count - 1; i >= 0; i--)
			{
				WeakReference<Object> item = target[i];
				Object value;
				if (item.TryGetTarget(out value))
				{
					Delegate parsed = value as Delegate;
					yield return parsed;
				}
				else
					target.RemoveAt(i);
				value = null;
			}

			yield break;
		}
	}

	/// <summary>
	/// The event is implemented explicitly, so it is reachable only through
	/// IObjectUpdated&lt;CharacterizationGroup&gt;, which is how ObjectUpdatedEventManager
	/// subscribes.
	/// </summary>
	public class EventNotifications : IObjectUpdated<CharacterizationGroup>
	{
		private ObjectUpdatedEventHandler<CharacterizationGroup> objectUpdatedHandler;
		event ObjectUpdatedEventHandler<CharacterizationGroup> IObjectUpdated<CharacterizationGroup>.ObjectUpdated
		{
			add
			{
				objectUpdatedHandler += value;
			}
			remove
			{
				objectUpdatedHandler -= value;
			}
		}

		public void NotifyObjectUpdated(CharacterizationGroup data)
		{
			// A null group or one with an empty Id raises nothing.
			if (data == null || data.Id == Guid.Empty)
				return;

			ObjectUpdatedEventArgs<CharacterizationGroup> e = new ObjectUpdatedEventArgs<CharacterizationGroup>
			{
				Id = data.Id,
				Data = data
			};

			objectUpdatedHandler?.Invoke(this, e);
		}
	}

}
