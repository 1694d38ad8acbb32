/*
 * Static cache-aside loaders for accession origins and relatives, characterization groups,
 * characteristic summaries, characterization data values and areas. Each method builds a string
 * key and looks it up in Global.Cache. Only on a miss does it call the web service through
 * Global.CallAPI, then it stores the result tagged with a set of id strings, mostly the ids in the
 * request and in the answer. Single-item loaders hold Locker.Lock on their key around the
 * check-and-load, so concurrent callers for the same key wait instead of calling twice. The batch
 * loaders read the cache per id and fetch only the misses in one call, and several methods share
 * key formats, so an entry written by one is read by another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable
{
    public static partial class CacheObject
    {
        /// <summary>
        /// Returns the accession's origins. Unless includeParentals is true, single-count female or
        /// male origins that match the accession's own pedigree parents are dropped.
        /// userAcessDeniedException is set only when the service refuses access; then an empty
        /// array is returned and cached. A NoahException fault returns null without caching, so the
        /// next call retries.
        /// </summary>
        public static AccessionOrigin[] ListAccessionOrigins(Guid idAccession, out bool userAcessDeniedException, bool includeParentals = false)
        {
            userAcessDeniedException = false;
            // includeParentals is part of the key because the two modes cache different filtered
            // lists for the same accession.
            string cacheKey = $"ListAccessionOrigins.{idAccession.ToString("N")}.{includeParentals.ToString()}";

            lock (Locker.Lock(cacheKey))
            {
                // The null test treats a cached empty array as a hit, so an accession with no
                // origins, or one cached after access denial, is not asked again.
                AccessionOrigin[] origins = Global.Cache[cacheKey] as AccessionOrigin[];
                if (origins == null)
                {
                    try
                    {
                        // A null answer becomes an empty array, so the later Union and cache call
                        // always have an array to work on.
                        origins = Global.CallAPI(x => x.ListAccessionOrigins(idAccession)) ?? new AccessionOrigin[0];

                        if (origins != null && origins.Length > 0)
                        {
                            var originToRemove = new List<AccessionOrigin>();

                            // Set on the first element before filtering, so it reflects the count
                            // the service returned, not the count kept.
                            origins[0].IsOnlyOneOrigin = origins.Length == 1;

                            // Loaded once per miss and compared with each origin below; the ?.
                            // checks mean a null pedigree keeps every origin.
                            var pedigreeInfo = LoadAccessionPedigreeInfo(idAccession);

                            foreach (AccessionOrigin origin in origins)
                            {
                                if (includeParentals)
                                {
                                    originToRemove.Add(origin);
                                }
                                else
                                {
                                    // Example: with includeParentals false, an origin with Count
                                    // 1, Branch Female and IdAccession equal to the pedigree's
                                    // female accession is skipped, while the same origin with
                                    // Count 2 is kept.
                                    if (origin.Count == 1 && origin.Branch == AccessionOriginBranch.Female && pedigreeInfo?.IdAccessionFemale == origin.IdAccession)
                                    {
                                        continue;
                                    }
                                    else if (origin.Count == 1 && origin.Branch == AccessionOriginBranch.Male && pedigreeInfo?.IdAccessionMale == origin.IdAccession)
                                    {
                                        continue;
                                    }

                                    originToRemove.Add(origin);
                                }
                            }

                            origins = originToRemove.ToArray();
                        }

                        // The entry is tagged with the accession id and the id of every kept
                        // origin.
                        Global.Cache.Add(cacheKey, origins, new string[] { idAccession.ToString("N") }.Union(origins.Select(x => x.IdAccession.ToString("N"))).ToArray());
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException>)
                    {
                        origins = new AccessionOrigin[0];
                        userAcessDeniedException = true;
                        Global.Cache.Add(cacheKey, origins, idAccession.ToString("N"));
                    }
                    catch (System.ServiceModel.FaultException<NoahException>)
                    {
                        // Leaves the lock without touching the cache or the out flag, which stays
                        // false.
                        return null;
                    }
                }

                return origins;
            }

        }

        /// <summary>
        /// Returns only the idAccession, not all the references
        /// </summary>
        public static Guid[] ListAccessionChildren(Guid idAccession, bool getCodes, out string[] codes)
        {
            // Unlike ListAccessionOrigins, this check runs without a lock, so two concurrent
            // misses can both call the service.
            String cacheKey = $"AccessionChildren.List.{idAccession.ToString("N")}.{getCodes}";

            Tuple<Guid[], string[]> values = Global.Cache[cacheKey] as Tuple<Guid[], string[]>;

            if (values == null)
            {
                try
                {
                    string[] codesLocal = null;
                    // The lambda copies the service call's out value into codesLocal, because an
                    // out argument cannot be handed back through the expression passed to CallAPI.
                    Guid[] ids = Global.CallAPI((x) =>
                    {
                        var result = x.ListAccessionChildren(out string[] y, idAccession, getCodes);
                        codesLocal = y;
                        return result;
                    });                    

                    codes = codesLocal;

                    if (ids == null)
                    {
                        ids = new Guid[0];
                    }

                    // Tags the entry with each child id plus the parent id.
                    var listIdsStrings = ids.Select(x => x.ToString("N")).ToList();
                    listIdsStrings.Add(idAccession.ToString("N"));

                    // The codes are cached together with the ids in one tuple, so both come back
                    // from a single hit. getCodes in the key keeps the with-codes and
                    // without-codes answers apart.
                    values = new Tuple<Guid[], string[]>(ids, codes);
                    Global.Cache.Add(cacheKey, values, listIdsStrings.ToArray());
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    // On either fault a tuple of nulls is returned but not cached, so the result
                    // and codes are both null and the next call retries.
                    values = new Tuple<Guid[], string[]>(null, null);
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    values = new Tuple<Guid[], string[]>(null, null);
                }
            }

            codes = values.Item2;
            return values.Item1;
        }

        /// <summary>
        /// Returns only the idAccession, not all the references
        /// </summary>
        public static Guid[] ListAccessionAncestorsCrosses(Guid idAccession)
        {
            String cacheKey = $"AccessionAncestorsCrosses.List.{idAccession.ToString("N")}";

            // A cached empty array counts as a hit because only null triggers the service call.
            Guid[] ids = Global.Cache[cacheKey] as Guid[];

            if (ids == null)
            {
                try
                {

                    ids = Global.CallAPI(x => x.ListAccessionAncestorsCrosses(idAccession));

                    if (ids == null)
                    {
                        ids = new Guid[0];
                    }

                    var listIdsStrings = ids.Select(x => x.ToString("N")).ToList();
                    listIdsStrings.Add(idAccession.ToString("N"));

                    // Tagged with every returned ancestor id and the requested id.
                    Global.Cache.Add(cacheKey, ids, listIdsStrings.ToArray());
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    // Faults yield an empty array that is not cached, so callers cannot tell a
                    // failure from an accession with no ancestors crosses.
                    ids = new Guid[0];
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    ids = new Guid[0];
                }
            }

            return ids;
        }

        /// <summary>
        /// Returns null for Guid.Empty, and otherwise null unless the loaded group's Id equals id.
        /// </summary>
        public static CharacterizationGroup LoadCharacterizationGroup(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            CharacterizationGroup characterizationGroup = null;
            var cacheKey = "CharacterizationGroups." + id.ToString("N");

            lock (Locker.Lock(cacheKey))
            {
                characterizationGroup = Global.Cache[cacheKey] as CharacterizationGroup;
                if (characterizationGroup == null)
                {
                    try
                    {
                        // Any exception, or a null answer below, is replaced by a new
                        // CharacterizationGroup that is still cached. Repeated lookups of a
                        // missing or failing id therefore stay in the cache rather than calling
                        // the service again.
                        characterizationGroup = Global.CallAPI(x => x.LoadCharacterizationGroup(id));
                    }
                    catch { characterizationGroup = new CharacterizationGroup(); }
                    if (characterizationGroup == null)
                    {
                        characterizationGroup = new CharacterizationGroup();
                    }
                    Global.Cache.Add(cacheKey, characterizationGroup, id.ToString("N"));
                }
            }

            // A cached placeholder ends here as null whenever its Id is not the requested id.
            return characterizationGroup.Id != id ? null : characterizationGroup;
        }

        /// <summary>
        /// Returns an array aligned with ids: slot i holds the group for ids[i] from the cache or
        /// the batch call, or null when neither had it. Null ids gives null.
        /// </summary>
        public static CharacterizationGroup[] LoadCharacterizationGroups(Guid[] ids, Guid? idCancelSignal)
        {
            if (ids is null)
                return null;

            var values = new CharacterizationGroup[ids.Length];
            // Created only on the first miss, so a fully cached request allocates no list and
            // makes no call.
            List<Guid> toLoad = null;
            for (int i = 0; i < ids.Length; i++)
            {
                var cacheKey = "CharacterizationGroups." + ids[i].ToString("N");
                CharacterizationGroup r = Global.Cache[cacheKey] as CharacterizationGroup;
                if (r != null)
                {
                    values[i] = r;
                }
                else
                {
                    if (toLoad == null)
                    {
                        toLoad = new List<Guid>();
                    }

                    toLoad.Add(ids[i]);
                }
            }

            if (toLoad != null && toLoad.Count > 0)
            {
                try
                {
                    // One batch call covers all misses; idCancelSignal is passed through to the
                    // service unchanged.
                    var resultArray = Global.CallAPI(x => x.LoadCharacterizationGroups(toLoad.ToArray(), idCancelSignal));
                    if (resultArray != null)
                    {
                        foreach (var result in resultArray)
                        {
                            if (result != null)
                            {
                                var cacheKey = "CharacterizationGroups." + result.Id.ToString("N");
                                // Uses the same key format as LoadCharacterizationGroup, so later
                                // single lookups hit these entries. Unlike the single loader,
                                // misses are not cached as placeholders.
                                Global.Cache.Add(cacheKey, result, result.Id.ToString("N"));

                                // The result is placed into values by matching its Id against ids
                                // through Global.FillArrayParallel, not by its position in
                                // resultArray.
                                Global.FillArrayParallel(values, ids, result, e => e.Id);
                            }
                        }
                    }
                }
                catch { }
            }

            // Any failure of the batch call is swallowed, leaving the missing slots null.
            return values;
        }

        /// <summary>
        /// Loads the group of one type for a characterization; Guid.Empty or
        /// CharacterizationGroupType.Unknown returns null without a call.
        /// </summary>
        public static CharacterizationGroup LoadCharacterizationGroupByType(Guid idCharacterization, CharacterizationGroupType type)
        {
            if (idCharacterization == Guid.Empty || type == CharacterizationGroupType.Unknown)
                return null;

            CharacterizationGroup characterizationGroup = null;
            // Keyed by characterization id and type name, which is a different key from the by-id
            // entries.
            var cacheKey = $"CharacterizationGroups.{idCharacterization.ToString("N")}.{type.ToString()}";

            lock (Locker.Lock(cacheKey))
            {
                characterizationGroup = Global.Cache[cacheKey] as CharacterizationGroup;
                if (characterizationGroup == null)
                {
                    try
                    {
                        characterizationGroup = Global.CallAPI(x => x.LoadCharacterizationGroupByType(idCharacterization, type));
                    }
                    catch { characterizationGroup = null; }
                    if (characterizationGroup == null)
                    {
                        characterizationGroup = new CharacterizationGroup();
                    }
                    // The result is stored twice, under the by-type key and under the by-id key
                    // that LoadCharacterizationGroup reads, both tagged with the group's own Id.
                    Global.Cache.Add(cacheKey, characterizationGroup, characterizationGroup.Id.ToString("N"));
                    Global.Cache.Add("CharacterizationGroups." + characterizationGroup.Id.ToString("N"), characterizationGroup, characterizationGroup.Id.ToString("N"));
                }
            }

            // A group whose Id is Guid.Empty is returned as null. The placeholder stored above
            // after a failure or null answer is cached either way.
            return characterizationGroup?.Id == Guid.Empty ? null : characterizationGroup;
        }

        /// <summary>
        /// Batch form that returns an array aligned with idCharacterization, or null for a null or
        /// empty array or the Unknown type.
        /// </summary>
        public static CharacterizationGroup[] LoadCharacterizationGroupByType(Guid[] idCharacterization, CharacterizationGroupType type)
        {
            if (idCharacterization == null || idCharacterization.Length == 0 || type == CharacterizationGroupType.Unknown)
                return null;

            var values = new CharacterizationGroup[idCharacterization.Length];
            var toask = new List<Guid>();
            for (int i = 0; i < idCharacterization.Length; i++)
            {
                // Same key format as the single by-type loader, so the two overloads share
                // entries.
                var cacheKey = $"CharacterizationGroups.{idCharacterization[i].ToString("N")}.{type.ToString()}";
                CharacterizationGroup characterizationGroup = Global.Cache[cacheKey] as CharacterizationGroup;
                if (characterizationGroup != null)
                {
                    values[i] = characterizationGroup;
                }
                else
                {
                    toask.Add(idCharacterization[i]);
                }
            }

            if (toask != null && toask.Count > 0)
            {
                try
                {
                    // Only the cache misses go to the service, in one call.
                    var resultArray = Global.CallAPI(x =>
                           x.LoadCharacterizationsGroupByType(toask.ToArray(), type)
                           );

                    if (resultArray != null)
                    {
                        for (int i = 0; i < resultArray.Length; i++)
                        {
                            if (resultArray[i] != null)
                            {
                                // Answers are matched back by IdCharacterization, not by position.
                                // Array.IndexOf finds the first matching slot, so if an id appears
                                // twice only the first slot with that id is filled from this
                                // answer.
                                var index = Array.IndexOf(idCharacterization, resultArray[i].IdCharacterization);
                                if (index >= 0)
                                {
                                    var characterizationGroup = resultArray[i];
                                    var cacheKey = $"CharacterizationGroups.{characterizationGroup.IdCharacterization.ToString("N")}.{type.ToString()}";
                                    // Cached under both the by-type key and the by-id key, as in
                                    // the single overload. Ids with no answer are not cached and
                                    // their slots stay null.
                                    Global.Cache.Add(cacheKey, characterizationGroup, characterizationGroup.Id.ToString("N"));
                                    Global.Cache.Add("CharacterizationGroups." + characterizationGroup.Id.ToString("N"), characterizationGroup, characterizationGroup.Id.ToString("N"));
                                    values[index] = characterizationGroup;
                                }
                            }
                        }
                    }
                }
                catch { }
            }

            // Errors in the batch call are swallowed, so failed slots stay null.
            return values;
        }

        /// <summary>
        /// Return the guids of the charactGroups that belongs to this characterization
        /// </summary>
        public static Guid[] ListCharacterizationGroups(Guid idCharacterization)
        {
            // The "CharacterizationGroups.List." prefix keeps this list apart from the per-group
            // "CharacterizationGroups." entries.
            var cacheKey = "CharacterizationGroups.List." + idCharacterization.ToString("N");
            Guid[] values = Global.Cache[cacheKey] as Guid[];

            if (values == null)
            {
                try
                {
                    values = Global.CallAPI(x => x.ListCharacterizationGroups(idCharacterization));
                    // Besides the characterization id, the entry is tagged with a separate
                    // "ListChanged" key for this characterization.
                    Global.Cache.Add(cacheKey, values, "CharacterizationGroups.ListChanged." + idCharacterization.ToString("N"), idCharacterization.ToString("N"));
                    return values;
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    // Both faults return null without caching, so the next call retries.
                    return null;
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    return null;
                }
            }

            return values;
        }

        /// <summary>
        /// Runs ListCharacterizationGroups on Global.ThreadPool and passes its result, possibly
        /// null, to onResponse from that queued work item.
        /// </summary>
        public static void ListCharacterizationGroupsAsync(Guid idCharacterization, Action<Guid[]> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                onResponse(ListCharacterizationGroups(idCharacterization));
            });
        }

        /// <summary>
        /// Returns null for Guid.Empty. On a miss under the key lock it calls the service and
        /// caches the answer tagged with the group id. Service exceptions are not caught here and
        /// reach the caller.
        /// </summary>
        public static CharacterizationDataValue[] ListCharacteristicsSummary(Guid idCharacterizationGroup)
        {
            if (idCharacterizationGroup == Guid.Empty)
                return null;

            CharacterizationDataValue[] values = null;
            var cacheKey = string.Format("ListCharacteristicsSummary.{0:N}", idCharacterizationGroup);

            lock (Locker.Lock(cacheKey))
            {
                values = Global.Cache[cacheKey] as CharacterizationDataValue[];

                if (values == null)
                {
                    values = Global.CallAPI(x => x.ListCharacteristicsSummary(idCharacterizationGroup));
                    Global.Cache.Add(cacheKey, values, idCharacterizationGroup.ToString("N"));
                }
            }

            return values;
        }

        public static CharacterizationDataValue[][] ListCharacteristicsSummary(Guid[] idCharacterizationGroups, Guid? idCancelSignal)
        {
            Dictionary<Guid, int> dictionaryIndexsToAsk = null;
            // The result is aligned with idCharacterizationGroups, with cached rows copied
            // straight into their slots.
            var values = new CharacterizationDataValue[idCharacterizationGroups.Length][];

            for (int i = 0; i < idCharacterizationGroups.Length; i++)
            {
                var idCharacterizationGroup = idCharacterizationGroups[i];
                CharacterizationDataValue[] value = Global.Cache[string.Format("ListCharacteristicsSummary.{0:N}", idCharacterizationGroup)] as CharacterizationDataValue[];
                if (value != null)
                {
                    values[i] = value;
                }
                else
                {
                    if (dictionaryIndexsToAsk == null)
                    {
                        dictionaryIndexsToAsk = new Dictionary<Guid, int>();
                    }

                    // Maps each missing id to its slot; the ids must be distinct, because
                    // Dictionary.Add throws on a repeated key.
                    dictionaryIndexsToAsk.Add(idCharacterizationGroup, i);
                }
            }

            if (dictionaryIndexsToAsk != null && dictionaryIndexsToAsk.Count > 0)
            {
                var toLoad = dictionaryIndexsToAsk.Keys.ToArray();
                // Service exceptions are not caught in this overload, unlike
                // LoadCharacterizationGroups.
                var resultArray = Global.CallAPI(x => x.ListCharacteristicsSummaryMultiple(toLoad, idCancelSignal));

                if (resultArray != null)
                {
                    for (int i = 0; i < resultArray.Length; i++)
                    {
                        // Answers are matched by position: resultArray[i] belongs to toLoad[i],
                        // the ith key taken from the dictionary.
                        var idCharacterizationGroup = toLoad[i];
                        var result = resultArray[i];

                        if (result != null)
                        {
                            var index = dictionaryIndexsToAsk[idCharacterizationGroup];
                            // Copies the result into an array and caches it under the same key
                            // format as the single overload. Slots with a null answer stay null
                            // and uncached.
                            values[index] = result.ToArray();
                            Global.Cache.Add(string.Format("ListCharacteristicsSummary.{0:N}", idCharacterizationGroup), values[index], idCharacterizationGroup.ToString("N"));
                        }
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// Single-group wrapper around LoadCharacterizationDataValuesMultiple with no cancel
        /// signal. It returns the first row, or null when the batch returns null or no rows.
        /// </summary>
        public static CharacterizationDataValue[] LoadCharacterizationDataValues(Guid idCharacterizationGroup, Guid[] idDataDefinition, DateTime? date = null, bool includePrevious = false, bool loadHistory = false)
        {
            var list = LoadCharacterizationDataValuesMultiple(new Guid[] { idCharacterizationGroup }, idDataDefinition, date, null, includePrevious, loadHistory);
            if (list is null || list.Length == 0)
                return null;
            return list[0];
        }

        /// <summary>
        /// Returns one row per group, each row holding one value per idDataDefinition entry, with
        /// missing values filled by new placeholders. An empty group array, or a non-null but empty
        /// definition array, returns an array of null rows sized to the groups without a call.
        /// </summary>
        public static CharacterizationDataValue[][] LoadCharacterizationDataValuesMultiple(Guid[] idCharacterizationGroups, Guid[] idDataDefinition, DateTime? date = null, Guid? cancelSignal = null, bool includePrevious = false, bool loadHistory = false)
        {
            if (idCharacterizationGroups.Length == 0 || (idDataDefinition != null && idDataDefinition.Length == 0))
                return new CharacterizationDataValue[idCharacterizationGroups.Length][];

            if (!date.HasValue)
                date = DateTime.SpecifyKind(DateTime.Now.Date, DateTimeKind.Utc);

            CharacterizationDataValue[][] values = null;
            // The parameters are joined and hashed to a SHA-1 hex string, so the key length stays
            // fixed however many ids are requested. Every parameter except the cancel signal is
            // part of it.
            var cacheKey = UtilitiesLibrary.Data.Cryptography.ToHexSHA1(string.Format("LoadCharacterizationDataValuesMultiple.{0}.{1}.{2}.{3}.{4}",
                string.Join(",", idCharacterizationGroups.Select(x => x.ToString("N"))),
                string.Join(",", (idDataDefinition ?? new Guid[] { Guid.Empty }).Select(x => x.ToString("N"))),
                date.HasValue ? date.Value.Ticks.ToString() : "NULL",
                includePrevious ? "Y" : "N",
                loadHistory ? "Y" : "N"
                ));

            lock (Locker.Lock(cacheKey))
            {
                values = Global.Cache[cacheKey] as CharacterizationDataValue[][];

                if (values == null)
                {
                    // After a failed call the placeholders below are returned but not cached, so
                    // the next load asks the service again.
                    bool failed = false;
                    try
                    {
                        values = Global.CallAPI(x => x.LoadCharacterizationDataValuesMultiple(idCharacterizationGroups, idDataDefinition, date, cancelSignal, includePrevious, loadHistory));
                    }
                    catch { failed = true; }

                    if (values == null)
                    {
                        // A null answer, with or without a failure, becomes one null row per group
                        // before filling.
                        values = new CharacterizationDataValue[idCharacterizationGroups.Length][];
                    }

                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] == null)
                        {
                            // Without idDataDefinition a missing row becomes an empty array, and
                            // the inner fill below is skipped.
                            values[i] = new CharacterizationDataValue[idDataDefinition?.Length ?? 0];
                        }

                        if (idDataDefinition != null)
                        {
                            for (int j = 0; j < values[i].Length; j++)
                            {
                                if (values[i][j] == null)
                                {
                                    // Example: for 2 groups and 3 definitions with a null answer,
                                    // each of the 6 cells becomes a new value with a fresh Id,
                                    // IsNew true, and the group and definition ids of its row and
                                    // column.
                                    values[i][j] = new CharacterizationDataValue
                                    {
                                        Id = Guid.NewGuid(),
                                        IsNew = true,
                                        IdCharacterizationGroup = idCharacterizationGroups[i],
                                        IdDataDefinition = idDataDefinition[j]
                                    };
                                }
                            }
                        }
                    }


                    // A null service answer without an exception is not a failure, so its
                    // all-placeholder result is cached.
                    if (values != null && values.Length > 0 && !failed)
                    {
                        HashSet<string> usedCachedKeys = new HashSet<string>();
                        // Group tags are added only when the answer has one row per requested
                        // group, so rows can be paired with groups by index.
                        if (values.Length == idCharacterizationGroups.Length)
                        {
                            for (int i = 0; i < idCharacterizationGroups.Length; i++)
                            {
                                usedCachedKeys.Add(idCharacterizationGroups[i].ToString("N"));
                                if (values[i] != null)
                                {
                                    foreach (var characterizationDataValue in values[i])
                                    {
                                        if (characterizationDataValue.Previous != null)
                                        {
                                            // Groups referenced by a value's Previous are tagged
                                            // too, since that value carries data from them.
                                            usedCachedKeys.Add(characterizationDataValue.Previous.IdCharacterizationGroup.ToString("N"));
                                        }
                                    }
                                }
                            }
                        }

                        if (idDataDefinition != null)
                        {
                            foreach (var iddefinition in idDataDefinition)
                            {
                                // Each requested definition id is also a tag; with a null
                                // idDataDefinition there are none.
                                usedCachedKeys.Add(iddefinition.ToString("N"));
                            }
                        }

                        Global.Cache.Add(cacheKey, values, usedCachedKeys.ToArray());
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Same pattern as LoadCharacterizationGroup: a failure or null answer caches a new Area,
        /// and only an area whose Id equals id is returned.
        /// </summary>
        public static Area LoadArea(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Area area = null;
            var cacheKey = "Area." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                area = Global.Cache[cacheKey] as Area;
                if (area == null)
                {
                    try
                    {
                        area = Global.CallAPI(x => x.LoadArea(id));
                    }
                    catch { area = new Area(); }
                    if (area == null)
                    {
                        area = new Area();
                    }
                    // The tag is the loaded area's Id rather than the requested id, so a
                    // placeholder is tagged with its own Id.
                    Global.Cache.Add(cacheKey, area, area.Id.ToString("N"));
                }
            }

            return area != null && area.Id == id ? area : null;
        }
    }
}
