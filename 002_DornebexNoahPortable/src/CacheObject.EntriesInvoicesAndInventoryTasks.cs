/*
 * Read-through caching in Global.Cache for service records: data files, denominations, entries,
 * inventory tasks and invoices. Most loaders build a key from a prefix and the id in 32-digit "N"
 * form and take a per-key lock from Locker. They return the cached object when present and
 * otherwise call the service through Global.CallAPI, storing the result with dependency strings,
 * usually the record id. Several Guid loaders cache a blank placeholder when the call fails and
 * return null when its Id does not match the request. Async variants run the same logic on
 * Task.Run or Global.ThreadPool, and the invoice and inventory loaders prefill or link entries
 * that other methods here read.
 */
using Dornebex.Noah.Portable.Tools;
using static Dornebex.Noah.Portable.Tools.Cache;
using Dornebex.Noah.Portable.NoahWebService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Dornebex.Noah.Portable
{
    public static partial class CacheObject
    {
        /// <summary>
        /// Returns null for Guid.Empty without a lookup. On a miss it asks the service; an
        /// access-denied fault or a service fault leaves the value null, while any other exception
        /// is logged and rethrown before anything is cached. The result, null included, goes to
        /// Cache.Add with the id as dependency; whatever is stored for null reads back as null
        /// below, so a null outcome makes the next call query the service again.
        /// </summary>
        public static DataFileValue LoadDataFileValue(Guid idValue)
        {
            if (idValue == Guid.Empty)
                return null;

            var KeyCacheName = "LoadDataFileValue." + idValue.ToString("N");
            // The lock is per key, so loads of different files run in parallel while a second
            // caller for the same id waits and then finds the first caller's non-null result in
            // the cache.
            lock (Locker.Lock(KeyCacheName))
            {
                var Value = Global.Cache[KeyCacheName] as DataFileValue;
                if (Value == null)
                {
                    try
                    {
                        Value = Global.CallAPI(x => x.LoadDataFileValue(idValue));
                    }
                    catch (FaultException<AccessDeniedException>)
                    {
                        // not allowed
                    }
                    catch (FaultException<NoahException>)
                    {
                        Value = null;
                    }
                    catch (Exception ex)
                    {
                        Global.Log("CacheObject", "Exception", "LoadDataFileValue: {0}", ex.ToString());
                        throw ex;
                    }
                    Global.Cache.Add(KeyCacheName, Value, idValue.ToString("N"));
                }

                return Value;
            }
        }

        /// <summary>
        /// Same lookup as LoadDataFileValue, run on Task.Run; it uses the same key and lock, so
        /// entries filled by either method serve the other, and a rethrown exception faults the
        /// returned task.
        /// </summary>
        public static Task<DataFileValue> LoadDataFileValueAsync(Guid idValue)
        {
            return Task.Run<DataFileValue>(() =>
            {
                if (idValue == Guid.Empty)
                    return null;

                var KeyCacheName = "LoadDataFileValue." + idValue.ToString("N");
                lock (Locker.Lock(KeyCacheName))
                {
                    var Value = Global.Cache[KeyCacheName] as DataFileValue;
                    if (Value == null)
                    {
                        try
                        {
                            Value = Global.CallAPI(x => x.LoadDataFileValue(idValue));
                        }
                        catch (FaultException<AccessDeniedException>)
                        {
                            // not allowed
                        }
                        catch (FaultException<NoahException>)
                        {
                            Value = null;
                        }
                        catch (Exception ex)
                        {
                            Global.Log("CacheObject", "Exception", "LoadDataFileValue: {0}", ex.ToString());
                            throw ex;
                        }
                        Global.Cache.Add(KeyCacheName, Value, idValue.ToString("N"));
                    }

                    return Value;
                }
            });
        }

        /// <summary>
        /// Fills value in place with the stored file: its fields (through the cache) and its bytes,
        /// read from the service in chunks when the cached copy holds none. Throws when the service
        /// has no such file.
        /// </summary>
        public static Task LoadDataFileValueCompleteAsync(DataFileValue value)
        {
            return Task.Run(() =>
            {
                // Goes through the cached loader, so fields come from the cache when present; a
                // null result (empty id, access denied or service fault) ends the task with
                // InvalidOperationException.
                var stored = LoadDataFileValue(value.Id);
                if (stored == null)
                    throw new InvalidOperationException("LoadDataFileValueComplete: " + value.Id.ToString("N"));

                var data = stored.Data;
                // Bytes are fetched only when the stored record holds none.
                if (data == null)
                {
                    using (var stream = new System.IO.MemoryStream())
                    {
                        // total is the size reported through the out parameter on each call; the
                        // lambda captures it, so the loop condition sees the latest value.
                        int total = 0;
                        do
                        {
                            // Each request asks for at most 1 << 20 = 1,048,576 bytes starting at
                            // the current stream length, so the offset advances by what has
                            // arrived. For a 2,500,000-byte file returned in full chunks, requests
                            // start at 0, 1,048,576 and 2,097,152, and the third brings the length
                            // to 2,500,000, equal to total, ending the loop.
                            var chunk = Global.CallAPI(x => x.LoadDataFileValueData(out total, value.Id, (int)stream.Length, 1 << 20));
                            // A null or empty chunk stops the loop even when fewer than total
                            // bytes arrived, so the loop cannot spin on a service that returns
                            // nothing.
                            if (chunk == null || chunk.Length == 0)
                                break;
                            stream.Write(chunk, 0, chunk.Length);
                        } while (stream.Length < total);
                        // ToArray copies the written bytes, giving an empty array when nothing
                        // came back.
                        data = stream.ToArray();
                    }
                }

                // Fields are copied onto the caller's object in place; value.Id stays as given.
                value.Name = stored.Name;
                value.Description = stored.Description;
                value.Metadata = stored.Metadata;
                value.Data = data;
            });
        }

        /// <summary>
        /// Any failure is replaced by a placeholder with an empty DenominationInfo, and that
        /// placeholder is cached too. The final Id comparison turns a placeholder whose Id differs
        /// from id into null, and because it stays cached, repeat calls for that id return null
        /// without contacting the service until the entry is dropped.
        /// </summary>
        public static Denomination LoadDenomination(Guid id)
        {
            Denomination Denomination;
            if (id == Guid.Empty)
                return null;

            Denomination = null;

            var KeyCacheName = "Denomination." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Denomination = Global.Cache[KeyCacheName] as Denomination;
                if (Denomination == null)
                {
                    try
                    {
                        Denomination = Global.CallAPI(x => x.LoadDenomination(id));
                    }
                    catch
                    {
                        Denomination = new Denomination()
                        {
                            Info = new DenominationInfo()
                        };
                    }

                    // The dependency string comes from the loaded object's Id rather than from the
                    // id argument.
                    Global.Cache.Add(KeyCacheName, Denomination, Denomination.Id.ToString("N"));
                }
            }

            return Denomination.Id == id ? Denomination : null;
        }

        /// <summary>
        /// Runs the synchronous lookup on Global.ThreadPool and passes its result to onResponse.
        /// The exception argument is always null, because the lookup swallows service errors and
        /// returns an empty array instead.
        /// </summary>
        public static void ListVarietyZDenominationCountriesAsync(
            Guid idDenomination, 
            Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                onResponse(ListVarietyZDenominationCountries(idDenomination), null);
            });
        }

        public static Guid[] ListVarietyZDenominationCountries(
            Guid idDenomination)
        {
            // No lock here, so concurrent callers can each reach the service on a miss. The entry
            // depends on a per-denomination "ListChanged" string rather than on the id itself.
            var key = "VarietyZ.DenominationCountries.List." + idDenomination.ToString("N");
            var data = Global.Cache[key] as Guid[];
            if (data == null)
            {
                try
                {
                    data = Global.CallAPI(x => x.ListDenominationsCountries(idDenomination));
                    Global.Cache.Add(
                        key, data, 
                        "VarietyZ.DenominationCountries.ListChanged." + idDenomination.ToString("N"));
                    return data;
                }
                catch { }
                return new Guid[0];
            }
            return data;
        }

        /// <summary>
        /// Reads or loads a DenominationCountry under the "Denomination." prefix. Failures become a
        /// blank DenominationCountry that is cached and, when its Id differs from id, returned as
        /// null.
        /// </summary>
        public static DenominationCountry LoadDenominationCountry(Guid id)
        {
            DenominationCountry Denomination;
            if (id == Guid.Empty)
                return null;

            Denomination = null;

            var KeyCacheName = "Denomination." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Denomination = Global.Cache[KeyCacheName] as DenominationCountry;
                if (Denomination == null)
                {
                    try
                    {
                        Denomination = Global.CallAPI(x => x.LoadDenominationCountry(id));
                    }
                    catch
                    {
                        Denomination = new DenominationCountry();
                    }

                    Global.Cache.Add(KeyCacheName, Denomination, Denomination.Id.ToString("N"));
                }
            }

            return Denomination.Id == id ? Denomination : null;
        }

        /// <summary>
        /// Entry lookups follow the placeholder rule: any exception yields an empty Entry that is
        /// cached and reported as null when its Id differs from id, so a failing id is not retried
        /// until its cache entry is dropped.
        /// </summary>
        public static Entry LoadEntry(Guid id)
        {
            Entry Entry;
            if (id == Guid.Empty)
                return null;

            Entry = null;

            var KeyCacheName = "Entry." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Entry = Global.Cache[KeyCacheName] as Entry;
                if (Entry == null)
                {
                    try
                    {
                        Entry = Global.CallAPI(x => x.LoadEntry(id));
                    }
                    catch (Exception)
                    {
                        Entry = new Entry();
                    }

                    Global.Cache.Add(KeyCacheName, Entry, Entry.Id.ToString("N"));
                }
            }

            return Entry.Id == id ? Entry : null;
        }

        /// <summary>
        /// Looks an entry up by code, with no empty check; a null code throws
        /// NullReferenceException when the key is built, before the lock. Nothing is cached for a
        /// null result or a failure, so those are retried on every call.
        /// </summary>
        public static Entry LoadEntryByCode(String code)
        {
            Entry Entry = null;

            var KeyCacheName = "Entry." + code.ToString();
            lock (Locker.Lock(KeyCacheName))
            {
                Entry = Global.Cache[KeyCacheName] as Entry;
                if (Entry == null)
                {
                    try
                    {
                        Entry = Global.CallAPI(x => x.LoadEntryByCode(code));
                        if (Entry != null)
                        {
                            // The entry is stored twice: under the code key and under the same
                            // "Entry.<id>" key that LoadEntry reads, so a later LoadEntry for that
                            // id is served from the cache. Both copies list the id and the code as
                            // dependencies.
                            Global.Cache.Add(KeyCacheName, Entry, Entry.Id.ToString("N"), code);
                            Global.Cache.Add("Entry." + Entry.Id.ToString("N"), Entry, Entry.Id.ToString("N"), code);
                        }
                    }
                    catch
                    {
                        Entry = null;
                    }
                }
            }

            return Entry;
        }

        /// <summary>
        /// Same placeholder pattern as LoadEntry, keyed by "EntryHealthAnalyses.".
        /// </summary>
        public static EntryHealthAnalyses LoadEntryHealthAnalyses(Guid id)
        {
            EntryHealthAnalyses Object;
            if (id == Guid.Empty)
                return null;

            Object = null;

            var KeyCacheName = "EntryHealthAnalyses." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Object = Global.Cache[KeyCacheName] as EntryHealthAnalyses;
                if (Object == null)
                {
                    try
                    {
                        Object = Global.CallAPI(x => x.LoadEntryHealthAnalyses(id));
                    }
                    catch (Exception)
                    {
                        Object = new EntryHealthAnalyses();
                    }

                    Global.Cache.Add(KeyCacheName, Object, Object.Id.ToString("N"));
                }
            }

            return Object.Id == id ? Object : null;
        }

        /// <summary>
        /// Same placeholder pattern, keyed by "EntryDiseaseTest."; a failed load is cached as a
        /// blank object and answered with null for that id.
        /// </summary>
        public static EntryDiseaseTest LoadEntryDiseaseTest(Guid id)
        {
            EntryDiseaseTest Denomination;
            if (id == Guid.Empty)
                return null;

            Denomination = null;

            var KeyCacheName = "EntryDiseaseTest." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Denomination = Global.Cache[KeyCacheName] as EntryDiseaseTest;
                if (Denomination == null)
                {
                    try
                    {
                        Denomination = Global.CallAPI(x => x.LoadEntryDiseaseTest(id));
                    }
                    catch (Exception)
                    {
                        Denomination = new EntryDiseaseTest();
                    }

                    Global.Cache.Add(KeyCacheName, Denomination, Denomination.Id.ToString("N"));
                }
            }

            return Denomination.Id == id ? Denomination : null;
        }

        /// <summary>
        /// Unlike the loaders above, only a successful service result is cached, inside the try. On
        /// failure a blank EntryImprovement is returned as null but not stored, so the next call
        /// tries again.
        /// </summary>
        public static EntryImprovement LoadEntryImprovement(Guid id)
        {
            EntryImprovement Improvement;
            if (id == Guid.Empty)
                return null;

            Improvement = null;

            var KeyCacheName = "LoadEntryImprovement." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Improvement = Global.Cache[KeyCacheName] as EntryImprovement;

                if (Improvement == null)
                {
                    try
                    {
                        Improvement = Global.CallAPI(x => x.LoadEntryImprovement(id));
                        Global.Cache.Add(KeyCacheName, Improvement, Improvement.Id.ToString("N"));
                    }
                    catch (Exception)
                    {
                        Improvement = new EntryImprovement();
                    }
                }
            }

            return Improvement.Id == id ? Improvement : null;
        }

        /// <summary>
        /// Builds and caches the full array of improvements for an entry. Ids come from
        /// ListEntryImprovements, and each is resolved through LoadEntryImprovement, which takes
        /// its own per-id lock inside this one. An id that fails to load adds a null element, so
        /// the array length matches the id list. Errors from the list call are not caught and reach
        /// the caller with nothing cached.
        /// </summary>
        public static EntryImprovement[] GetEntryImprovementsLoadedArray(Guid idEntry)
        {
            var key = "GetEntryImprovementLoaded." + idEntry.ToString("N");
            lock (Locker.Lock(key))
            {
                var Array = Global.Cache[key] as EntryImprovement[];
                if (Array == null)
                {
                    var ids = Global.CallAPI(x => x.ListEntryImprovements(idEntry));
                    var result = new List<EntryImprovement>();
                    if (ids.Length > 0)
                    {
                        foreach (var id in ids)
                        {
                            var ei = LoadEntryImprovement(id);
                            result.Add(ei);
                        }
                    }
                    Array = result.ToArray();
                    // The array is registered under the entry id alone, not under the improvement
                    // ids it contains.
                    Global.Cache.Add(key, Array, idEntry.ToString("N"));
                }
                if (Array == null)
                    Array = new EntryImprovement[0];
                return Array;
            }
        }

        /// <summary>
        /// Unlike the placeholder loaders, a failure or null result is neither cached nor replaced,
        /// so null comes back directly and the next call retries.
        /// </summary>
        public static InventoryTask LoadInventoryTask(Guid id)
        {
            InventoryTask InventoryTask;
            if (id == Guid.Empty)
                return null;

            InventoryTask = null;

            var KeyCacheName = "InventoryTask." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                InventoryTask = Global.Cache[KeyCacheName] as InventoryTask;
                if (InventoryTask == null)
                {
                    try
                    {
                        InventoryTask = Global.CallAPI(x => x.LoadInventoryTask(id));
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    if (InventoryTask != null)
                        Global.Cache.Add(KeyCacheName, InventoryTask, InventoryTask.Id.ToString("N"));
                }
            }

            return InventoryTask;
        }

        /// <summary>
        /// Same as the Guid overload but keyed and fetched by code. The entry's dependency is the
        /// task Id, the same string the Guid overload registers, so both cache forms share it.
        /// </summary>
        public static InventoryTask LoadInventoryTask(string code)
        {
            InventoryTask InventoryTask;
            if (string.IsNullOrEmpty(code))
                return null;

            InventoryTask = null;

            var KeyCacheName = "InventoryTask." + code;
            lock (Locker.Lock(KeyCacheName))
            {
                InventoryTask = Global.Cache[KeyCacheName] as InventoryTask;
                if (InventoryTask == null)
                {
                    try
                    {
                        InventoryTask = Global.CallAPI(x => x.LoadInventoryTaskByCode(code));
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    if (InventoryTask != null)
                        Global.Cache.Add(KeyCacheName, InventoryTask, InventoryTask.Id.ToString("N"));
                }
            }

            return InventoryTask;
        }

        /// <summary>
        /// A loaded info is cached with InventoryTaskInfoExpired as a callback and two further
        /// strings: its own key and the task's "ListChanged" string, which
        /// ListInventoryTaskPackages also uses. Failures and nulls are not cached.
        /// </summary>
        public static InventoryTaskInfo LoadInventoryTaskInfo(Guid id)
        {
            InventoryTaskInfo InventoryTaskInfo;
            if (id == Guid.Empty)
                return null;

            InventoryTaskInfo = null;

            var KeyCacheName = "InventoryTaskInfo." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                InventoryTaskInfo = Global.Cache[KeyCacheName] as InventoryTaskInfo;
                if (InventoryTaskInfo == null)
                {
                    try
                    {
                        InventoryTaskInfo = Global.CallAPI(x => x.LoadInventoryTaskInfo(id));
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    if (InventoryTaskInfo != null)
                        Global.Cache.Add(KeyCacheName, InventoryTaskInfo, InventoryTaskInfoExpired, KeyCacheName, $"InventoryTasks.{id.ToString("N")}.ListChanged");
                }
            }

            return InventoryTaskInfo;
        }

        /// <summary>
        /// Receives the key and value of an inventory task info entry, as handed to Cache.Add
        /// above, and schedules at most one pending reload job per task. A marker holding the job's
        /// Guid is cached under a per-task key; while it is present, further calls do nothing.
        /// </summary>
        private static void InventoryTaskInfoExpired(string key, object value)
        {
            var InventoryTaskInfo = value as InventoryTaskInfo;
            if (InventoryTaskInfo != null)
            {
                var cacheKey = $"InventoryTaskInfoExpired.{InventoryTaskInfo.IdInventoryTask}";
                var guid = Global.Cache[cacheKey] as Guid?;
                if (guid == null)
                {
                    // The job is set for five seconds after now. It first invalidates the
                    // dependency the marker was registered under, so a later call can schedule
                    // again, and then raises RequireReload on the info. Several calls within those
                    // five seconds lead to a single job.
                    guid = Global.JobSchedule.Add(DateTime.UtcNow.AddSeconds(5), () =>
                    {
                        Global.Cache.InvalidateDependency(cacheKey);
                        InventoryTaskInfo.RaiseOnRequireReload();
                    });
                    // The marker uses its own key as its dependency, which is what the job's
                    // InvalidateDependency call targets.
                    Global.Cache.Add(cacheKey, guid, cacheKey);
                }
            }
        }

        /// <summary>
        /// Same no-placeholder pattern as LoadInventoryTask, keyed by "LoadInventoryTaskPackage."
        /// with the package Id as dependency.
        /// </summary>
        public static InventoryTaskPackage LoadInventoryTaskPackage(Guid id)
        {
            InventoryTaskPackage InventoryTaskPackage;
            if (id == Guid.Empty)
                return null;

            InventoryTaskPackage = null;

            var KeyCacheName = "LoadInventoryTaskPackage." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                InventoryTaskPackage = Global.Cache[KeyCacheName] as InventoryTaskPackage;
                if (InventoryTaskPackage == null)
                {
                    try
                    {
                        InventoryTaskPackage = Global.CallAPI(x => x.LoadInventoryTaskPackage(id));
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    if (InventoryTaskPackage != null)
                        Global.Cache.Add(KeyCacheName, InventoryTaskPackage, InventoryTaskPackage.Id.ToString("N"));
                }
            }

            return InventoryTaskPackage;
        }

        /// <summary>
        /// Runs ListInventoryTasks on Global.ThreadPool and reports the total and the ids; the id
        /// array is null when the service failed or found nothing.
        /// </summary>
        public static void ListInventoryTasksAsync(InventoryTaskState[] states, RequestPage page, Action<int, Guid[]> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                int totalItems;
                var Guids = ListInventoryTasks(states, page, out totalItems);
                onResponse(totalItems, Guids);
            });
        }

        public static Guid[] ListInventoryTasks(InventoryTaskState[] states, RequestPage page, out int totalItems)
        {
            // The key covers every query input: the states joined with "-", items per page, page
            // number and the total flag. For two states, 25 items per page, page 3 and
            // CalculateTotalItems true, the key is "InventoryTasks.<state1>-<state2>.25.3.True",
            // so each page and filter combination is cached separately.
            var KeyCacheName = $"InventoryTasks.{String.Join("-", states)}.{page.ItemsPerPage}.{page.Page}.{page.CalculateTotalItems}";
            lock (Locker.Lock(KeyCacheName))
            {
                var Tuple = Global.Cache[KeyCacheName] as Tuple<Guid[], int>;
                if (Tuple == null)
                {
                    try
                    {
                        // The total arrives through an out parameter inside the lambda, so it is
                        // captured in tmp and copied out afterwards.
                        var tmp = 0;
                        var list = Global.CallAPI((x) =>
                        {
                            var guids = x.ListInventoryTasks(out tmp, states, page);
                            return guids;
                        });

                        totalItems = tmp;

                        // Only a non-empty list is wrapped and cached; an empty or failed result
                        // is not stored and is requested again next time.
                        if (list != null && list.Length > 0)
                            Tuple = new Tuple<Guid[], int>(list, totalItems);
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    // Every page shares the dependency "InventoryTasks.ListChanged".
                    if (Tuple != null)
                        Global.Cache.Add(KeyCacheName, Tuple, "InventoryTasks.ListChanged");
                }

                // Both outputs come from the tuple, so an empty or failed query gives null ids and
                // a total of 0.
                totalItems = Tuple != null ? Tuple.Item2 : 0;
                return Tuple != null ? Tuple.Item1 : null;
            }
        }

        /// <summary>
        /// Returns the ids of a task's packages, cached only when non-null. The dependency is the
        /// same per-task "ListChanged" string that LoadInventoryTaskInfo registers. The key
        /// interpolates the Guid in its default hyphenated format rather than "N".
        /// </summary>
        public static Guid[] ListInventoryTaskPackages(Guid idInventoryTask)
        {
            var KeyCacheName = $"ListInventoryTaskPackages.{idInventoryTask}";
            lock (Locker.Lock(KeyCacheName))
            {
                var Guids = Global.Cache[KeyCacheName] as Guid[];
                if (Guids == null)
                {
                    try
                    {
                        Guids = Global.CallAPI(x => x.ListInventoryTaskPackages(idInventoryTask));
                    }
                    catch
                    {
                        // nao faz nada
                    }

                    if (Guids != null)
                        Global.Cache.Add(KeyCacheName, Guids, $"InventoryTasks.{idInventoryTask.ToString("N")}.ListChanged");
                }

                return Guids;
            }
        }

        /// <summary>
        /// Placeholder pattern again: any failure caches a blank Invoice, returned as null when its
        /// Id differs from id.
        /// </summary>
        public static Invoice LoadInvoice(Guid id)
        {
            Invoice Invoice;
            if (id == Guid.Empty)
                return null;

            Invoice = null;

            var KeyCacheName = "Invoice." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Invoice = Global.Cache[KeyCacheName] as Invoice;
                if (Invoice == null)
                {
                    try
                    {
                        Invoice = Global.CallAPI(x => x.LoadInvoice(id));
                    }
                    catch
                    {
                        Invoice = new Invoice();
                    }

                    Global.Cache.Add(KeyCacheName, Invoice, Invoice.Id.ToString("N"));
                }
            }

            return Invoice.Id == id ? Invoice : null;
        }

        /// <summary>
        /// This entry is passed a time 20 seconds ahead as well as the invoice id dependency; no
        /// other Cache.Add in this file gets a time. The match is on IdInvoice, and a failed load
        /// caches a blank InvoiceInfo that reads back as null.
        /// </summary>
        public static InvoiceInfo LoadInvoiceInfo(Guid id)
        {
            InvoiceInfo Info;
            if (id == Guid.Empty)
                return null;

            Info = null;

            var KeyCacheName = "InvoiceInfo." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Info = Global.Cache[KeyCacheName] as InvoiceInfo;
                if (Info == null)
                {
                    try
                    {
                        Info = Global.CallAPI(x => x.LoadInvoiceInfo(id));
                    }
                    catch
                    {
                        Info = new InvoiceInfo();
                    }

                    Global.Cache.Add(KeyCacheName, Info, DateTime.UtcNow.AddSeconds(20), id.ToString("N"));
                }
            }

            return Info.IdInvoice == id ? Info : null;
        }

        /// <summary>
        /// Loads an invoice with its item collections under a separate "Invoice.Full." key,
        /// distinct from LoadInvoice, and seeds the item caches from it. The lock on this key is
        /// held while nested item loads take their own locks. A failed load yields a blank Invoice
        /// that still gets empty collections and is cached.
        /// </summary>
        public static Invoice LoadInvoiceFull(Guid id)
        {
            Invoice Invoice;
            if (id == Guid.Empty)
                return null;

            Invoice = null;

            var KeyCacheName = "Invoice.Full." + id.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Invoice = Global.Cache[KeyCacheName] as Invoice;
                if (Invoice == null)
                {
                    try
                    {
                        Invoice = Global.CallAPI(x => x.LoadInvoiceFull(id));
                    }
                    catch
                    {
                        Invoice = new Invoice();
                    }

                    // Each item is stored under the "InvoiceItem." key that LoadInvoiceItem reads,
                    // so later single-item lookups need no service call. A null collection becomes
                    // an empty array so callers can iterate without a null check.
                    if (Invoice.Items != null)
                    {
                        foreach (var item in Invoice.Items)
                        {
                            SaveCache(item.Id, item);
                        }
                    }
                    else
                        Invoice.Items = new InvoiceItem[0];

                    // Accession items are seeded the same way under "InvoiceAccessionItem." keys.
                    if (Invoice.AccessionItems != null)
                    {
                        foreach (var item in Invoice.AccessionItems)
                        {
                            SaveCache(item.Id, item);
                        }
                    }
                    else
                        Invoice.AccessionItems = new InvoiceAccessionItem[0];

                    // This runs after the items were cached, so an adjustment pointing at an item
                    // of this invoice resolves from the cache. Other items are fetched by
                    // LoadInvoiceItem, and one that cannot be loaded leaves InvoiceItem null.
                    if (Invoice.AdjustmentItems != null)
                    {
                        foreach (var item in Invoice.AdjustmentItems)
                        {
                            item.InvoiceItem = LoadInvoiceItem(item.IdInvoiceItem);
                        }
                    }
                    else
                        Invoice.AdjustmentItems = new InvoiceAdjustmentItem[0];

                    // The dependency string comes from the loaded Id, as in LoadInvoice.
                    Global.Cache.Add(KeyCacheName, Invoice, Invoice.Id.ToString("N"));
                }
            }

            return Invoice.Id == id ? Invoice : null;
        }

        /// <summary>
        /// Same placeholder rule as LoadInvoice; the result, placeholder included, is stored
        /// through SaveCache, so it also depends on its invoice id.
        /// </summary>
        public static InvoiceItem LoadInvoiceItem(Guid idInvoiceItem)
        {
            InvoiceItem Invoice;
            if (idInvoiceItem == Guid.Empty)
                return null;

            Invoice = null;

            var KeyCacheName = "InvoiceItem." + idInvoiceItem.ToString("N");
            lock (Locker.Lock(KeyCacheName))
            {
                Invoice = Global.Cache[KeyCacheName] as InvoiceItem;
                if (Invoice == null)
                {
                    try
                    {
                        Invoice = Global.CallAPI(x => x.LoadInvoiceItem(idInvoiceItem));
                    }
                    catch
                    {
                        Invoice = new InvoiceItem();
                    }

                    SaveCache(idInvoiceItem, Invoice);
                }
            }

            return Invoice.Id == idInvoiceItem ? Invoice : null;
        }

        /// <summary>
        /// Stores an item under "InvoiceItem.&lt;id&gt;" with two dependencies: the item id and its
        /// invoice id. The invoice id is the same string LoadInvoice and LoadInvoiceFull register,
        /// which ties each item entry to its invoice's entries.
        /// </summary>
        private static void SaveCache(Guid idInvoiceItem, InvoiceItem invoiceItem)
        {
            Global.Cache.Add(
                "InvoiceItem." + idInvoiceItem.ToString("N"),
                invoiceItem,
                    idInvoiceItem.ToString("N"),
                    invoiceItem.IdInvoice.ToString("N"));
        }

        /// <summary>
        /// Accession-item counterpart of the overload above, with the same two dependencies under
        /// the "InvoiceAccessionItem." prefix.
        /// </summary>
        private static void SaveCache(Guid idInvoiceAccessionItem, InvoiceAccessionItem invoiceAccessionItem)
        {
            Global.Cache.Add(
                "InvoiceAccessionItem." + idInvoiceAccessionItem.ToString("N"),
                invoiceAccessionItem,
                    idInvoiceAccessionItem.ToString("N"),
                    invoiceAccessionItem.IdInvoice.ToString("N"));
        }
    }
}
