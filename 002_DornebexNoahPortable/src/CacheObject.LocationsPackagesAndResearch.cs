/*
 * Read-through cache for invoice lists, locations, packages, providers and research records, each
 * fetched from the remote API through Global.CallAPI on a miss. The single-record loaders run on
 * the caller's thread, lock the object Locker.Lock gives for the record's key, check Global.Cache,
 * and store whatever they get together with extra string arguments such as the record id or a name
 * like "Location.ListChanged". The list methods queue their work on Global.ThreadPool and report
 * through a callback with either the data or one of two caught service faults. When a single load
 * fails, an empty placeholder object is cached instead, and the final id check turns it into null
 * for the caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable
{
	public static partial class CacheObject
	{
        /// <summary>
        /// Runs on a pool thread; onResponse is called on that thread with the id page, the total
        /// item count and a null error, or with null, 0 and the fault.
        /// </summary>
        public static void ListInvoicesAsync(Guid? idSpecies, InvoiceState[] states, bool? deleted, RequestPage page, Action<Guid[], int, Exception> onResponse)
		{
			Global.ThreadPool.Enqueue(() =>
			{
				// Every filter is part of the key so different queries never share an entry:
				// deleted null, true and false become "A", "Y" and "N", and page 2 with 50 items
				// per page becomes "2.50", while a null page becomes "NULL".
				var key = $"Invoices.List.{(idSpecies ?? Guid.Empty).ToString("N")}.{string.Join(",", states)}.{(deleted == null ? "A" : deleted == true ? "Y" : "N")}.{(page == null ? "NULL" : $"{page.Page}.{page.ItemsPerPage}") }";
                // The cached tuple holds the id page and the total count, so a hit can answer
                // without the out value from the API.
                var result = Global.Cache[key] as Tuple<Guid[], int>;
                if (result == null)
				{
					try
					{
						var totalItems = 0;
						// totalItems is filled through the out parameter inside the lambda and is
						// read only after CallAPI returns.
						var r = Global.CallAPI(x => x.ListInvoices(out totalItems, states, deleted, page));
						Global.Cache.Add(key, new Tuple<Guid[], int>(r, totalItems), "Invoices.ListChanged");
						onResponse(r, totalItems, null);
					}
					catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
					{
						onResponse(null, 0, ex);
					}
					catch (System.ServiceModel.FaultException<NoahException> ex)
					{
						onResponse(null, 0, ex);
					}
				}
				else
				{
                    onResponse(result.Item1, result.Item2, null);
                }
			});
		}

        /// <summary>
        /// Empty ids return null at once, without touching the cache or the API.
        /// </summary>
        public static Location LoadLocation(Guid id)
        {
            if (id == Guid.Empty) return null;

            Location result = null;

            var key = $"Location.{id.ToString("N")}";
            // Callers that get the same lock object check and fill this entry one at a time, so
            // only the first of them reaches the API.
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as Location;
                if (result == null)
                {
                    // Any failure is turned into an empty Location that is cached like a real one,
                    // so later calls for this id find it instead of calling the API again.
                    try { result = Global.CallAPI(x => x.LoadLocation(id)); }
                    catch { result = new Location(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            // A placeholder or any object whose Id differs from the request is reported as null,
            // never returned.
            return result.Id == id ? result : null;
        }

        /// <summary>
        /// Same pattern as ListInvoicesAsync, with one fixed key, because the location id list
        /// takes no filters.
        /// </summary>
        public static void ListLocationsAsync(Action<Guid[], Exception> onResponse)
		{
			Global.ThreadPool.Enqueue(() =>
			{
				var key = "Location.List";
				var result = Global.Cache[key] as Guid[];
				if (result == null)
				{
					try
					{
						var r = Global.CallAPI(x => x.ListLocations());
						Global.Cache.Add(key, r, "Location.ListChanged");
						onResponse(r, null);
					}
					catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
					{
						onResponse(null, ex);
					}
					catch (System.ServiceModel.FaultException<NoahException> ex)
					{
						onResponse(null, ex);
					}
				}
				else
				{
					onResponse(result, null);
				}
			});
		}

        /// <summary>
        /// Besides the full array, each location is stored under the same "Location.{id}" key that
        /// LoadLocation reads, so later single loads hit the cache.
        /// </summary>
        public static void ListLocationsLoadedAsync(Action<Location[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                var key = "Location.Loaded";
                var result = Global.Cache[key] as Location[];
                if (result == null)
                {
                    try
                    {
                        var r = Global.CallAPI(x => x.ListLocationsLoaded());

                        // A null response skips the seeding but is still passed to Cache.Add and
                        // reported to onResponse with no error.
                        if (r != null)
                        {
                            foreach (var loc in r)
                                Global.Cache.Add("Location." + loc.Id.ToString("N"), loc, loc.Id.ToString("N"));
                        }

                        Global.Cache.Add(key, r, "Location.ListChanged");
                        onResponse(r, null);
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
                    {
                        onResponse(null, ex);
                    }
                    catch (System.ServiceModel.FaultException<NoahException> ex)
                    {
                        onResponse(null, ex);
                    }
                }
                else
                {
                    onResponse(result, null);
                }
            });
        }

        /// <summary>
        /// Builds the path from the topmost ancestor down to idLocation by inserting each parent at
        /// the front. Example: C has parent B, B has parent A, A has none, giving [A, B, C].
        /// </summary>
        public static Guid[] ListLocationAncestors(Guid idLocation)
		{
			var key = $"Location.ListAncestors.{idLocation.ToString("N")}";
			var result = Global.Cache[key] as Guid[];
			if (result == null)
			{
				// Unlike the loaders above this path takes no lock, so two callers can both walk
				// the chain and both add the entry.
				try
				{
					var ancestors = new List<Guid>();

					ancestors.Insert(0, idLocation);
					var loc = LoadLocation(idLocation);

					// If a parent cannot be loaded, LoadLocation returns null and reading IdParent
					// throws; the catch below then returns an empty array that is not cached, so
					// the next call retries.
					while (loc.IdParent != null)
					{
						ancestors.Insert(0, (Guid)loc.IdParent);
						loc = LoadLocation((Guid)loc.IdParent);
					}

					// Two separate ToArray copies are made, so the array handed to the caller is
					// not the instance put in the cache.
					Global.Cache.Add(key, ancestors.ToArray(), "Location.ListAncestors");
					return ancestors.ToArray();
				}
				catch
				{
					return new Guid[0];
				}
			}
			else
				return result;
		}

		/// <summary>
		/// Same lock, placeholder and id-check pattern as LoadLocation.
		/// </summary>
		public static Package LoadPackage(Guid id)
        {
            if (id == Guid.Empty) return null;

            Package result = null;

            var key = $"Package.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as Package;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadPackage(id)); }
                    catch { result = new Package(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

		public static PackageExtraction LoadPackageExtraction(Guid id)
		{
            if (id == Guid.Empty) return null;

            PackageExtraction result = null;

            var key = $"PackageExtraction.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as PackageExtraction;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadPackageExtraction(id)); }
                    catch { result = new PackageExtraction(); }

                    // The entry gets the owning package id as a second extra argument besides its
                    // own id.
                    Global.Cache.Add(key, result, result.Id.ToString("N"), result.IdPackage.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

		public static void ListPackageExtractionAsync(Guid idPackage, Action<Guid[], Exception> onResponse)
		{
			Global.ThreadPool.Enqueue(() =>
			{
				// One entry per package; the extra argument names the package so it differs from
				// other packages' extraction lists.
				var key = $"PackageExtraction.List.{idPackage.ToString("N")}";
				var result = Global.Cache[key] as Guid[];
				if (result == null)
				{
					try
					{
						var r = Global.CallAPI(x => x.ListPackageExtraction(idPackage));
						Global.Cache.Add(key, r, $"PackageExtraction.ListChanged.{idPackage.ToString("N")}");
						onResponse(r, null);
					}
					catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
					{
						onResponse(null, ex);
					}
					catch(System.ServiceModel.FaultException<NoahException> ex)
					{
						onResponse(null, ex);
					}
				}
				else
				{
					onResponse(result, null);
				}
			});
		}

        /// <summary>
        /// The key and the returned record are matched on the package id, not on an id of the info
        /// itself.
        /// </summary>
        public static PackageInfo LoadPackageInfo(Guid id, Tools.Cache.dExpired onExpired = null)
        {
            if (id == Guid.Empty) return null;

            PackageInfo result = null;

            var key = $"PackageInfo.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as PackageInfo;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadPackageInfo(id, null)); }
                    catch (Exception) { result = new PackageInfo(); onExpired = null; }

                    Global.Cache.Add(key, result, onExpired, "Info.IdPackage." + result.IdPackage.ToString("N"));
                }
                else
                {
                    // On a hit the callback is attached to the existing entry through
                    // AddExpiration instead of being lost.
                    Global.Cache.AddExpiration(key, onExpired);
                }
            }

            return result.IdPackage == id ? result : null;
        }

        /// <summary>
        /// Unlike the other loaders only the two service fault types become a placeholder; any
        /// other exception leaves the lock unfilled and propagates to the caller.
        /// </summary>
        public static Provider LoadProvider(Guid idProvider)
        {
            if (idProvider == Guid.Empty)
                return null;

            Provider result = null;

            var key = $"Provider.{idProvider.ToString("N")}";

            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as Provider;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI(x => x.LoadProvider(idProvider));
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException>) { result = new Provider(); }
                    catch (System.ServiceModel.FaultException<NoahException>) { result = new Provider(); }

                    // The extra argument is the requested id, not result.Id, so a placeholder is
                    // stored under the requested provider's id too.
                    Global.Cache.Add(key, result, idProvider.ToString("N"));
                }
            }

            return result.Id != idProvider ? null: result;
        }

		public static ProviderQualityOfService LoadCurrentProviderQualityOfService(Guid idProvider)
        {
            if (idProvider == Guid.Empty) 
                return null;

            ProviderQualityOfService result = null;

            // The key and the extra argument both carry the provider id, so each provider has its
            // own current quality-of-service entry.
            var key = $"LoadCurrentProviderQualityOfService.{idProvider.ToString("N")}";

            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ProviderQualityOfService;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI(x => x.LoadCurrentProviderQualityOfService(idProvider));
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException>) { }
                    catch (System.ServiceModel.FaultException<NoahException>) { }

                    // A null answer from the API is treated the same as a fault and cached as a
                    // placeholder.
                    if (result == null)
                        result = new ProviderQualityOfService();

                    Global.Cache.Add(key, result, "CurrentProviderQualityOfService" + idProvider.ToString("N"));
                }
            }

            // Matched on IdProvider, so the placeholder yields null.
            return result.IdProvider != idProvider ? null : result;
        }

        public static void ListProvidersAsync(Action<Guid[], Exception> onResponse)
		{
			Global.ThreadPool.Enqueue(() =>
			{
				var key = "Provider.List";
				var result = Global.Cache[key] as Guid[];
				if (result == null)
				{
					try
					{
						var r = Global.CallAPI(x => x.ListProviders());
						Global.Cache.Add(key, r, "Provider.ListChanged");
						onResponse(r, null);
					}
					catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
					{
						onResponse(null, ex);
					}
					catch (System.ServiceModel.FaultException<NoahException> ex)
					{
						onResponse(null, ex);
					}
				}
				else
				{
					onResponse(result, null);
				}
			});
		}

		/// <summary>
		/// Returns null for a null or empty id, and also when the plant cannot be loaded, through
		/// the null-conditional access.
		/// </summary>
		public static Guid? GetIdAccessionFromIdPlant(Guid? idResearchPlant)
        {
            if (idResearchPlant == null || idResearchPlant.Value == Guid.Empty)
                return null;

            var p = LoadResearchPlant(idResearchPlant);

            return p?.IdAccession;
        }

        public static Research LoadResearch(Guid id)
        {
            if (id == Guid.Empty) return null;

            Research result = null;

            var key = $"Research.{id.ToString("N")}";

            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as Research;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI(x => x.LoadResearch(id));
                        // A missing definitions array is replaced with an empty one before
                        // caching, so callers can enumerate it without a null check. If the API
                        // returns null, this line throws and the catch stores a placeholder.
                        if (result.DataDefinitions == null)
                            result.DataDefinitions = new ResearchDataDefinition[0];
                    }
                    catch { result = new Research(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

        public static ResearchCross LoadResearchCross(Guid id)
        {
            if (id == Guid.Empty) return null;

            ResearchCross result = null;

            var key = $"ResearchCross.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchCross;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadResearchCross(id)); }
                    catch { result = new ResearchCross(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

        public static ResearchPhase LoadResearchPhase(Guid id)
        {
            if (id == Guid.Empty) return null;

            ResearchPhase result = null;

            var key = $"ResearchPhase.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchPhase;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadResearchPhase(id)); }
                    catch { result = new ResearchPhase(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

		public static ResearchPhase LoadResearchPhaseByNumber(Guid idResearch, int number)
		{
			// Number 0 is rejected up front; negative numbers are passed to the API.
			if (idResearch == Guid.Empty || number == 0) return null;

			ResearchPhase result = null;

			// Keyed by research and number, so this entry is separate from the one
			// LoadResearchPhase keeps for the same phase id.
			var key = $"ResearchPhaseByNumber.{idResearch.ToString("N")}.{number.ToString()}";

			lock (Locker.Lock(key))
			{
				result = Global.Cache[key] as ResearchPhase;
				if (result == null)
				{
					try { result = Global.CallAPI(x => x.LoadResearchPhaseByNumber(idResearch, number)); }
					catch { }

					if (result == null)
						result = new ResearchPhase();

					Global.Cache.Add(key, result, result.Id.ToString("N"));
				}
			}

			// Matched on IdResearch rather than the phase id, since that is what the caller
			// supplied.
			return result.IdResearch == idResearch ? result : null;
		}

        /// <summary>
        /// Never returns null for a non-empty idPhase: a failure caches and returns an empty array,
        /// so callers cannot tell a failed load from a phase with no samples.
        /// </summary>
        public static ResearchPhaseSample[] LoadResearchPhaseSamples(Guid idResearch, Guid idPhase)
        {
            if (idPhase == Guid.Empty) return null;

            ResearchPhaseSample[] result = null;

            // Only idPhase is in the key; idResearch is used just as an extra argument to
            // Cache.Add.
            var key = $"LoadResearchPhaseSamples.{idPhase.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchPhaseSample[];
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadResearchPhaseSamples(idPhase)); }
                    catch { result = new ResearchPhaseSample[0]; }

                    Global.Cache.Add(key, result, "ResearchPhaseSamples." + idPhase.ToString("N"), idResearch.ToString("N"), idPhase.ToString("N"));
                }
            }

            return result;
        }
		
        public static ResearchPlant LoadResearchPlant(Guid? id)
        {
            if (id == null || id.Value == Guid.Empty) return null;

            ResearchPlant result = null;

            var key = $"ResearchPlant.{id.Value.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchPlant;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadResearchPlant(id.Value)); }
                    catch { result = new ResearchPlant(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            // The nullable id is compared with result.Id through lifted equality, so a placeholder
            // yields null.
            return result.Id == id ? result : null;
        }

        public static ResearchPlantCrossFruit LoadResearchPlantCrossFruit(Guid? id)
        {
            if (id == null || id.Value == Guid.Empty) return null;

            ResearchPlantCrossFruit result = null;

            var key = $"ResearchPlantCrossFruit.{id.Value.ToString("N")}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchPlantCrossFruit;
                if (result == null)
                {
                    try { result = Global.CallAPI(x => x.LoadResearchPlantCrossFruit(id.Value)); }
                    catch { result = new ResearchPlantCrossFruit(); }

                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }

            return result.Id == id ? result : null;
        }

        /// <summary>
        /// The key sorts the ids first, so {b, a} and {a, b} share one entry; duplicates stay in
        /// the key and make it distinct.
        /// </summary>
        public static ResearchPlant[] LoadResearchPlants(Guid[] ids, Guid? cancelSignal)
        {
            if (ids == null || ids.Length == 0) return new ResearchPlant[0];

            ResearchPlant[] result = null;

            var key = $"ResearchPlants.{string.Join(",", ids.OrderBy(x => x).Select(x => x.ToString("N")))}";
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as ResearchPlant[];
                if (result == null)
                {
                    try
                    {
                        // cancelSignal is passed straight to the API; a null result makes the
                        // foreach throw and the catch turns it into an empty array.
                        result = Global.CallAPI(x => x.LoadResearchPlants(ids, cancelSignal));

                        // Each returned plant is also stored under the key LoadResearchPlant
                        // reads, so single loads that follow hit the cache.
                        foreach (var plant in result)
                            Global.Cache.Add("ResearchPlant." + plant.Id.ToString("N"), plant, plant.Id.ToString("N"));
                    }
                    catch { result = new ResearchPlant[0]; }

                    // An empty result is not cached, so the next call asks the API again; the
                    // extra argument is the first plant's phase id, or null if it has none.
                    if (result.Length > 0)
                        Global.Cache.Add(key, result, result[0].IdPhase?.ToString("N"));
                }
            }

            return result;
        }
    }
}
