/*
 * Caches data definitions, their enum values, company data and data groups that are fetched
 * through Global.CallAPI, each under a string key in Global.Cache with an array of id strings
 * added alongside. Every method first checks its key, calls the service only on a miss, and then
 * stores the result, so repeated calls with the same arguments are served from the cache. Several
 * loaders hold a per-key lock from Locker.Lock so that concurrent callers for one key make a
 * single service call. Bulk loads return definitions, company data and groups together; these are
 * linked to each other by id and cached under the same keys the single-item loaders read.
 */
namespace Dornebex.Noah.Portable
{
    #region Use

    using System;
    using System.Collections.Concurrent;
    using System.Linq;

    using Dornebex.Noah.Portable.NoahWebService;
    using Dornebex.Noah.Portable.Tools;

    #endregion Use

    public static partial class CacheObject
    {
        #region Method

        public static DataDefinition LoadDataDefinition(Guid id)
        {
            // Guid.Empty is rejected before any cache or service access, so it never creates an
            // entry.
            if (id == Guid.Empty)
            {
                return null;
            }
            DataDefinition res = null;
            string key = "DataDefinition." + id.ToString("N");
            lock (CacheObject.Locker.Lock(key))
            {
                res = Global.Cache[key] as DataDefinition;
                if (res == null)
                {
                    // Access-denied and service faults are swallowed here, so the miss is cached
                    // like a null result and later calls do not retry the service.
                    try
                    {
                        res = Global.CallAPI((x) => x.LoadDataDefinition(id), true);
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException>)
                    {
                    }
                    catch (System.ServiceModel.FaultException<NoahException>)
                    {
                    }
                    if (res == null)
                    {
                        // A new empty definition is cached as a placeholder for ids the service
                        // could not supply.
                        res = new DataDefinition();
                    }
                    Global.Cache.Add(key, res, new[] { id.ToString("N") });
                }
            }
            // The result is returned only when its Id equals the requested id, so a cached
            // placeholder whose Id differs yields null on this and every later call.
            return res.Id == id == true ? res : null;
        }

        /// <summary>
        /// Returns one slot per input id, in input order, taking cached definitions first and
        /// fetching the rest in one batch call. With ignoreResult the method only warms the cache
        /// and returns null. The ids sequence is enumerated several times, so it must yield the
        /// same items each time. Service faults are not caught and propagate to the caller.
        /// </summary>
        public static DataDefinition[] LoadDataDefinitionMultiple(System.Collections.Generic.IEnumerable<Guid> ids, bool ignoreResult = false)
        {
            if (ids == null)
            {
                return null;
            }
            int count = ids.Count();
            DataDefinition[] datas = null;
            if (!ignoreResult)
            {
                datas = new DataDefinition[ids.Count()];
            }
            int index = 0;
            System.Collections.Generic.HashSet<Guid> needLoad = null;
            // Example: for ids [A, B, A] with only A cached, slots 0 and 2 get A, and needLoad
            // holds just B because the HashSet drops repeats.
            foreach (Guid id in ids)
            {
                DataDefinition data = Global.Cache[string.Format("DataDefinition.{0:N}", id)] as DataDefinition;
                if (data != null)
                {
                    if (!ignoreResult)
                    {
                        datas[index] = data;
                    }
                }
                else
                {
                    if (needLoad == null)
                    {
                        needLoad = new System.Collections.Generic.HashSet<Guid>();
                    }
                    needLoad.Add(id);
                }
                index++;
            }
            if (needLoad != null && needLoad.Count > 0)
            {
                // The batch result carries definitions, company data and data groups as three
                // parallel arrays that are linked by id below.
                Tuple<DataDefinition[], CompanyData[], DataGroup[]> ret = Global.CallAPI((x) => x.LoadDataDefinitionMultiple(needLoad.ToArray()), true);
                if (ret != null)
                {
                    foreach (DataDefinition dataDefinition in ret.Item1)
                    {
                        // When several company data entries match, only the first is attached to
                        // the definition.
                        dataDefinition.CompanyData = ret.Item2.Where((x) => x.IdDataDefinition == dataDefinition.Id).FirstOrDefault();
                        if (!ignoreResult)
                        {
                            // Fills every slot whose input id matches this definition, so the
                            // service's order and repeated ids do not matter; ids the service
                            // omits leave nulls at their positions.
                            int slot = 0;
                            foreach (Guid slotId in ids)
                            {
                                if (slotId == dataDefinition.Id && datas[slot] == null)
                                {
                                    datas[slot] = dataDefinition;
                                }
                                slot++;
                            }
                        }
                    }
                    // This linking runs after the definitions got their CompanyData, but the
                    // objects are shared, so definitions cached below already see the DataGroup.
                    foreach (CompanyData companyData in ret.Item2)
                    {
                        companyData.DataGroup = ret.Item3.Where((x) => x.Id == companyData.IdDataGroup).FirstOrDefault();
                    }
                    foreach (DataDefinition dataDefinition in ret.Item1)
                    {
                        Global.Cache.Add(string.Format("DataDefinition.{0:N}", dataDefinition.Id), dataDefinition, new[] { dataDefinition.Id.ToString("N") });
                    }
                    foreach (CompanyData companyData in ret.Item2)
                    {
                        // The key uses Global.Company.Id, whereas UpdateDataListGroupLoadedToCache
                        // builds the same key shape from companyData.IdCompany.
                        Global.Cache.Add(string.Format("CompanyData.{0:N}.{1:N}", companyData.IdDataDefinition, Global.Company.Id), companyData, new[] { companyData.IdDataDefinition.ToString("N") });
                    }
                    foreach (DataGroup dataGroup in ret.Item3)
                    {
                        // Every group is cached under the IncludeDisabled key, while the plain key
                        // that LoadDataGroup reads is written only for enabled groups.
                        Global.Cache.Add(string.Format("DataGroup.{0:N}IncludeDisabled", dataGroup.Id), dataGroup, new[] { dataGroup.Id.ToString("N") });
                        if (dataGroup.Enabled)
                        {
                            Global.Cache.Add(string.Format("DataGroup.{0:N}", dataGroup.Id), dataGroup, new[] { dataGroup.Id.ToString("N") });
                        }
                    }
                }
            }
            return datas;
        }


        /// <summary>
        /// Returns the ids of the definitions in one group. The key it reads is also filled by
        /// UpdateDataListGroupLoadedToCache, so a prior ListDataGroupLoaded call can satisfy it
        /// without a service call.
        /// </summary>
        public static Guid[] ListDataDefinition(Guid idDataGroup)
        {
            string key = "DataDefinition.List." + idDataGroup.ToString("N");
            Guid[] ret = Global.Cache[key] as Guid[];
            if (ret == null)
            {
                // There is no lock here, so concurrent misses can each call the service.
                try
                {
                    ret = Global.CallAPI((x) => x.ListDataDefinition(idDataGroup, false), true);
                    Global.Cache.Add(key, ret, new[] { idDataGroup.ToString("N") });
                    return ret;
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    return null;
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Runs ListDataDefinition on the thread pool and awaits onResponse with either the ids or
        /// the fault. Exceptions of other types propagate through the returned task and onResponse
        /// is not called for them.
        /// </summary>
        public static async System.Threading.Tasks.Task ListDataDefinitionAsync(Guid idDataGroup, Func<Guid[], Exception, System.Threading.Tasks.Task> onResponse)
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    Guid[] ret = CacheObject.ListDataDefinition(idDataGroup);
                    await onResponse.Invoke(ret, null);
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException> ade)
                {
                    await onResponse.Invoke(null, ade);
                }
                catch (System.ServiceModel.FaultException<NoahException> se)
                {
                    await onResponse.Invoke(null, se);
                }
            });
        }

        public static Guid[] ListDataDefinitionShowColumnInList(CompanyDataShowColumnInList listType, Guid[] idScope, ScopeType? scopeType, AccessionType[] accessionTypes)
        {
            // Null and empty arrays both map to NULL, so they share one entry. Id order in idScope
            // changes the key. Example: listType 2, no scopes, no scopeType and accession types
            // [1, 3] give DataDefinition.ListShowColumnInList.2.NULL.NULL.1,3.
            string key = string.Format("DataDefinition.ListShowColumnInList.{0}.{1}.{2}.{3}", (int)listType, idScope == null || idScope.Length == 0 ? "NULL" : string.Join(",", idScope), scopeType == null ? "NULL" : ((int)scopeType.Value).ToString(), accessionTypes == null || accessionTypes.Length == 0 ? "NULL" : string.Join(",", accessionTypes.Cast<int>()));
            Guid[] ret = Global.Cache[key] as Guid[];
            if (ret == null)
            {
                try
                {
                    ret = Global.CallAPI((x) => x.ListDataDefinitionShowColumnInList(listType, idScope, scopeType, accessionTypes), true);
                    // All entries of this method are added with the same fixed string instead of
                    // ids.
                    Global.Cache.Add(key, ret, new[] { "ListCharacteristicsShowColumnInList.Changed" });
                    return ret;
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    return null;
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }

        public static Dornebex.Noah.Portable.NoahWebService.DataEnumValue LoadDataEnumValue(Guid id)
        {
            if (id == Guid.Empty)
            {
                return null;
            }
            Dornebex.Noah.Portable.NoahWebService.DataEnumValue res = null;
            string key = "DataEnumValue." + id.ToString("N");
            // The per-key lock is held across the service call, so a second caller for the same id
            // waits and then reads the cached value.
            lock (CacheObject.Locker.Lock(key))
            {
                res = Global.Cache[key] as Dornebex.Noah.Portable.NoahWebService.DataEnumValue;
                if (res == null)
                {
                    try
                    {
                        res = Global.CallAPI((x) => x.LoadDataEnumValue(id), true);
                    }
                    catch
                    {
                        res = new Dornebex.Noah.Portable.NoahWebService.DataEnumValue();
                    }
                    if (res == null)
                    {
                        res = new Dornebex.Noah.Portable.NoahWebService.DataEnumValue();
                    }
                    // The entry is added with the owning definition's id string, which for a
                    // placeholder is whatever IdDataDefinition a new instance holds.
                    Global.Cache.Add(key, res, new[] { res.IdDataDefinition.ToString("N") });
                }
            }
            return res.Id == id == true ? res : null;
        }

        public static Dornebex.Noah.Portable.NoahWebService.DataEnumValue[] LoadDataEnumValues(Guid idDataDefiniton)
        {
            if (idDataDefiniton == Guid.Empty)
            {
                return null;
            }
            Dornebex.Noah.Portable.NoahWebService.DataEnumValue[] res = null;
            // The key prefix differs from ListDataEnumValue, so the full values and the id list
            // are cached separately.
            string key = "LoadDataEnumValues." + idDataDefiniton.ToString("N");
            lock (Locker.Lock(key))
            {
                res = Global.Cache[key] as Dornebex.Noah.Portable.NoahWebService.DataEnumValue[];
                if (res == null)
                {
                    try
                    {
                        res = Global.CallAPI((x) => x.LoadDataEnumValues(idDataDefiniton), true);
                    }
                    catch
                    {
                        res = new Dornebex.Noah.Portable.NoahWebService.DataEnumValue[0];
                    }
                    // The extra strings are the definition id plus each value id. Union removes
                    // duplicates, so a value whose id matches the definition adds nothing.
                    Global.Cache.Add(key, res, new[] { idDataDefiniton.ToString("N") }.Union(res.Select((x) => x.Id.ToString("N"))).ToArray());
                }
            }
            return res;
        }

        /// <summary>
        /// Queues the work on Global.ThreadPool and returns before it runs, so onResponse is called
        /// later on a pool thread.
        /// </summary>
        public static void ListDataEnumValueAsync(Guid idDataDefinition, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                try
                {
                    Guid[] ret = CacheObject.ListDataEnumValue(idDataDefinition);
                    onResponse(ret, null);
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException> ade)
                {
                    onResponse(null, ade);
                }
                catch (System.ServiceModel.FaultException<NoahException> se)
                {
                    onResponse(null, se);
                }
            });
        }

        public static Guid[] ListDataEnumValue(Guid idDataDefinition)
        {
            string key = "DataEnumValue.List." + idDataDefinition.ToString("N");
            Guid[] ret;
            // Unlike ListDataDefinition, this lookup holds the per-key lock, so concurrent misses
            // make a single service call.
            lock (CacheObject.Locker.Lock(key))
            {
                ret = Global.Cache[key] as Guid[];
                if (ret == null)
                {
                    try
                    {
                        ret = Global.CallAPI((x) => x.ListDataEnumValue(idDataDefinition), true);
                        Global.Cache.Add(key, ret, new[] { idDataDefinition.ToString("N") });
                        return ret;
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException>)
                    {
                        return null;
                    }
                    catch (System.ServiceModel.FaultException<NoahException>)
                    {
                        return null;
                    }
                }
                else
                {
                    return ret;
                }
            }
        }

        public static DataGroup LoadDataGroup(Guid idDataGroup)
        {
            if (idDataGroup == Guid.Empty)
            {
                return null;
            }
            DataGroup data = null;
            string key = "DataGroup." + idDataGroup.ToString("N");
            // Service faults are not caught here and propagate out, and the lock statement
            // releases the lock on the way.
            lock (CacheObject.Locker.Lock(key))
            {
                data = Global.Cache[key] as DataGroup;
                if (data == null)
                {
                    data = Global.CallAPI((x) =>
                    {
                        // The count returned through the out parameter is discarded.
                        int count;
                        return x.LoadDataGroup(out count, idDataGroup, false);
                    }, true);
                    // The entry is added without any id strings, unlike the other entries in this
                    // class.
                    Global.Cache.Add(key, data);
                }
            }
            // A null result from the service yields null here.
            return data == null || data.Id != idDataGroup ? null : data;
        }

        /// <summary>
        /// Runs ListDataGroup on the thread pool and awaits onResponse with either the ids or the
        /// fault.
        /// </summary>
        public static async System.Threading.Tasks.Task ListDataGroupAsync(Guid[] idScopes, ScopeType scopeType, AccessionType[] accessionTypes, Func<Guid[], Exception, System.Threading.Tasks.Task> onResponse)
        {
            await System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    Guid[] data = CacheObject.ListDataGroup(idScopes, scopeType, accessionTypes);
                    await onResponse(data, null);
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException> ade)
                {
                    await onResponse(null, ade);
                }
                catch (System.ServiceModel.FaultException<NoahException> se)
                {
                    await onResponse(null, se);
                }
            });
        }

        /// <summary>
        /// Derives the group ids from the definitions returned by ListDataGroupLoaded and caches
        /// them separately under their own key.
        /// </summary>
        public static Guid[] ListDataGroup(Guid[] idScopes, ScopeType scopeType, AccessionType[] accessionTypes)
        {
            // Null arrays become null arguments, which string.Format renders as empty text, so a
            // null array and an empty one share a key.
            string key = string.Format("DataGroup.List.{0}.{1}.{2}", idScopes == null ? null : string.Join("+", idScopes.Select((x) => x.ToString("N"))), (int)scopeType, accessionTypes == null ? null : string.Join("+", accessionTypes.Select((x) => ((int)x).ToString())));
            Guid[] ids = Global.Cache[key] as Guid[];
            if (ids == null)
            {
                DataDefinition[] data = CacheObject.ListDataGroupLoaded(idScopes, scopeType, accessionTypes);
                if (data != null)
                {
                    // Every definition must carry CompanyData with a DataGroup. Groups are ordered
                    // by Ordinal and then de-duplicated. Example: definitions in groups G2
                    // (ordinal 2), G1 (1) and G2 give [G1, G2].
                    ids = data.Select((x) => x.CompanyData.DataGroup).OrderBy((x) => x.Ordinal).Select((x) => x.Id).Distinct().ToArray();
                }
                Global.Cache.Add(key, ids, (idScopes ?? new Guid[0]).Select((x) => x.ToString("N")).ToArray());
            }
            return ids;
        }

        public static DataDefinition[] ListDataGroupLoaded(Guid[] idScopes, ScopeType scopeType, AccessionType[] accessionTypes)
        {
            // Unlike ListDataGroup, this key joins Guids in their default hyphenated form and enum
            // values by name, so the two methods never share keys.
            string key = string.Format("DataGroupLoaded.List.{0}.{1}.{2}", idScopes == null ? "NULL" : string.Join("+", idScopes), (int)scopeType, accessionTypes == null ? "NULL" : string.Join("+", accessionTypes));
            DataDefinition[] data = Global.Cache[key] as DataDefinition[];
            if (data == null)
            {
                // Service faults are not caught and propagate to the caller without caching
                // anything.
                Tuple<DataDefinition[], CompanyData[], DataGroup[]> ret = Global.CallAPI((x) => x.ListDataGroupLoaded(idScopes, scopeType, accessionTypes), true);
                if (ret != null)
                {
                    data = ret.Item1;
                    UpdateDataListGroupLoadedToCache(ret);
                }
                else
                {
                    // A null batch is cached as an empty array, so later calls return it without
                    // asking the service again.
                    data = new DataDefinition[0];
                }
                // Alongside the scope ids, every entry is added with the fixed string
                // DataGroup.All.
                Global.Cache.Add(key, data, (idScopes ?? new Guid[0]).Select((x) => x.ToString("N")).Union(new[] { "DataGroup.All" }).ToArray());
            }
            return data;
        }

        /// <summary>
        /// Unlike the other async wrappers, onResponse is a synchronous Action, so the task
        /// completes as soon as it returns.
        /// </summary>
        public static async System.Threading.Tasks.Task ListDataGroupLoadedAsync(Guid[] idScopes, ScopeType scopeType, AccessionType[] accessionTypes, Action<DataDefinition[], Exception> onResponse)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    DataDefinition[] data = CacheObject.ListDataGroupLoaded(idScopes, scopeType, accessionTypes);
                    onResponse.Invoke(data, null);
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException> ade)
                {
                    onResponse.Invoke(null, ade);
                }
                catch (System.ServiceModel.FaultException<NoahException> se)
                {
                    onResponse.Invoke(null, se);
                }
            });
        }

        /// <summary>
        /// Writes each part of a batch result under the keys the single-item loaders read, then
        /// links the objects and caches each group's definition id list.
        /// </summary>
        private static void UpdateDataListGroupLoadedToCache(Tuple<DataDefinition[], CompanyData[], DataGroup[]> data)
        {
            foreach (DataDefinition dataDefinition in data.Item1)
            {
                Global.Cache.Add("DataDefinition." + dataDefinition.Id.ToString("N"), dataDefinition, new[] { dataDefinition.Id.ToString("N") });
            }
            foreach (CompanyData companyData in data.Item2)
            {
                // Company data is stored under a key built from its own company id and added with
                // two strings: the definition id alone and the definition-plus-company pair.
                Global.Cache.Add("CompanyData." + companyData.IdDataDefinition.ToString("N") + "." + companyData.IdCompany.ToString("N"), companyData, new[] { companyData.IdDataDefinition.ToString("N") + "." + companyData.IdCompany.ToString("N"), companyData.IdDataDefinition.ToString("N") });
            }
            foreach (DataGroup dataGroup in data.Item3)
            {
                // Only the IncludeDisabled key is written here, whatever Enabled is, so
                // LoadDataGroup still calls the service for these groups.
                Global.Cache.Add("DataGroup." + dataGroup.Id.ToString("N") + "IncludeDisabled", dataGroup, new[] { dataGroup.Id.ToString("N") });
            }
            foreach (DataGroup dg in data.Item3)
            {
                // Linking is done per group, so company data whose group id matches no returned
                // group keeps its existing DataGroup.
                System.Collections.Generic.IEnumerable<CompanyData> cds = data.Item2.Where((x) => x.IdDataGroup == dg.Id);
                foreach (CompanyData cd in cds)
                {
                    cd.DataGroup = dg;
                    foreach (DataDefinition dataDefinition in data.Item1.Where((x) => x.Id == cd.IdDataDefinition))
                    {
                        dataDefinition.CompanyData = cd;
                    }
                }
                // Definitions are matched to the current group by reference. Example: with D1
                // linked through C1 to G1 and D2 through C2 to G2, the G1 pass caches [D1] and the
                // G2 pass caches [D2] under the keys ListDataDefinition reads.
                Global.Cache.Add("DataDefinition.List." + dg.Id.ToString("N"), data.Item1.Where((x) => x.CompanyData.DataGroup == dg).Select((x) => x.Id).ToArray(), new[] { dg.Id.ToString("N") });
            }
        }
        #endregion Method
    }
}
