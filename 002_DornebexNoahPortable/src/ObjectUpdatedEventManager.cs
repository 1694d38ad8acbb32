/*
 * Lets listeners subscribe to IObjectUpdated<T> sources through WPF's WeakEventManager, so a
 * source doesn't keep its listeners alive. There is one manager per T, created on first use and
 * registered with SetCurrentManager. StartListening hooks the source's ObjectUpdated event, and
 * each update is passed on with DeliverEvent unless the same Id and Data are already being
 * delivered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Dornebex.Noah.Portable
{
	//IEventManager => Gere le WeakReference et annule le probleme des events avec +=
	public class ObjectUpdatedEventManager<T> : WeakEventManager
	{
		/// <summary>
		/// Id and Data pairs that are being delivered right now. This list stops an update from
		/// re-entering itself.
		/// </summary>
		private readonly List<Tuple<Guid, T>> calling = new List<Tuple<Guid, T>>();

		public static void AddListener(IObjectUpdated<T> source, System.Windows.IWeakEventListener listener)
		{
			CurrentManager.ProtectedAddListener(source, listener);
		}

		public static void RemoveListener(IObjectUpdated<T> source, System.Windows.IWeakEventListener listener)
		{
			CurrentManager.ProtectedRemoveListener(source, listener);
		}

		/// <summary>
		/// If a listener raises the same Id with an equal Data while it is handling this update,
		/// the nested call is skipped instead of recursing. The same Id with different Data is
		/// still delivered.
		/// </summary>
		private void ObjectUpdated(object sender, ObjectUpdatedEventArgs<T> e)
		{
			// Vérifie si l'objet est déjà en cours de traitement
			if (!this.calling.Any(x => x.Item1 == e.Id && object.Equals(x.Item2, e.Data)))
			{
				// L'insère dans les appels en cours
				Tuple<Guid, T> callingObject = new Tuple<Guid, T>(e.Id, e.Data);
				calling.Add(callingObject);

				// Traite l'appel
				DeliverEvent(sender, e);

				// Supprime l'appel
				calling.Remove(callingObject);
			}
		}

		protected override void StartListening(object source)
		{
			IObjectUpdated<T> dataGroupUpdating = (IObjectUpdated<T>)source;
			dataGroupUpdating.ObjectUpdated += new ObjectUpdatedEventHandler<T>(ObjectUpdated);
		}

		protected override void StopListening(object source)
		{
			IObjectUpdated<T> dataGroupUpdating = (IObjectUpdated<T>)source;
			dataGroupUpdating.ObjectUpdated -= new ObjectUpdatedEventHandler<T>(ObjectUpdated);
		}

		/// <summary>
		/// Looks up the manager registered for this exact closed type, so each T gets its own
		/// instance, created only when none exists yet.
		/// </summary>
		private static ObjectUpdatedEventManager<T> CurrentManager
		{
			get
			{
				Type managerType = typeof(ObjectUpdatedEventManager<T>);
				ObjectUpdatedEventManager<T> manager = (ObjectUpdatedEventManager<T>)GetCurrentManager(managerType);

				if (manager == null)
				{
					manager = new ObjectUpdatedEventManager<T>();
					SetCurrentManager(managerType, manager);
				}

				return manager;
			}
		}
	}

	public class ObjectUpdatedEventArgs<T> : System.EventArgs
	{
		public Guid Id { get; set; }
		public T Data { get; set; }
	}
}
