/*
 * A read-through cache of web-service objects: trials, trial items, files, directories,
 * germination records and countries. Each loader builds a string key and checks Global.Cache. Only
 * on a miss does it call the service through Global.CallAPI, then store the result with one or
 * more extra strings passed to Cache.Add. Most synchronous loaders do the check and fill under the
 * object Locker.Lock returns for their key, and many cache an empty placeholder after a failure or
 * null result, which a final Id test turns back into null. Others leave failures uncached, so the
 * next call asks the service again. The asynchronous listers run the same lookup on Task.Run or
 * Global.ThreadPool.Enqueue and answer through a callback instead of a return value.
 */
using System;
using System.Threading.Tasks;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable
{

    /// <summary>
    /// Loaders for external objects.
    /// </summary>
    public static partial class CacheObject
    {
        /// <summary>
        /// Carrega uma instância de dados de teste para listagem.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Instância de dados de teste para listagem.</returns>
        public static TrialDataForList LoadTrialDataForList(Guid id)
        {
            // An empty id is rejected before any cache or API access, which also means the Id
            // comparison at the end can never match a placeholder whose Id is left at Guid.Empty.
            if (id == Guid.Empty)
                return null;

            TrialDataForList value = null;
            // The N format gives 32 hex digits with no hyphens, so the key is "TrialDataForList."
            // followed by those digits.
            string cacheKey = "TrialDataForList." + id.ToString("N");
            // The check and the fill both run under the lock object Locker.Lock returns for this
            // key, so callers handed the same object wait here instead of each calling the service
            // on the same miss.
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as TrialDataForList;
                if (value == null)
                {
                    try
                    {
                        // A null from the service is replaced by an empty TrialDataForList, so the
                        // miss itself is cached and later calls for this id return null without a
                        // new request while the entry lasts.
                        value = Global.CallAPI(r => r.LoadTrialDataForList(id), true) ?? new TrialDataForList();
                    }
                    catch (Exception)
                    {
                        // Any exception also stores the empty placeholder, so a failed load is
                        // remembered rather than retried on every call.
                        value = new TrialDataForList();
                    }
                    // The extra string is the requested id, not value.Id, so a placeholder is
                    // stored with the same string a real object for this id would get.
                    Global.Cache.Add(cacheKey, value, id.ToString("N"));
                }
            }

            // The cached object is returned only when its Id is the one asked for; a placeholder
            // with a default Id yields null.
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Carrega uma instância de teste.
        /// </summary>
        /// <param name="code">Código</param>
        /// <returns>Instância de teste.</returns>
        public static Trial LoadTrialByCode(string code)
        {
            Trial value = null;
            // The key uses the code text as given, so code "X1" gives "Trial.X1", and codes
            // differing only in case get separate entries.
            string cacheKey = "Trial." + code.ToString();
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Trial;
                if (value == null)
                {
                    try
                    {
                        // Nothing is cached when the service returns null or throws, so a missing
                        // trial is requested again on the next call.
                        value = Global.CallAPI(r => r.LoadTrialByCode(code), true);
                        if (value != null)
                        {
                            // The trial is stored twice, under the code key and under "Trial."
                            // plus its 32-digit Id, both with the Id and code as extra strings, so
                            // a later lookup of "Trial.{id}" finds this same instance.
                            Global.Cache.Add(cacheKey, value, value.Id.ToString("N"), code);
                            Global.Cache.Add("Trial." + value.Id.ToString("N"), value, value.Id.ToString("N"), code);
                        }
                    }
                    catch
                    {
                        // Every exception is swallowed and reaches the caller as a null trial.
                        value = null;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Carrega uma instância de item de teste com múltiplas variedades.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Instância de item de teste com múltiplas variedades.</returns>
        public static TrialItemVarietyFruit LoadTrialItemVarietyFruit(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            TrialItemVarietyFruit value = null;
            string cacheKey = "TrialItemVarietyFruit." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as TrialItemVarietyFruit;
                if (value == null)
                {
                    try
                    {
                        // A null or failed load becomes an empty instance that stays cached; the
                        // Id test on return turns it into null.
                        value = Global.CallAPI(r => r.LoadTrialItemVarietyFruit(id), true) ?? new TrialItemVarietyFruit();
                    }
                    catch (Exception)
                    {
                        value = new TrialItemVarietyFruit();
                    }

                    // Here the extra string comes from value.Id, so a placeholder is stored with
                    // its own Id rather than the requested one.
                    Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                }
            }
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Carrega uma instância de item de teste com múltiplas variedades.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Instância de item de teste com múltiplas variedades.</returns>
        public static TrialItemVarietyPlant LoadTrialItemVarietyPlant(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            TrialItemVarietyPlant value = null;
            string cacheKey = "TrialItemVarietyPlant." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as TrialItemVarietyPlant;
                if (value == null)
                {
                    try
                    {
                        // Same placeholder rule as the fruit loader: null or failure caches an
                        // empty instance that the Id test hides.
                        value = Global.CallAPI(r => r.LoadTrialItemVarietyPlant(id), true) ?? new TrialItemVarietyPlant();
                    }
                    catch (Exception)
                    {
                        value = new TrialItemVarietyPlant();
                    }

                    // As with the fruit loader, the extra string is taken from the loaded object's
                    // Id.
                    Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                }
            }
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Lista as variedades de frutos contidas em um item.
        /// </summary>
        /// <param name="idTrialItemVariety">Identificador único do item da avaliação.</param>
        /// <returns>As variedades de frutos contidas em um item.</returns>
        public static Guid[] ListTrialItemVarietyFruit(Guid idTrialItemVariety)
        {
            // An empty item id returns null rather than an empty array, so callers have to handle
            // both results.
            if (idTrialItemVariety == Guid.Empty)
                return null;

            Guid[] value = null;
            string cacheKey = "TrialItemVarietyFruit.List." + idTrialItemVariety.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Guid[];
                if (value == null)
                {
                    try
                    {
                        // A null returned by the service goes to Cache.Add unchanged; only an
                        // exception is turned into an empty array.
                        value = Global.CallAPI(r => r.ListTrialItemVarietyFruit(idTrialItemVariety), true);
                    }
                    catch (Exception)
                    {
                        // On failure an empty array is cached, so the item shows no fruit
                        // varieties until that entry leaves the cache instead of retrying.
                        value = new Guid[0];
                    }
                    Global.Cache.Add(cacheKey, value, idTrialItemVariety.ToString("N"));
                }
            }
            return value;
        }

        /// <summary>
        /// Lista as variedades de plantas contidas em um item.
        /// </summary>
        /// <param name="idTrialItemVariety">Identificador único do item da avaliação.</param>
        /// <returns>As variedades de plantas contidas em um item.</returns>
        public static Guid[] ListTrialItemVarietyPlant(Guid idTrialItemVariety)
        {
            // An empty item id returns null, as in the fruit list.
            if (idTrialItemVariety == Guid.Empty)
                return null;

            Guid[] value = null;
            string cacheKey = "TrialItemVarietyPlant.List." + idTrialItemVariety.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Guid[];
                if (value == null)
                {
                    try
                    {
                        // As with the fruit list, the service result is cached as returned.
                        value = Global.CallAPI(r => r.ListTrialItemVarietyPlant(idTrialItemVariety), true);
                    }
                    catch (Exception)
                    {
                        // A failure caches an empty array rather than retrying.
                        value = new Guid[0];
                    }
                    Global.Cache.Add(cacheKey, value, idTrialItemVariety.ToString("N"));
                }
            }
            return value;
        }

        /// <summary>
        /// Lista conjuntos de dados de avaliação por item ou variedade.
        /// </summary>
        /// <param name="idTrial">Identificador único da avaliação.</param>
        /// <param name="idParent">Identificador único do item ou da variedade.</param>
        /// <param name="parentType">Tipo de objeto armazenado em <paramref name="idParent"/>.</param>
        /// <returns>Conjuntos de dados de avaliação por item ou variedade.</returns>
        public static TrialItemVarietyDataCollection[] ListTrialItemVarietyDataCollection(Guid idTrial, Guid idParent, TrialItemVarietyDataCollectionType parentType)
        {
            // All three arguments form the key, e.g. trial a, parent b and type t give
            // "ListTrialItemVarietyDataCollection." then a and b in N form and t; there is no
            // empty-id check and no lock, so two callers missing at once may both call the
            // service.
            string cacheKey = string.Format("ListTrialItemVarietyDataCollection.{0}.{1}.{2}", idTrial.ToString("N"), idParent.ToString("N"), parentType);
            TrialItemVarietyDataCollection[] value = Global.Cache[cacheKey] as TrialItemVarietyDataCollection[];
            if (value == null)
            {
                try
                {
                    // Only the two fault types below are caught; any other exception propagates to
                    // the caller and nothing is cached.
                    value = Global.CallAPI(r => r.ListTrialItemVarietyDataCollection(idTrial, idParent, parentType), true);
                    // The entry gets a trial-based extra string and, when a parent id is given, a
                    // parent-based one; with an empty parent the second extra argument is null.
                    Global.Cache.Add(cacheKey,
                        value,
                        "TrialItemVarietyDataCollection." + idTrial.ToString("N"),
                        idParent != Guid.Empty ? "TrialItemVarietyDataCollection." + idParent.ToString("N") : null);
                }
                catch (System.ServiceModel.FaultException<AccessDeniedException>)
                {
                    // Access-denied and service faults return null without caching, so the next
                    // call asks the service again.
                    value = null;
                }
                catch (System.ServiceModel.FaultException<NoahException>)
                {
                    value = null;
                }
            }
            return value;
        }

        /// <summary>
        /// Lista os identificadores dos testes encontradas.
        /// </summary>
        /// <param name="idSpecies">Unique species identifier</param>
        /// <param name="states">Status</param>
        /// <param name="page">Paginação</param>
        /// <param name="onResponse">Callback for response</param>
        /// <returns>Task</returns>
        public static Task ListTrialsAsync(Guid? idSpecies, TrialState[] states, RequestPage page, Action<Guid[], int, Exception> onResponse)
        {
            // The whole lookup runs on a thread-pool task; onResponse is called on that task's
            // thread, and the returned Task completes only after the callback returns.
            return Task.Run(() =>
            {
                // Example: idSpecies null, states s1 and s2, page 2 with 20 items per page gives
                // "Trial.List.All.s1,s2.2.20"; Guid.Empty species is keyed as "All" like null, and
                // a null page puts "NULL" in the last segment.
                string parameterKey = string.Format(
                    "Trial.List.{0}.{1}.{2}",
                    (idSpecies.HasValue && !idSpecies.Value.Equals(Guid.Empty)) ? idSpecies.Value.ToString("N") : "All",
                    string.Join(",", states),
                    (page == null ? "NULL" : string.Format("{0}.{1}", page.Page, page.ItemsPerPage)));

                // The cached tuple keeps both the ids and the total count, so a hit answers with
                // the same total the service reported for that page.
                var tulpe = Global.Cache[parameterKey] as Tuple<Guid[], int>;
                if (tulpe == null)
                {
                    try
                    {
                        int totalItems = 0;
                        // The lambda writes the out total into the captured local totalItems,
                        // which is read after CallAPI returns; the sort is fixed to newest first
                        // and the fourth argument is always null.
                        var ids = Global.CallAPI(r => r.ListTrials(out totalItems, states, idSpecies, null, TrialListSort.DateDescending, page), true);
                        // Every filter and page combination is stored with the same single extra
                        // string, "Trial.ListChanged".
                        Global.Cache.Add(parameterKey, new Tuple<Guid[], int>(ids, totalItems), "Trial.ListChanged");
                        // The callback runs only after the entry is cached; an exception it throws
                        // is not one of the fault types below, so it escapes and faults the
                        // returned Task.
                        onResponse(ids, totalItems, null);
                    }
                    catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
                    {
                        // Faults are reported as null ids and a zero total and leave nothing in
                        // the cache.
                        onResponse(null, 0, ex);
                    }
                    catch (System.ServiceModel.FaultException<NoahException> ex)
                    {
                        // Same reporting as the access-denied case.
                        onResponse(null, 0, ex);
                    }
                }
                else
                {
                    onResponse(tulpe.Item1, tulpe.Item2, null);
                }

            });

        }

        /// <summary>
        /// Carrega uma instância com as informações associadas a uma versão de um arquivo.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <param name="version">Número da versão</param>
        public static FileInfo LoadFileInfo(Guid id, int version)
        {
            // An empty id returns null with no cache or service access.
            if (id == Guid.Empty)
                return null;

            FileInfo value = null;
            // Each version has its own entry, e.g. version 3 gives "File.FileInfo." plus the
            // 32-digit id plus ".3".
            string cacheKey = string.Format("File.FileInfo.{0}.{1}", id.ToString("N"), version);
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as FileInfo;
                if (value == null)
                {
                    try
                    {
                        value = Global.CallAPI(r => r.LoadFileInfo(id, version), true);
                        // If the service returns null, reading Data throws and the catch below
                        // stores an empty FileInfo in its place.
                        if (value.Data != null)
                        {
                            // Every data item gets a reference to the parent's File, so code
                            // holding a FileData can reach its file without another lookup.
                            foreach (FileData item in value.Data)
                                item.File = value.File;
                        }
                    }
                    catch
                    {
                        // Any failure, including that null case, caches an empty FileInfo for this
                        // id and version.
                        value = new FileInfo();
                    }
                    Global.Cache.Add(cacheKey, value, id.ToString("N"));
                    // The nested File is also stored under "File." plus the id, the key LoadFile
                    // reads, so a later LoadFile for this id can be answered from the cache.
                    Global.Cache.Add(string.Format("File.{0}", id.ToString("N")), value.File, id.ToString("N"));
                }
            }
            // A placeholder with no File, or a File whose Id differs from the request, yields
            // null.
            if (value.File == null)
                return null;
            return (value.File.Id == id) ? value : null;
        }

        /// <summary>
        /// Carrega uma instância de arquivo.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de arquivo.</returns>
        public static File LoadFile(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            File value = null;
            string cacheKey = string.Format("File.{0}", id.ToString("N"));
            lock (Locker.Lock(cacheKey))
            {
                // The as-cast treats an entry of another type under this key as a miss, so it is
                // reloaded from the service.
                value = Global.Cache[cacheKey] as File;
                if (value == null)
                {
                    try
                    {
                        // A null or failed load caches an empty File, hidden by the Id test on
                        // return.
                        value = Global.CallAPI(r => r.LoadFile(id), true) ?? new File();
                    }
                    catch
                    {
                        value = new File();
                    }
                    Global.Cache.Add(cacheKey, value, id.ToString("N"));
                }
            }
            // Only a File whose Id matches the request is returned.
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Carrega uma instância de diretório.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de diretório.</returns>
        public static Directory LoadDirectory(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Directory value = null;
            string cacheKey = string.Format("Directory.{0}", id.ToString("N"));
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Directory;
                if (value == null)
                {
                    try
                    {
                        // Null or failure caches an empty Directory, so the miss isn't retried
                        // while the entry lasts.
                        value = Global.CallAPI(r => r.LoadDirectory(id), true) ?? new Directory();
                    }
                    catch
                    {
                        value = new Directory();
                    }
                    Global.Cache.Add(cacheKey, value, id.ToString("N"));
                }
            }
            // The Id test turns that placeholder into null.
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Returns the number of files on the directory.
        /// </summary>
        /// <param name="id">Unique directory identifier</param>
        /// <param name="onExpired">Callback when cache expires</param>
        /// <returns>The number of files on the directory.</returns>
        public static int GetDirectoryFilesCount(Guid id, Tools.Cache.dExpired onExpired = null)
        {
            // An empty id gives 0 at once, and nothing is cached.
            if (id == Guid.Empty)
                return 0;

            int? filesCount = null;
            string cacheKey = string.Format("Directory.GetDirectoryFilesCount.{0}", id.ToString("N"));
            lock (Locker.Lock(cacheKey))
            {
                // The count is cached boxed; as int? unboxes it, and any other object under the
                // key counts as a miss.
                filesCount = Global.Cache[cacheKey] as int?;
                if (!filesCount.HasValue)
                {
                    try
                    {
                        filesCount = Global.CallAPI(r => r.GetDirectoryFilesCount(id), true);
                    }
                    catch
                    {
                        // A failure caches 0, so the directory reports no files until the entry
                        // expires or is removed.
                        filesCount = 0;
                    }
                    // Unlike the other entries here, this one gets an absolute expiry two hours
                    // from now in UTC and the optional onExpired callback; its second extra string
                    // is the same "Files.{id}.ListChanged" text ListFiles passes for this
                    // directory.
                    Global.Cache.Add(cacheKey,
                        filesCount,
                        DateTime.UtcNow.AddHours(2),
                        onExpired,
                        string.Format("{0:N}.FilesCount", id),
                        string.Format("Files.{0}.ListChanged", id.ToString("N")));
                }
            }
            return filesCount.GetValueOrDefault();
        }

        /// <summary>
        /// Lists the files identifiers on the directory, not considering any filter.
        /// </summary>
        /// <param name="idDirectory">Directory unique identifier</param>
        /// <returns>The file identifiers on the directory, not considering any filter.</returns>
        public static Guid[] ListFiles(Guid idDirectory)
        {
            // No empty-id check, lock or try block here: an exception from the service reaches the
            // caller and nothing is cached.
            string cacheKey = "File.List." + idDirectory.ToString("N");
            Guid[] ids = Global.Cache[cacheKey] as Guid[];
            if (ids == null)
            {
                ids = Global.CallAPI(r => r.ListFiles(idDirectory, null), true);
                // The directory's "Files.{id}.ListChanged" string and its plain id are passed as
                // extra strings; GetDirectoryFilesCount uses the same ListChanged string for its
                // count.
                Global.Cache.Add(cacheKey, ids,
                    string.Format("Files.{0}.ListChanged", idDirectory.ToString("N")),
                    idDirectory.ToString("N"));
            }
            return ids;
        }

        /// <summary>
        /// Lista versões de um arquivo.
        /// </summary>
        /// <param name="idFile">Identificador único do arquivo.</param>
        /// <param name="onResponse">Response action</param>
        public static void ListFileVersions(Guid idFile, Action<FileData[], Exception> onResponse)
        {
            // The work is queued on Global.ThreadPool and the method returns at once; onResponse
            // may be null because each call goes through ?.Invoke.
            Global.ThreadPool.Enqueue(() =>
            {
                string cacheKey = "File.ListVersions." + idFile.ToString("N");
                // No lock is taken, so concurrent misses for one file may each call the service.
                FileData[] value = Global.Cache[cacheKey] as FileData[];
                if (value == null)
                {
                    try
                    {
                        // The try covers the success callback too, so a callback that throws there
                        // is invoked a second time with that exception and null data.
                        value = Global.CallAPI(r => r.ListFileVersions(idFile), true);
                        Global.Cache.Add(cacheKey, value, idFile.ToString("N"));
                        onResponse?.Invoke(value, null);
                    }
                    catch (Exception ex)
                    {
                        // Any failure is reported with null versions and is not cached.
                        onResponse?.Invoke(null, ex);
                    }
                }
                else
                {
                    onResponse?.Invoke(value, null);
                }
            });
        }

        /// <summary>
        /// Carrega uma instância de teste de germinação.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de teste de germinação.</returns>
        public static Germination LoadGermination(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Germination value = null;
            string cacheKey = "Germination." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Germination;
                if (value == null)
                {
                    try
                    {
                        // Failures are turned into null here.
                        value = Global.CallAPI(r => r.LoadGermination(id), true);
                    }
                    catch
                    {
                        value = null;
                    }
                    // Null results and failures aren't cached, so a missing germination is
                    // requested again on every call.
                    if (value != null)
                    {
                        Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Carrega uma instância de item de teste de germinação.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de item de teste de germinação.</returns>
        public static GerminationItem LoadGerminationItem(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            GerminationItem value = null;
            // The key is just the 32-digit id with no type prefix; the as-cast below treats an
            // entry of another type under that key as a miss.
            string cacheKey = id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as GerminationItem;
                if (value == null)
                {
                    try
                    {
                        // A null or failed load caches an empty GerminationItem.
                        value = Global.CallAPI(r => r.LoadGerminationItem(id), true) ?? new GerminationItem();
                    }
                    catch
                    {
                        value = new GerminationItem();
                    }
                    Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                }
            }
            // Unlike the other loaders, this checks for an empty Id instead of comparing with the
            // requested id, so any loaded item with a non-empty Id is returned.
            return (value.Id == Guid.Empty) ? null : value;
        }

        /// <summary>
        /// Carrega uma instância de tarefa de avaliação de germinação.
        /// </summary>
        /// <param name="code">Código</param>
        /// <returns>Uma instância de tarefa de avaliação de germinação.</returns>
        public static GerminationTask LoadGerminationTask(string code)
        {
            // A null or empty code returns null without a lookup.
            if (string.IsNullOrEmpty(code))
                return null;

            GerminationTask value = null;
            string cacheKey = "GerminationTask." + code;
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as GerminationTask;
                if (value == null)
                {
                    try
                    {
                        // Failures become null.
                        value = Global.CallAPI(r => r.LoadGerminationTaskByCode(code), true);
                    }
                    catch
                    {
                        value = null;
                    }
                    // Null results and failures aren't cached, so they are retried on the next
                    // call.
                    if (value != null)
                    {
                        // The task is stored only under its code key; the Guid overload loads and
                        // caches it on its own under the id-based key.
                        Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Carrega uma instância de tarefa de avaliação de germinação.
        /// </summary>
        /// <param name="idGerminationTask">Unique germination task identifier</param>
        /// <returns>Uma instância de tarefa de avaliação de germinação.</returns>
        public static GerminationTask LoadGerminationTask(Guid idGerminationTask)
        {
            // An empty id returns null with no lookup.
            if (idGerminationTask == Guid.Empty)
                return null;

            GerminationTask value = null;
            string cacheKey = "GerminationTask." + idGerminationTask.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as GerminationTask;
                if (value == null)
                {
                    try
                    {
                        // Failures become null.
                        value = Global.CallAPI(r => r.LoadGerminationTask(idGerminationTask), true);
                    }
                    catch
                    {
                        value = null;
                    }
                    // As with the code overload, null and failures are left uncached and retried.
                    if (value != null)
                    {
                        Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Carrega uma instância de país.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de país.</returns>
        public static Country LoadCountry(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Country value = null;
            string cacheKey = "Country." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as Country;
                if (value == null)
                {
                    try
                    {
                        // A null or failed load caches an empty Country, which the Id test on
                        // return reports as null.
                        value = Global.CallAPI(r => r.LoadCountry(id), true) ?? new Country();
                    }
                    catch
                    {
                        value = new Country();
                    }
                    Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                }
            }
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Carrega uma instância de diretório de espécie por país.
        /// </summary>
        /// <param name="id">Unique identifier</param>
        /// <returns>Uma instância de diretório de espécie por país.</returns>
        public static CountrySpeciesDirectory LoadCountrySpeciesDirectory(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            CountrySpeciesDirectory value = null;
            string cacheKey = "CountrySpeciesDirectory." + id.ToString("N");
            lock (Locker.Lock(cacheKey))
            {
                value = Global.Cache[cacheKey] as CountrySpeciesDirectory;
                if (value == null)
                {
                    try
                    {
                        // A null or failed load caches an empty placeholder, hidden by the Id test
                        // on return.
                        value = Global.CallAPI(r => r.LoadCountrySpeciesDirectory(id), true) ?? new CountrySpeciesDirectory();
                    }
                    catch
                    {
                        value = new CountrySpeciesDirectory();
                    }
                    Global.Cache.Add(cacheKey, value, value.Id.ToString("N"));
                }
            }
            return (value.Id == id) ? value : null;
        }

        /// <summary>
        /// Lista todos os países.
        /// </summary>
        /// <param name="onResponse">Response action</param>
        public static void ListCountriesAsync(Action<Guid[], Exception> onResponse)
        {
            // The queued work calls onResponse while it still holds the lock for "Countries.List",
            // so a slow callback delays other requests for the list; onResponse is called
            // directly, so a null callback throws inside the queued work.
            Global.ThreadPool.Enqueue(() =>
            {
                string cacheKey = "Countries.List";
                lock (Locker.Lock(cacheKey))
                {
                    Guid[] countries = Global.Cache[cacheKey] as Guid[];
                    if (countries == null)
                    {
                        try
                        {
                            // Only the two fault types below are caught; other exceptions,
                            // including one thrown by the success callback, are not handled here.
                            countries = Global.CallAPI(r => r.ListCountries(), true);
                            // The list is stored with the single extra string
                            // "Countries.ListChanged".
                            Global.Cache.Add(cacheKey, countries, "Countries.ListChanged");
                            onResponse(countries, null);
                        }
                        catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
                        {
                            // Faults are reported with a null list and nothing is cached, so the
                            // next request tries the service again.
                            onResponse(null, ex);
                        }
                        catch (System.ServiceModel.FaultException<NoahException> ex)
                        {
                            onResponse(null, ex);
                        }
                    }
                    else
                    {
                        onResponse(countries, null);
                    }
                }
            });
        }

        /// <summary>
        /// Lista os identificadores dos tipos de documentos de um país.
        /// </summary>
        /// <param name="idCountry">Identificador único do país.</param>
        /// <param name="onResponse">Response action</param>
        public static void ListCountryTypeDocumentsAsync(Guid idCountry, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // One entry per country, e.g. "Countries.ListTypeDocuments." plus the country's
                // 32-digit id.
                string cacheKey = "Countries.ListTypeDocuments." + idCountry.ToString("N");
                lock (Locker.Lock(cacheKey))
                {
                    Guid[] coutryTypeDocumentIds = Global.Cache[cacheKey] as Guid[];
                    if (coutryTypeDocumentIds == null)
                    {
                        try
                        {
                            coutryTypeDocumentIds = Global.CallAPI(r => r.ListCountryTypeDocuments(idCountry), true);
                            // The country id in N form is the only extra string.
                            Global.Cache.Add(cacheKey, coutryTypeDocumentIds, idCountry.ToString("N"));
                            onResponse(coutryTypeDocumentIds, null);
                        }
                        catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
                        {
                            // Faults give a null list and leave the cache unchanged.
                            onResponse(null, ex);
                        }
                        catch (System.ServiceModel.FaultException<NoahException> ex)
                        {
                            onResponse(null, ex);
                        }
                    }
                    else
                    {
                        onResponse(coutryTypeDocumentIds, null);
                    }
                }
            });
        }

        /// <summary>
        /// Lista os identificadores dos diretórios de espécies de um país junto com a lista de espécies da espécie.
        /// </summary>
        /// <param name="idCountry">Identificador único do país.</param>
        /// <param name="idSpecies">Identificadores únicos das espécies.</param>
        /// <param name="onResponse">Response action</param>
        public static void ListCountrySpeciesDirectoriesAsync(Guid idCountry, Guid[] idSpecies, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // Species ids are joined in their default hyphenated form inside brackets, and a
                // null array gives "[]"; the order of the ids is part of the key, so the same
                // species in another order is cached separately.
                string cacheKey = "Countries.ListSpeciesDirectories." + idCountry.ToString("N") + ".[" + string.Join(",", idSpecies ?? new Guid[0]) + "]";
                lock (Locker.Lock(cacheKey))
                {
                    Guid[] countrySpeciesDirectories = Global.Cache[cacheKey] as Guid[];
                    if (countrySpeciesDirectories == null)
                    {
                        try
                        {
                            // idSpecies is passed to the service as given, including null.
                            countrySpeciesDirectories = Global.CallAPI(r => r.ListCountrySpeciesDirectories(idCountry, idSpecies), true);

                            var parentIds = new System.Collections.Generic.List<string>();
                            // A null result makes this loop throw a NullReferenceException, which
                            // the fault catches below don't handle.
                            foreach (var item in countrySpeciesDirectories)
                            {
                                parentIds.Add(item.ToString("N"));
                            }
                            // Besides each returned directory id, the extra strings include a
                            // "ListSpeciesDirectory." string for the country and the country id
                            // itself, all in N form.
                            parentIds.Add("ListSpeciesDirectory." + idCountry.ToString("N"));
                            parentIds.Add(idCountry.ToString("N"));

                            Global.Cache.Add(cacheKey, countrySpeciesDirectories, parentIds.ToArray());
                            // The callback runs after caching and while the key's lock is held.
                            onResponse(countrySpeciesDirectories, null);
                        }
                        catch (System.ServiceModel.FaultException<AccessDeniedException> ex)
                        {
                            // Faults give a null list and nothing is cached.
                            onResponse(null, ex);
                        }
                        catch (System.ServiceModel.FaultException<NoahException> ex)
                        {
                            onResponse(null, ex);
                        }
                    }
                    else
                    {
                        onResponse(countrySpeciesDirectories, null);
                    }
                }
            });
        }
    }
}
