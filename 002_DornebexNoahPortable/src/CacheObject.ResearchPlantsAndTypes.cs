/*
 * Wraps web service lookups for research plant crosses, research lists, phases, plants, fruits and
 * several type catalogs in Global.Cache, so repeated requests are answered without another call.
 * The single-object loaders take a lock derived from the cache key, read the cache inside it, and
 * on a miss call Global.CallAPI. A null reply or an exception becomes a new empty object, which is
 * cached too, and the loader returns the object only when its Id matches the request. List methods
 * build a key from their arguments, store the reply with one or more tags that let other code drop
 * groups of entries, and the Async variants run the same work on Global.ThreadPool and report
 * values or a caught service fault through onResponse. ListResearchPlantsCrosses writes per-item
 * entries under the key LoadResearchPlantCross reads, so a list fetch warms later single loads.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace Dornebex.Noah.Portable
{
    public static partial class CacheObject
    {
        /// <summary>
        /// Returns the cached research plant cross for id, fetching it at most once per cache
        /// lifetime of the key; yields null for Guid.Empty or when the stored object's Id differs
        /// from id.
        /// </summary>
        public static NoahWebService.ResearchPlantCross LoadResearchPlantCross(Guid id)
        {
            // An empty id is rejected before any key is built or lock taken, so no cache entry is
            // ever made for it.
            if (id == Guid.Empty) return null;
            NoahWebService.ResearchPlantCross result = null;
            String key = "ResearchPlantCross." + id.ToString("N");
            // The cache is read again inside the lock, so a caller that waited here behind a fetch
            // for the same key sees the entry that fetch stored instead of calling the service a
            // second time.
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.ResearchPlantCross;
                if (result == null)
                {
                    try
                    {
                        // A null reply and any exception caught by the bare catch below both turn
                        // into a new empty object; the caller never sees the exception, and the
                        // failure is cached just like a real result.
                        result = Global.CallAPI<NoahWebService.ResearchPlantCross>((x) => { return x.LoadResearchPlantCross(id); }, true) ?? new NoahWebService.ResearchPlantCross();
                    }
                    catch { result = new NoahWebService.ResearchPlantCross(); }
                    // This entry is tagged with the requested id, as are the type lookups below, so
                    // invalidating that id also drops a placeholder.
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            // Only an object whose Id equals the requested id is handed out; anything else in the
            // cache under this key, such as a placeholder from a failed call, is reported as null.
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Fetches one page of research ids filtered by species, phytopathology flag and states,
        /// and delivers the ids with the total count to onResponse on a pool thread rather than the
        /// calling thread.
        /// </summary>
        public static void ListResearchesAsync(Guid? idSpecies, bool onlyPhytopathology, NoahWebService.ResearchState[] states, NoahWebService.RequestPage page, Action<Guid[], int, Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                // Every argument is part of the key; a null or empty species becomes "All" and a
                // null page "NULL". For example species null, flag false and page 2 with 20 items
                // per page gives "Research.List.All.False.<states>.2.20", with the states joined
                // by commas.
                String key = String.Format("Research.List.{0}.{1}.{2}.{3}", (idSpecies.HasValue && idSpecies.Value != Guid.Empty) ? idSpecies.Value.ToString("N") : "All", onlyPhytopathology.ToString(), String.Join(",", states), page == null ? "NULL" : String.Format("{0}.{1}", page.Page, page.ItemsPerPage));
                Tuple<Guid[], Int32> items = Global.Cache[key] as Tuple<Guid[], Int32>;
                if (items == null)
                {
                    try
                    {
                        int count = 0;
                        // count is assigned through the out parameter inside the lambda and read
                        // after CallAPI returns; if CallAPI comes back without running the lambda
                        // it keeps its initial 0.
                        var r = Global.CallAPI<Guid[]>((x) => { return x.ListResearches(out count, page, idSpecies, onlyPhytopathology, states); }, true);
                        // Every page and filter combination shares the "Research.ListChanged" tag,
                        // so raising it drops all cached research lists at once. The total count
                        // is cached with the page, so a cached hit reports the count from when the
                        // page was fetched.
                        // A failed call (null) is not cached: wrapped in the tuple it would not read back as a miss.
                        if (r != null)
                            Global.Cache.Add(key, new Tuple<Guid[], Int32>(r, count), "Research.ListChanged");
                        // On a miss the caller gets the fresh reply and count directly, even a
                        // null reply that was just left out of the cache.
                        onResponse(r, count, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, 0, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, 0, e); }
                }
                else onResponse(items.Item1, items.Item2, null);
            });
        }
        /// <summary>
        /// Returns all crosses of a research synchronously; service faults are not caught here and
        /// reach the caller, and cancelSignal is passed to the service unchanged.
        /// </summary>
        public static NoahWebService.ResearchCross[] ListResearchCrosses(Guid idResearch, Guid? cancelSignal)
        {
            String key = String.Format("ResearchCrosses.List.{0}", idResearch.ToString("N"));
            NoahWebService.ResearchCross[] values = Global.Cache[key] as NoahWebService.ResearchCross[];
            if (values == null)
            {
                values = Global.CallAPI<NoahWebService.ResearchCross[]>((x) => { return x.ListResearchCrossesLoaded(idResearch, cancelSignal); }, true);
                if(values == null)
                {
                    // A null reply is replaced by an empty array, and that empty array is cached
                    // like a real list, so callers get an empty result rather than null until the
                    // research's CrossesChanged tag is raised.
                    values = new NoahWebService.ResearchCross[] { };
                }

                // Each cross is also stored under its own "ResearchCross.<id>" key tagged with its
                // id, so item entries exist after one list fetch; the list itself carries only the
                // CrossesChanged tag.
                foreach (var item in values)
                    Global.Cache.Add("ResearchCross." + item.Id.ToString("N"), item, item.Id.ToString("N"));
                Global.Cache.Add(key, values, String.Format("{0}.CrossesChanged", idResearch.ToString("N")));
            }
            return values;
        }
        /// <summary>
        /// Runs ListResearchPhases on a pool thread; a cache hit and a fresh fetch reach onResponse
        /// the same way, and either caught service fault arrives as the callback's exception with
        /// null ids.
        /// </summary>
        public static void ListResearchPhasesAsync(Guid idResearch, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                try {
                    var items = ListResearchPhases(idResearch);
                    onResponse(items, null);
                }
                catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
            });
        }
        /// <summary>
        /// Returns the phase ids of a research, cached per research; without its own fault
        /// handling, service faults propagate to the caller, which for ListResearchPhasesAsync
        /// turns them into callback errors.
        /// </summary>
        public static Guid[] ListResearchPhases(Guid idResearch)
        {
            String key = String.Format("ResearchPhases.List.{0}", idResearch.ToString("N"));
            Guid[] values = Global.Cache[key] as Guid[];
            if (values == null)
            {
                values = Global.CallAPI<Guid[]>((x) => { return x.ListResearchPhases(idResearch); }, true);
                // Tagged with the research id, so invalidating that research drops this list;
                // whatever CallAPI returned, null included, is passed to the cache and returned.
                Global.Cache.Add(key, values, idResearch.ToString("N"));
            }
            return values;
        }
        public static void ListResearchPlantsAsync(Guid idResearchPhase, Action<Tuple<Guid, Guid[]>[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                try {
                    var items = ListResearchPlants(idResearchPhase);
                    onResponse(items, null);
                }
                catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
            });
        }
        /// <summary>
        /// Returns, for one phase, the array of (Guid, Guid[]) pairs the service sends, cached per
        /// phase with no fault handling of its own.
        /// </summary>
        public static Tuple<Guid, Guid[]>[] ListResearchPlants(Guid idResearchPhase)
        {
            String key = String.Format("ResearchPlants.List.{0}", idResearchPhase.ToString("N"));
            Tuple<Guid, Guid[]>[] values = Global.Cache[key] as Tuple<Guid, Guid[]>[];
            if (values == null)
            {
                values = Global.CallAPI<Tuple<Guid, Guid[]>[]>((x) => { return x.ListResearchPlants(idResearchPhase); }, true);
                // Two tags are given, the phase id and "<phase>.PlantsChanged", so raising either
                // one drops this list and the next call fetches it again.
                Global.Cache.Add(key, values, idResearchPhase.ToString("N"), idResearchPhase.ToString("N") + ".PlantsChanged");
            }
            return values;
        }
        /// <summary>
        /// Plant crosses of a research filtered by number, delivered through onResponse from a pool
        /// thread; on a hit the cached array goes straight to the callback without a service call.
        /// </summary>
        public static void ListResearchPlantsCrossesByNumberAsync(Guid idResearch, int number, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                // With number 3 the key is "ResearchPlantsCrosses.List.<research>.3"; the trailing
                // number segment keeps it apart from the per-phase key built in
                // ListResearchPlantsCrosses, which shares the prefix.
                String key = String.Format("ResearchPlantsCrosses.List.{0}.{1}", idResearch.ToString("N"), number);
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null) {
                    try {
                        Guid[] pURs = Global.CallAPI<Guid[]>((x) => { return x.ListResearchPlantsCrossesByNumber(idResearch, number); }, true);
                        // Tagged only with the research id, so one invalidation of the research
                        // clears the entries for every number at once.
                        Global.Cache.Add(key, pURs, idResearch.ToString("N"));
                        onResponse(pURs, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Pool-thread wrapper over ListResearchPlantsCrosses that also writes each returned cross
        /// under its "ResearchPlantCross.&lt;id&gt;" key before calling back.
        /// </summary>
        public static void ListResearchPlantsCrossesAsync(Guid idResearchPhase, Action<NoahWebService.ResearchPlantCross[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                try {
                    var items = ListResearchPlantsCrosses(idResearchPhase);
                    // The synchronous method seeds these item entries only on a list miss;
                    // repeating it here restores any item entry dropped by its own id tag while
                    // the list stayed cached, so LoadResearchPlantCross finds it without a service
                    // call.
                    if(items !=  null)
                        foreach (var item in items)
                            Global.Cache.Add("ResearchPlantCross." + item.Id.ToString("N"), item, item.Id.ToString("N"));
                    onResponse(items, null);
                }
                catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
            });
        }
        /// <summary>
        /// Returns the plant crosses of one phase, cached per phase; service faults are not caught
        /// here.
        /// </summary>
        public static NoahWebService.ResearchPlantCross[] ListResearchPlantsCrosses(Guid idResearchPhase)
        {
            String key = String.Format("ResearchPlantsCrosses.List.{0}", idResearchPhase.ToString("N"));
            NoahWebService.ResearchPlantCross[] values = Global.Cache[key] as NoahWebService.ResearchPlantCross[];
            if (values == null)
            {
                values = Global.CallAPI<NoahWebService.ResearchPlantCross[]>((x) => { return x.ListResearchPlantsCrosses(idResearchPhase); }, true);
                // Each cross goes under the same key LoadResearchPlantCross reads and with its id
                // as tag, so a later load of any of them is a cache hit.
                if (values != null)
                {
                    foreach (var item in values)
                        Global.Cache.Add("ResearchPlantCross." + item.Id.ToString("N"), item, item.Id.ToString("N"));
                }
                // The list is tagged with the phase id and "<phase>.PlantsCrossesChanged"; a null
                // reply skips the item loop but is still passed to the cache and returned.
                Global.Cache.Add(key, values, idResearchPhase.ToString("N"), idResearchPhase.ToString("N") + ".PlantsCrossesChanged");
            }
            return values;
        }
        /// <summary>
        /// Fruit ids of one research plant cross; the entry is tagged with the cross id, the same
        /// tag the cross's own entry carries, so invalidating the cross clears its fruit list too.
        /// </summary>
        public static Guid[] ListResearchPlantCrossFruits(Guid idResearchPlantCross)
        {
            String key = String.Format("ResearchPlantCrossFruit.List.{0}", idResearchPlantCross.ToString("N"));
            Guid[] values = Global.Cache[key] as Guid[];
            if (values == null)
            {
                values = Global.CallAPI<Guid[]>((x) => { return x.ListResearchPlantCrossFruits(idResearchPlantCross); }, true);
                Global.Cache.Add(key, values, idResearchPlantCross.ToString("N"));
            }
            return values;
        }
        /// <summary>
        /// Same load flow as LoadResearchPlantCross: an empty id gives null, the cache is read
        /// under a per-key lock, a failed or null call caches an empty TypeAbioticStress, and the
        /// final Id check turns that into null.
        /// </summary>
        public static NoahWebService.TypeAbioticStress LoadTypeAbioticStress(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeAbioticStress result = null;
            String key = "TypeAbioticStress." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypeAbioticStress;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypeAbioticStress>((x) => { return x.LoadTypeAbioticStress(id); }, true) ?? new NoahWebService.TypeAbioticStress();
                    }
                    catch { result = new NoahWebService.TypeAbioticStress(); }
                    // The tag is the requested id, so invalidating that id clears this entry,
                    // placeholder included.
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Synchronous list of abiotic stress type ids; it uses the same key and tag as
        /// ListTypeAbioticStressAsync, so either method fills the cache for the other.
        /// </summary>
        public static Guid[] ListTypeAbioticStress()
        {
            String key = "TypeAbioticStress.List";
            Guid[] values = Global.Cache[key] as Guid[];
            if (values == null)
            {
                // On either service fault the method returns null and stores nothing, so the next
                // call tries the service again; other exceptions propagate to the caller.
                try {
                    values = Global.CallAPI<Guid[]>((x) => { return x.ListTypesAbioticStresses(); }, true);
                    Global.Cache.Add(key, values, "TypeAbioticStress.ListChanged");
                } catch (FaultException<NoahWebService.AccessDeniedException>) { return null; }
                  catch (FaultException<NoahWebService.NoahException>) { return null; }
            }
            return values;
        }
        /// <summary>
        /// Async form of ListTypeAbioticStress: a hit goes straight to onResponse, a miss is
        /// fetched, cached and delivered, and a caught fault reaches the callback with null values.
        /// </summary>
        public static void ListTypeAbioticStressAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypeAbioticStress.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null) {
                    try {
                        values = Global.CallAPI<Guid[]>((x) => { return x.ListTypesAbioticStresses(); }, true);
                        Global.Cache.Add(key, values, "TypeAbioticStress.ListChanged");
                        onResponse(values, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Loads one bank account type with the shared flow: per-key lock, empty-object placeholder
        /// on a null reply or any exception, and null returned unless the cached Id matches.
        /// </summary>
        public static NoahWebService.TypeBankAccount LoadTypeBankAccount(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeBankAccount result = null;
            String key = "TypeBankAccount." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypeBankAccount;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypeBankAccount>((x) => { return x.LoadTypeBankAccount(id); }, true) ?? new NoahWebService.TypeBankAccount();
                    }
                    catch { result = new NoahWebService.TypeBankAccount(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Lists bank account type ids on a pool thread under one fixed key; raising
        /// "TypeBankAccount.ListChanged" drops it so the next call fetches again.
        /// </summary>
        public static void ListTypeBankAccountAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypeBankAccount.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null) {
                    try {
                        var result = Global.CallAPI<Guid[]>((x) => { return x.ListTypesBankAccount(); }, true);
                        Global.Cache.Add(key, result, "TypeBankAccount.ListChanged");
                        onResponse(result, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Client type loader following the shared flow; the entry is tagged with its id, so
        /// invalidating that id forces a fresh fetch on the next call.
        /// </summary>
        public static NoahWebService.TypeClient LoadTypeClient(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeClient  result = null;
            String key = "TypeClient." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypeClient;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypeClient>((x) => { return x.LoadTypeClient(id); }, true) ?? new NoahWebService.TypeClient();
                    }
                    catch { result = new NoahWebService.TypeClient(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Client type id list, same flow as ListTypeBankAccountAsync with the key
        /// "TypeClient.List" and the "TypeClient.ListChanged" tag.
        /// </summary>
        public static void ListTypeClientAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypeClient.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null)
                {
                    try
                    {
                        var result = Global.CallAPI<Guid[]>((x) => { return x.ListTypesClient(); }, true);
                        Global.Cache.Add(key, result, "TypeClient.ListChanged");
                        onResponse(result, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Collection type loader following the shared flow; a failed call leaves an empty
        /// TypeCollection cached, which is answered as null until its id tag is invalidated.
        /// </summary>
        public static NoahWebService.TypeCollection LoadTypeCollection(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeCollection result = null;
            String key = "TypeCollection." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypeCollection;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypeCollection>((x) => { return x.LoadTypeCollection(id); }, true) ?? new NoahWebService.TypeCollection();
                    }
                    catch { result = new NoahWebService.TypeCollection(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Collection type id list on a pool thread, cached under "TypeCollection.List" and dropped
        /// by its ListChanged tag; faults reach onResponse with null values.
        /// </summary>
        public static void ListTypesCollectionAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypeCollection.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null)
                {
                    try
                    {
                        var result = Global.CallAPI<Guid[]>((x) => { return x.ListTypesCollection(); }, true);
                        Global.Cache.Add(key, result, "TypeCollection.ListChanged");
                        onResponse(result, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Genus type loader following the shared flow of empty-id check, locked cache read,
        /// placeholder on failure and Id check on return.
        /// </summary>
        public static NoahWebService.TypeGenus LoadTypeGenus(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeGenus result = null;
            String key = "TypeGenus." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypeGenus;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypeGenus>((x) => { return x.LoadTypeGenus(id); }, true) ?? new NoahWebService.TypeGenus();
                    }
                    catch { result = new NoahWebService.TypeGenus(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Genus type id list on a pool thread; a hit answers from the cache, a miss is fetched,
        /// cached under the "TypeGenus.ListChanged" tag and then delivered.
        /// </summary>
        public static void ListTypeGenusAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypeGenus.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null)
                {
                    try
                    {
                        var result = Global.CallAPI<Guid[]>((x) => { return x.ListTypesGenus(); }, true);
                        Global.Cache.Add(key, result, "TypeGenus.ListChanged");
                        onResponse(result, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Packaging type loader following the shared flow; concurrent loads of the same id are
        /// serialized on the key's lock.
        /// </summary>
        public static NoahWebService.TypePackaging LoadTypePackaging(Guid id)
        {
            if (id == Guid.Empty) return null;
            NoahWebService.TypePackaging result = null;
            String key = "TypePackaging." + id.ToString("N");
            lock (Locker.Lock(key))
            {
                result = Global.Cache[key] as NoahWebService.TypePackaging;
                if (result == null)
                {
                    try
                    {
                        result = Global.CallAPI<NoahWebService.TypePackaging>((x) => { return x.LoadTypePackaging(id); }, true) ?? new NoahWebService.TypePackaging();
                    }
                    catch { result = new NoahWebService.TypePackaging(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return result.Id == id ? result : null;
        }
        /// <summary>
        /// Packaging type id list on a pool thread, with the same hit, miss and fault handling as
        /// the other type lists.
        /// </summary>
        public static void ListTypePackagingAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() =>
            {
                String key = "TypePackaging.List";
                Guid[] values = Global.Cache[key] as Guid[];
                if (values == null)
                {
                    try
                    {
                        var result = Global.CallAPI<Guid[]>((x) => { return x.ListTypesPackaging(); }, true);
                        Global.Cache.Add(key, result, "TypePackaging.ListChanged");
                        onResponse(result, null);
                    }
                    catch (FaultException<NoahWebService.AccessDeniedException> e) { onResponse(null, e); }
                    catch (FaultException<NoahWebService.NoahException> e) { onResponse(null, e); }
                }
                else onResponse(values, null);
            });
        }
        /// <summary>
        /// Provider type loader following the shared flow; the exception from a failed call is
        /// swallowed and replaced by an empty TypeProvider that is cached.
        /// </summary>
        public static NoahWebService.TypeProvider LoadTypeProvider(Guid id) {
            if (id == Guid.Empty) return null;
            NoahWebService.TypeProvider result = null;
            String key = "TypeProvider." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as NoahWebService.TypeProvider;
                if (result == null) {
                    try {
                        result = Global.CallAPI<NoahWebService.TypeProvider>((x) => { return x.LoadTypeProvider(id); }, true) ?? new NoahWebService.TypeProvider();
                    }
                    catch { result = new NoahWebService.TypeProvider(); }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            // The Id comparison keeps a cached placeholder from being returned as if it were the
            // requested provider type.
            return result.Id == id ? result : null;
        }
    }
}
