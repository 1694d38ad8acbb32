/*
 * Serves accession data (records, pedigree info, origins, directories, business states, code
 * lookups) from Global.Cache and fetches a value through the web service only when its key is
 * missing. Each fetched value is stored with its key plus extra string keys such as the accession
 * id in "N" form, "Info.IdAccession.<id>" or a list-changed name. The single-item loaders take a
 * per-key lock from Locker.Lock, so concurrent callers asking for the same key wait for one fetch
 * instead of each calling the service. The batch loaders look up each id, send every miss in a
 * single call, then put the replies back at the requested positions. The two callback methods do
 * their work on Global.ThreadPool and report through onResponse.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Dornebex.Noah.Portable;
using UtilitiesLibrary.Data.SQLiteUtilities;
using System.Data;
using System.Data.SQLite;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using System.ServiceModel;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// Provides access to objects (Accessions, Pedigrees, etc) stored in memory cache. Loads object from the web service on demand (cache miss).
    /// </summary>
    public static partial class CacheObject
    {
        #region Fields

        static SQLiteConnector dbDataValues;

        #endregion

        #region Methods

        public static Tuple<Tuple<string, string>[], Guid>[] ListAccessionRelatedDirectories(Guid idAccession, bool includeEmptyDirectories, bool includeResearchPlants, bool includeResearchSelection, bool includeFromSameAccession, bool includeToSameAccession)
        {
            // Each flag becomes Y or N, so every flag combination has its own entry; for example,
            // all flags true except includeEmptyDirectories gives a key ending in ".N.Y.Y.Y.Y".
            string cacheKey = string.Format("ListAccessionRelatedDirectories.{0}.{1}.{2}.{3}.{4}.{5}",
                idAccession.ToString("N"),
                includeEmptyDirectories ? "Y" : "N",
                includeResearchPlants ? "Y" : "N",
                includeResearchSelection ? "Y" : "N",
                includeFromSameAccession ? "Y" : "N",
                includeToSameAccession ? "Y" : "N");
            Tuple<Tuple<string, string>[], Guid>[] ret = Global.Cache[cacheKey] as Tuple<Tuple<string, string>[], Guid>[];
            if (ret == null)
            {
                try
                {
                    ret = Global.CallAPI(x => x.ListAccessionRelatedDirectories(idAccession, includeEmptyDirectories, includeResearchPlants, includeResearchSelection, includeFromSameAccession, includeToSameAccession));
                    // A null reply is replaced by an empty array, so a non-null value is cached
                    // and the next lookup is a hit instead of another service call.
                    if (ret == null)
                    {
                        ret = new Tuple<Tuple<string, string>[], Guid>[0];
                    }

                    List<string> dependencies = new List<string>();


                    // The accession id is always a dependency; the research-plant key is added
                    // only when research plants were asked for.
                    dependencies.Add(idAccession.ToString("N"));

                    if (includeResearchPlants)
                    {
                        dependencies.Add(idAccession.ToString("N") + "_ResearchPlantDirectory");
                    }

                    Global.Cache.Add(cacheKey, ret, dependencies.ToArray());
                }
                catch (FaultException<AccessDeniedException> ex)
                {
                    // Access-denied and service faults give an empty array that is not cached, so
                    // a later call asks the service again; any other exception propagates to the
                    // caller.
                    ret = new Tuple<Tuple<string, string>[], Guid>[0];
                }
                catch (FaultException<NoahException> ex)
                {
                    ret = new Tuple<Tuple<string, string>[], Guid>[0];
                }
            }
            return ret;
        }

        public static string ListAccessionOriginsSorted(Guid idAccession)
        {
            bool loop;
            // The loop flag from this overload is ignored; only the list of origins is used here.
            AccessionOrigin[] list = ListAccessionOrigins(idAccession, out loop);
            if (list != null && list.Length > 0)
            {
                // Origin ids are sorted as 32-digit "N" strings and concatenated with no
                // separator, so two origins give a 64-character string that is the same whatever
                // order the service used; no origins gives an empty string.
                return string.Join(string.Empty, list.OrderBy(x => x.IdAccession.ToString("N")).Select(x => x.IdAccession.ToString("N")).ToList());
            }
            else
                return string.Empty;
        }

        public static void ListAccessionsOriginsSorted(Guid[] idsAccession, Action<Tuple<Guid, string>[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // The ids are joined in the order given, so the same set in a different order is
                // cached as a separate entry; a null array is keyed as "NULL".
                string cacheKey = string.Format("ListAccessionsCodeStartsWithAsync.List.{0}", idsAccession == null ? "NULL" : string.Join(",", idsAccession.Select(x => x.ToString("N"))));
                Tuple<Guid, string>[] ret = Global.Cache[cacheKey] as Tuple<Guid, string>[];
                if (ret == null)
                {
                    try
                    {

                        // The list from the service is cached and handed to onResponse unchanged,
                        // on the thread-pool thread, not the caller's thread.
                        Tuple<Guid, string>[] list = Global.CallAPI(x => x.ListAccessionsOriginsSorted(idsAccession));

                        List<string> dependencies = new List<string>();




                        // Tagged only with "Accessions.ListChanged", not with the individual
                        // accession ids.
                        dependencies.Add("Accessions.ListChanged");





                        Global.Cache.Add(cacheKey, list, dependencies.ToArray());
                        onResponse(list, null);

                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        // Only these two fault types reach onResponse with an error; nothing is
                        // cached for them, so the next request calls the service again.
                        onResponse(null, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse(null, ex);
                    }
                }
                else
                {
                    onResponse(ret, null);
                }
            });
        }

        public static void ListAccessionsCodeStartsWithAsync(Guid? idSpecies, Guid[] idsAreas, string startWith, Action<string[], int, Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // The key combines species ("NULL" when absent), area ids in given order ("NULL"
                // when the array is null) and the prefix text as typed.
                string cacheKey = string.Format("ListAccessionsCodeStartsWithAsync.List.{0}.{1}.{2}", idSpecies == null ? "NULL" : idSpecies.Value.ToString("N"), idsAreas == null ? "NULL" : string.Join(",", idsAreas.Select(x => x.ToString("N"))), startWith);
                Tuple<string[], int> ret = Global.Cache[cacheKey] as Tuple<string[], int>;
                if (ret == null)
                {
                    try
                    {
                        // The service returns the total count through an out parameter, which a
                        // lambda cannot pass straight to a caller, so it is copied into this
                        // captured local.
                        int totalItems = 0;
                        string[] list = Global.CallAPI(x =>
                            {
                                int count;
                                // The last argument, 200, is passed to the service unchanged; the
                                // returned array and the total count are separate values, so
                                // totalItems can be larger than list.Length.
                                string[] arr = x.ListAccessionsCodeStartsWith(out count, idSpecies, idsAreas, startWith, 200);
                                totalItems = count;
                                return arr;
                            });

                        List<string> dependencies = new List<string>();




                        dependencies.Add("Accessions.ListChanged");





                        // The codes and the total are cached together as one tuple, so a cache hit
                        // can answer onResponse with both.
                        Global.Cache.Add(cacheKey, new Tuple<string[], int>(list, totalItems), dependencies.ToArray());
                        onResponse(list, totalItems, null);

                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        // On a fault the callback gets a null list and a count of 0 along with the
                        // exception.
                        onResponse(null, 0, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse(null, 0, ex);
                    }
                }
                else
                {
                    onResponse(ret.Item1, ret.Item2, null);
                }
            });
        }

        public static int AccessionGetFilial(Guid id)
        {
            int? ret = null;

            // There is no separator before "Filial", so the key is "Accession.<32 hex
            // digits>Filial", which cannot equal the plain "Accession.<id>" record key.
            string cacheKey = "Accession." + id.ToString("N") + "Filial";
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as int?;
                if (ret == null)
                {
                    try
                    {
                        // The cast to int? makes CallAPI return a nullable, so the result can be
                        // stored and read back with the same as int? check used on the cache.
                        ret = Global.CallAPI(x => (int?)x.CalculateFilial(id));
                        Global.Cache.Add(cacheKey, ret, id.ToString("N"));
                    }
                    catch
                    {
                        // Any failure leaves nothing in the cache and makes the method return 1,
                        // so the service is retried on the next call.
                        ret = null;
                    }
                }
            }


            return ret ?? 1;
        }

        /// <summary>
        /// Get a accession from cache, on cache miss load the accession from the web service and add to cache 
        /// </summary>
        /// <param name="id">Id of the accession to look for</param>
        /// <returns>Accession object</returns>
        public static Accession LoadAccession(Guid id)
        {
            // Guid.Empty returns null at once, without locking or touching the cache.
            if (id == Guid.Empty)
                return null;


            Accession ret = null;
            string cacheKey = "Accession." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as Accession;
                if (ret == null)
                {
                    try
                    {
                        // A null reply or any exception gives a blank Accession, which is cached
                        // like a real one, so a missing or failing id is not requested again while
                        // the entry remains.
                        ret = Global.CallAPI(x => x.LoadAccession(id)) ?? new Accession();
                    }
                    catch
                    {
                        ret = new Accession();
                    }
                    Global.Cache.Add(cacheKey, ret, id.ToString("N"));
                }
            }


            // A blank placeholder whose Id does not equal the requested id becomes null here, so
            // callers never see the placeholder.
            return ret.Id == id ? ret : null;
        }

        /// <summary>
        /// Get a lite accession (its species and scope) from cache, on cache miss load it from the
        /// second service; a failed load gives null and is not cached.
        /// </summary>
        public static AccessionLite LoadAccessionLite(Guid id)
        {
            AccessionLite ret = null;
            string cacheKey = "AccessionLite." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as AccessionLite;
                if (ret == null)
                {
                    try
                    {
                        // A client is created for this one call and disposed by the using block
                        // even if the call throws.
                        using (var client = Global.CreateWebServiceClient())
                        {
                            ret = client.CacheLoadAccessionLite("CacheObject", id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.Log(ex);
                    }
                    if (ret != null)
                        Global.Cache.Add(cacheKey, ret, id.ToString("N"));
                }
            }
            return ret;
        }

        public static Accession[] LoadAccessions(Guid[] ids, Guid? cancelSignal)
        {
            if (ids == null || ids.Length == 0)
                return new Accession[0];

            // The result is parallel to ids; Guid.Empty entries and ids the service does not
            // return stay null.
            var ret = new Accession[ids.Length];
            Dictionary<Guid, List<int>> needToLoad = null;
            // Misses are grouped by id with every position they occupy; for ids [A, B, A] with A
            // uncached and B cached, needToLoad becomes {A: [0, 2]}, so A is fetched once and
            // filled into both slots.
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] == Guid.Empty)
                    continue;
                var cacheKey = string.Format("Accession.{0:N}", ids[i]);
                ret[i] = Global.Cache[cacheKey] as Accession;
                if (ret[i] == null)
                {
                    if (needToLoad == null)
                    {
                        needToLoad = new Dictionary<Guid, List<int>>();
                    }
                    List<int> refe = null;
                    if (needToLoad.ContainsKey(ids[i]))
                    {
                        refe = needToLoad[ids[i]];
                    }
                    else
                    {
                        refe = new List<int>();
                        needToLoad.Add(ids[i], refe);
                    }
                    refe.Add(i);
                }
            }

            if (needToLoad != null && needToLoad.Count > 0)
            {
                // This call has no try block, so service faults propagate to the caller and
                // nothing from this batch is cached.
                var ld = Global.CallAPI(x => x.LoadAccessions(needToLoad.Keys.Select(y => y).ToArray(), cancelSignal));
                for (int i = 0; i < ld.Length; i++)
                {
                    if (ld[i] != null)
                    {
                        // Each loaded accession is stored under three keys: by id, its code by id,
                        // and the record by code, which lets LoadAccessionByCode hit entries
                        // filled by this batch.
                        Global.Cache.Add("Accession." + ld[i].Id.ToString("N"), ld[i], ld[i].Id.ToString("N"));
                        Global.Cache.Add("Accession.Code." + ld[i].Id.ToString("N"), ld[i].Code, ld[i].Id.ToString("N"), ld[i].Code);
                        Global.Cache.Add("Accession." + ld[i].Code, ld[i], ld[i].Id.ToString("N"), ld[i].Code);

                        // Only replies whose id was requested are placed; each one fills every
                        // position recorded for it.
                        if (needToLoad.ContainsKey(ld[i].Id))
                        {
                            foreach (var pos in needToLoad[ld[i].Id])
                            {
                                ret[pos] = ld[i];
                            }
                        }
                    }
                }
            }
            return ret;
        }

        public static AccessionInfo LoadAccessionInfo(Guid idAccession)
        {
            if (idAccession == Guid.Empty)
                return null;


            AccessionInfo ret = null;
            // The key ends in ".NULL" to match the null second argument passed to the service.
            string cacheKey = string.Format("AccessionInfo.{0}.{1}", idAccession.ToString("N"), "NULL");
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as AccessionInfo;
                if (ret == null)
                {
                    try
                    {
                        ret = Global.CallAPI(x => x.LoadAccessionInfo(idAccession, null));
                    }
                    catch
                    {
                        // A failed load caches a blank AccessionInfo, which the id check below
                        // turns into null.
                        ret = new AccessionInfo();
                    }
                    // Besides the accession id, the entry carries "Info.IdAccession.<id>", the
                    // same extra key used by the pedigree-info and origins entries.
                    Global.Cache.Add(cacheKey, ret, idAccession.ToString("N"), "Info.IdAccession." + idAccession.ToString("N"));
                }
            }
            return ret.IdAccession == idAccession ? ret : null;
        }

        public static AccessionPedigreeInfo[] LoadAccessionPedigreeInfo(Guid[] ids, Guid? cancelSignal)
        {
            if (ids == null || ids.Length == 0)
                return new AccessionPedigreeInfo[0];

            var ret = new AccessionPedigreeInfo[ids.Length];
            List<Guid> needToLoad = null;
            for (int i = 0; i < ids.Length; i++)
            {
                // Shares its key format with the single-id LoadAccessionPedigreeInfo, so either
                // method can fill the cache for the other.
                var cacheKey = "AccessionPedigreeInfo." + ids[i].ToString("N");
                ret[i] = Global.Cache[cacheKey] as AccessionPedigreeInfo;
                if (ret[i] == null)
                {
                    if (needToLoad == null)
                    {
                        needToLoad = new List<Guid>();
                    }
                    needToLoad.Add(ids[i]);
                }
            }

            if (needToLoad != null && needToLoad.Count > 0)
            {
                try
                {
                    // Distinct removes repeated ids so each accession is requested once even if
                    // ids contains it several times.
                    var ld = Global.CallAPI(x => x.LoadAccessionPedigreeInfoMultiple(needToLoad.Distinct().Select(y => y).ToArray(), cancelSignal));
                    for (int i = 0; i < ld.Length; i++)
                    {
                        if (ld[i] != null)
                        {
                            Global.Cache.Add("AccessionPedigreeInfo." + ld[i].IdAccession.ToString("N"), ld[i], ld[i].IdAccession.ToString("N"), "Info.IdAccession." + ld[i].IdAccession.ToString("N"));

                            Global.FillArrayParallel(ret, ids, ld[i], x => x.IdAccession);
                        }
                    }
                }
                catch { }
            }
            return ret;
        }

        /// <summary>
        /// Asks the service to stop the LoadAccessionPedigreeInfo started with cancelSignal; what
        /// it already sent stays cached. A failure, or the server's refusal, is only logged.
        /// </summary>
        public static void CancelLoadAccessionPedigreeInfo(Guid cancelSignal)
        {
            try
            {
                // The lambda returns true only because CallAPI expects a function with a result;
                // exceptions other than FaultException are not caught here.
                Global.CallAPI(x => { x.CancelCommand(cancelSignal); return true; }, true);
            }
            catch (FaultException ex)
            {
                Global.Log(ex);
            }
        }

        public static AccessionPedigreeInfo LoadAccessionPedigreeInfo(Guid idAccession)
        {
            if (idAccession == Guid.Empty)
                return null;
            AccessionPedigreeInfo ret = null;

            // Uses the same key as the batch loader, so an entry cached by either is found here.
            string cacheKey = "AccessionPedigreeInfo." + idAccession.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as AccessionPedigreeInfo;
                if (ret == null)
                {
                    try
                    {
                        ret = Global.CallAPI(x => x.LoadAccessionPedigreeInfo(idAccession));
                    }
                    catch
                    {
                        // A failure caches a blank placeholder, which the id check on return turns
                        // into null.
                        ret = new AccessionPedigreeInfo();
                    }
                    Global.Cache.Add(cacheKey, ret, idAccession.ToString("N"), "Info.IdAccession." + idAccession.ToString("N"));
                }
            }
            return ret.IdAccession == idAccession ? ret : null;
        }


        public static Tuple<Guid, AccessionOrigin[]>[] LoadAccessionOriginsMultiple(Guid[] ids, Guid? cancelSignal)
        {
            if (ids == null || ids.Length == 0)
                return new Tuple<Guid, AccessionOrigin[]>[0];

            var ret = new Tuple<Guid, AccessionOrigin[]>[ids.Length];
            List<Guid> needToLoad = null;
            for (int i = 0; i < ids.Length; i++)
            {
                // Each tuple's first item is the accession id, which is how replies are matched
                // back to ids below.
                var cacheKey = string.Format("{0}{1}", "ListAccessionOrigins.", ids[i].ToString("N"));
                ret[i] = Global.Cache[cacheKey] as Tuple<Guid, AccessionOrigin[]>;
                if (ret[i] == null)
                {
                    if (needToLoad == null)
                    {
                        needToLoad = new List<Guid>();
                    }
                    needToLoad.Add(ids[i]);
                }
            }

            if (needToLoad != null && needToLoad.Count > 0)
            {
                try
                {
                    // Repeated ids are sent once; the cancelSignal is passed through so the
                    // service can stop this call.
                    var ld = Global.CallAPI(x => x.LoadAccessionOriginsMultiple(needToLoad.Distinct().Select(y => y).ToArray(), cancelSignal));
                    for (int i = 0; i < ld.Length; i++)
                    {
                        if (ld[i] != null)
                        {
                            Global.Cache.Add("ListAccessionOrigins." + ld[i].Item1.ToString("N"), ld[i], ld[i].Item1.ToString("N"), "Info.IdAccession." + ld[i].Item1.ToString("N"));

                            Global.FillArrayParallel(ret, ids, ld[i], x => x.Item1);
                        }
                    }
                }
                catch { }
            }
            return ret;
        }

        public static Accession LoadAccessionByCode(string code)
        {
            Accession ret = null;

            // Code keys share the "Accession." prefix with id keys; code must not be null, since
            // ToString on it would throw here.
            string cacheKey = "Accession." + code.ToString();
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as Accession;
                if (ret == null)
                {
                    try
                    {
                        ret = Global.CallAPI(x => x.LoadAccessionByCode(code));
                        if (ret != null)
                        {
                            // Also tagged with the accession id, and nothing is cached when the
                            // service returns null or fails, so unknown codes are asked for again
                            // on each call.
                            Global.Cache.Add(cacheKey, ret, ret.Id.ToString("N"), code.ToString());
                            return ret;
                        }
                    }
                    catch { }
                }

            }




            return ret;
        }

        public static Pedigree LoadPedigree(Guid id)
        {
            Pedigree ret = null;


            string cacheKey = "Pedigree." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                ret = Global.Cache[cacheKey] as Pedigree;
                if (ret == null)
                {
                    try
                    {
                        // The pedigree is cached under its own id key, but the return check
                        // compares its IdAccession with that id; a null reply or failure becomes a
                        // cached blank Pedigree that returns null.
                        ret = Global.CallAPI(x => x.LoadPedigree(id)) ?? new Pedigree();
                    }
                    catch
                    {
                        ret = new Pedigree();
                    }
                    Global.Cache.Add(cacheKey, ret, id.ToString("N"));
                }

            }



            return ret.IdAccession == id ? ret : null;
        }

        public static Guid[] ListAccessionBusinessStates(Guid idAccession)
        {
            string cacheKey = "AccessionBusinessStates.List." + idAccession.ToString("N");
            // These list lookups take no lock, so two concurrent misses can both call the service;
            // the later Add simply stores its own reply.
            Guid[] ret = Global.Cache[cacheKey] as Guid[];
            if (ret == null)
            {
                try
                {
                    ret = Global.CallAPI(x => x.ListAccessionBusinessStates(idAccession));


                    // The entry's extra key is "AccessionBusinessStates.ListChanged.<id>".
                    Global.Cache.Add(cacheKey, ret, "AccessionBusinessStates.ListChanged." + idAccession.ToString("N"));
                    return ret;
                }
                catch (FaultException<AccessDeniedException> ex)
                {
                    // A fault returns null and caches nothing, so a null result means the lookup
                    // failed or was refused, not that the list is empty.
                    return null;
                }
                catch (FaultException<NoahException> ex)
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }

        public static Guid[] ListAccessionBusinessStateTargets(Guid idBusinessState)
        {
            string cacheKey = "AccessionBusinessStateTargets.List." + idBusinessState.ToString("N");
            Guid[] ret = Global.Cache[cacheKey] as Guid[];
            if (ret == null)
            {
                try
                {
                    ret = Global.CallAPI(x => x.ListAccessionBusinessStateTargets(idBusinessState));


                    // Tagged with "AccessionBusinessStateTargets.ListChanged.<id>" for the
                    // business state, not for an accession.
                    Global.Cache.Add(cacheKey, ret, "AccessionBusinessStateTargets.ListChanged." + idBusinessState.ToString("N"));
                    return ret;
                }
                catch (FaultException<AccessDeniedException> ex)
                {
                    return null;
                }
                catch (FaultException<NoahException> ex)
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }

        public static Guid[] ListAccessionEntries(Guid idAccession)
        {
            string cacheKey = "ListAccessionEntries." + idAccession.ToString("N");
            Guid[] ret = Global.Cache[cacheKey] as Guid[];
            if (ret == null)
            {
                try
                {
                    ret = Global.CallAPI(x => x.ListAccessionEntries(idAccession));


                    // Here the extra key is identical to the cache key itself.
                    Global.Cache.Add(cacheKey, ret, "ListAccessionEntries." + idAccession.ToString("N"));
                    return ret;
                }
                catch (FaultException<AccessDeniedException> ex)
                {
                    // Faults give null and are not cached; other exceptions propagate to the
                    // caller.
                    return null;
                }
                catch (FaultException<NoahException> ex)
                {
                    return null;
                }
            }
            else
            {
                return ret;
            }
        }
        #endregion
    }
}
