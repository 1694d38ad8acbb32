/*
 * Read-through cache over the web service for clients, contacts, addresses, company data,
 * pathogens, pathogen-species links, trials and directory listings. Synchronous loaders build a
 * string key, take a per-key lock from Locker, read Global.Cache, and only on a miss call
 * Global.CallAPI and store the result with a set of dependency strings. Most single-object loaders
 * cache a blank placeholder when the call throws, then hand back null by comparing ids. The Async
 * list methods run on Global.ThreadPool and report through an (ids, exception) callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using UtilitiesLibrary.Data;

namespace Dornebex.Noah.Portable
{
    public static partial class CacheObject
    {
        /// <summary>
        /// Looks up directory listings for a batch of (id, object type, filters) tuples and caches
        /// the whole answer under one key. Each tuple's Guid is passed to the cache as a
        /// dependency.
        /// </summary>
        public static DirectoryInfo[] ListDirectoryInfoByObjectType(Tuple<Guid, DirectoryInfoObjectType, FileMetadataFilter[]>[] ids)
        {
            // A null or empty batch returns null without touching the cache or the service.
            if (ids== null || !ids.Any())
                return null;

            DirectoryInfo[] r = null;
            
            // The key is an MD5 hex of the JSON form of the whole array, so tuple order matters.
            // [(A,…),(B,…)] and [(B,…),(A,…)] produce different keys and are cached separately.
            var hash = Cryptography.ToHexMD5(JsonConvert.SerializeObject(ids));
            var key = $"{nameof(ListDirectoryInfoByObjectType)}.{hash}";
            // The per-key lock lets only one thread fetch a given batch at a time. A second caller
            // waits and then finds the entry in the cache.
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as DirectoryInfo[];
                if (r == null)
                {
                    // Unlike the single-object loaders, a failure caches nothing and leaves r
                    // null. The caller gets null, and the next call tries the service again.
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListDirectoryInfoByObjectType(ids));
                        Global.Cache.Add(key, r, ids.Select(x => x.Item1.ToString("N")).ToArray());
                    }
                    catch (Exception ) { }
                }
            }

            return r;
        }

        /// <summary>
        /// Returns the client with this id, or null. A miss is fetched once under a per-key lock
        /// and stored under "Client.&lt;32 hex digits&gt;".
        /// </summary>
        public static Dornebex.Noah.Portable.NoahWebService.Client LoadClient(Guid id)
        {
            // Guid.Empty is rejected up front. The check also keeps it out of the key and the
            // final id comparison.
            if (id == Guid.Empty)
                return null;

            Dornebex.Noah.Portable.NoahWebService.Client r = null;
            var key = $"{typeof(Dornebex.Noah.Portable.NoahWebService.Client).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Dornebex.Noah.Portable.NoahWebService.Client;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadClient(id));
                    }
                    catch
                    {
                        r = new Dornebex.Noah.Portable.NoahWebService.Client();
                    }
                    // The dependency is the Id of the object actually stored. For a placeholder,
                    // this is whatever Id the blank object carries.
                    Global.Cache.Add(key, r, r.Id.ToString("N"));
                }
            }
            // Only an object whose Id equals the requested id is returned. A cached placeholder
            // with a different Id therefore comes back as null.
            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Same read-through and placeholder pattern as LoadClient, keyed "ClientContact.&lt;id as
        /// N&gt;".
        /// </summary>
        public static Dornebex.Noah.Portable.NoahWebService.ClientContact LoadClientContact(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Dornebex.Noah.Portable.NoahWebService.ClientContact r = null;
            var key = $"{typeof(Dornebex.Noah.Portable.NoahWebService.ClientContact).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Dornebex.Noah.Portable.NoahWebService.ClientContact;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadClientContact(id));
                    }
                    catch
                    {
                        r = new Dornebex.Noah.Portable.NoahWebService.ClientContact();
                    }
                    Global.Cache.Add(key, r, r.Id.ToString("N"));
                }

            }

            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Same read-through and placeholder pattern for addresses, keyed "ClientAddress.&lt;id as
        /// N&gt;".
        /// </summary>
        public static Dornebex.Noah.Portable.NoahWebService.ClientAddress LoadClientAddress(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Dornebex.Noah.Portable.NoahWebService.ClientAddress r = null;
            var key = $"{typeof(ClientAddress).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Dornebex.Noah.Portable.NoahWebService.ClientAddress;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadClientAddress(id));
                    }
                    catch
                    {
                        r = new Dornebex.Noah.Portable.NoahWebService.ClientAddress();
                    }
                    Global.Cache.Add(key, r, r.Id.ToString("N"));
                }
            }
            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Queues the lookup and returns at once. onResponse runs on the pool thread with either
        /// the id array and null, or null and the fault.
        /// </summary>
        public static void ListClientAsync(bool onlyEnabled, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // bool formats as "True" or "False", so onlyEnabled = true reads and writes
                // "Clients.List.True". The enabled and all lists are cached separately.
                var key = $"Clients.List.{onlyEnabled}";
                // No lock is taken here. Two concurrent misses can both reach the service, and
                // each adds its own result under the same key.
                var r =  Global.Cache[key] as Guid[];
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListClients(onlyEnabled));
                        // Every entry from this method depends on the single string
                        // "Clients.ListChanged", not on individual client ids.
                        Global.Cache.Add(key, r, $"Clients.ListChanged");
                        onResponse.Invoke(r, null);
                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                }
                else
                    onResponse.Invoke(r, null);

            });
        }

        /// <summary>
        /// The key embeds every search argument verbatim. For example, filter "ab", any-word true
        /// and include-disabled false give "Clients.ListAdvanced.&lt;type N&gt;.ab.True.False". A
        /// null filter leaves an empty segment between the dots.
        /// </summary>
        public static void ListClientsAdvancedAsync(Guid idTypeClient, string filter, bool anySearchWord, bool includeDisabled, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                var key = $"{typeof(Dornebex.Noah.Portable.NoahWebService.Client).Name}s.ListAdvanced.{idTypeClient.ToString("N")}.{filter}.{anySearchWord}.{includeDisabled}";
                var r = Global.Cache[key] as Guid[];
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListClientsAdvanced(idTypeClient, filter, anySearchWord, includeDisabled));
                        // The dependency string "Clients.ListChanged" matches the one
                        // ListClientAsync uses, so both kinds of client list share it.
                        Global.Cache.Add(key, r, $"{typeof(Dornebex.Noah.Portable.NoahWebService.Client).Name}s.ListChanged");
                        onResponse.Invoke(r, null);
                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                }
                else
                    onResponse.Invoke(r, null);

            });

        }

        /// <summary>
        /// Lists contact ids for one client. Entries for every client share the dependency
        /// "ClientContact.ListChanged".
        /// </summary>
        public static void ListClientContactsAsync(Guid idClient, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                var key = $"{typeof(ClientContact).Name}.List.{idClient.ToString("N")}";
                var r = Global.Cache[key] as Guid[];
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListClientContacts(idClient));
                        Global.Cache.Add(key, r, $"{typeof(ClientContact).Name}.ListChanged");
                        onResponse.Invoke(r, null);
                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                }
                else
                    onResponse.Invoke(r, null);

            });
        }

        public static void ListClientAddressAsync(Guid idClient, Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                // The client id is interpolated with the default Guid format, which includes
                // hyphens, unlike the "N" format used by the other keys. Any code that builds this
                // key elsewhere must format it the same way.
                var key = $"{typeof(ClientAddress).Name}.List.{idClient}";
                var r = Global.Cache[key] as Guid[];
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListClientAddress(idClient));
                        Global.Cache.Add(key, r, $"{typeof(ClientAddress).Name}.ListChanged");
                        onResponse.Invoke(r, null);
                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse.Invoke(null, ex);
                    }
                }
                else
                    onResponse.Invoke(r, null);

            });
        }

        /// <summary>
        /// Returns company data for a data definition within the current Global.Company. It returns
        /// null when there is no current company.
        /// </summary>
        public static CompanyData LoadCompanyData(Guid idDataDefinition)
        {
            if (idDataDefinition == Guid.Empty || Global.Company == null)
                return null;

            CompanyData r = null;
            // The current company's id is part of the key, so switching company reads and fills
            // separate entries rather than reusing another company's data.
            var key = $"{typeof(CompanyData).Name}.{idDataDefinition.ToString("N")}.{Global.Company.Id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as CompanyData;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadCompanyData(idDataDefinition));
                    }
                    catch
                    {
                        r = new CompanyData();
                    }
                    // The dependency string is "<definition N>.<company N>", built from the
                    // requested ids rather than from the returned object.
                    Global.Cache.Add(key, r, idDataDefinition.ToString("N") + "." + Global.Company.Id.ToString("N"));
                }
            }

            // Both ids must match the requested definition and the current company. A blank
            // placeholder from a failed call fails this check and yields null.
            return r.IdDataDefinition == idDataDefinition && r.IdCompany == Global.Company.Id ? r : null;
        }

        /// <summary>
        /// Read-through loader for one pathogen, keyed "Pathogen.&lt;id as N&gt;", using the same
        /// placeholder-on-failure rule as the client loaders.
        /// </summary>
        public static Pathogen LoadPathogen(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Pathogen r = null;
            var key = $"{typeof(Pathogen).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Pathogen;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadPathogen(id));
                    }
                    catch
                    {
                        r = new Pathogen();
                    }
                    Global.Cache.Add(key, r, r.Id.ToString("N"));
                }
            }

            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Loads the full pathogen id list. The key has no parameters, so there is a single cached
        /// list with dependency "Pathogen.ListChanged".
        /// </summary>
        public static void ListPathogensAsync(Action<Guid[], Exception> onResponse)
        {
            Global.ThreadPool.Enqueue(() =>
            {
                string key = $"{typeof(Pathogen).Name}.List";
                var r = Global.Cache[key] as Guid[];
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListPathogens());
                        Global.Cache.Add(key, r, $"{typeof(Pathogen).Name}.ListChanged");
                        onResponse.Invoke(r, null);
                    }
                    catch (FaultException<AccessDeniedException> ex)
                    {
                        onResponse.Invoke(null, ex);
                        // The return only ends the queued lambda early, after the error has been
                        // reported.
                        return;
                    }
                    catch (FaultException<NoahException> ex)
                    {
                        onResponse.Invoke(null, ex);
                        return;
                    }
                }
                else
                    onResponse.Invoke(r, null);

            });
        }

        /// <summary>
        /// Synchronous and unlocked. It returns the cached array, or fetches it, or returns null
        /// when the service raises either known fault type. Other exception types are not caught
        /// here and reach the caller.
        /// </summary>
        public static Guid[] ListTypesSpeciesPathogens(Guid idSpecies)
        {
            // Guid.Empty is not rejected. It simply produces the key "Species.ListPathogens."
            // followed by 32 zeros.
            string key = $"Species.ListPathogens.{idSpecies.ToString("N")}";
            var r = Global.Cache[key] as Guid[];
            if (r == null)
            {
                try
                {
                    r = Global.CallAPI((IWebService x) => x.ListTypesSpeciesPathogens(idSpecies));
                    // The dependencies are the pathogen-list-changed string plus each returned id
                    // in N format. Two returned ids give three dependency strings.
                    List<string> depends = new List<string>();
                    depends.Add($"{typeof(Pathogen).Name}.ListChanged");
                    foreach (var t in r)
                        depends.Add(t.ToString("N"));
                    Global.Cache.Add(key, r, depends.ToArray());
                }
                catch (FaultException<AccessDeniedException>)
                {
                    return null;
                }
                catch (FaultException<NoahException>)
                {
                    return null;
                }
            }
            return r;
        }

        /// <summary>
        /// Loads a pathogen-species record by its own id, and returns null unless the cached or
        /// fetched record's Id matches.
        /// </summary>
        public static PathogenSpecies LoadPathogenSpecies(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            PathogenSpecies r = null;
            var key = $"{typeof(Pathogen).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as PathogenSpecies;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadPathogenSpecies(id));
                    }
                    catch
                    {
                        r = new PathogenSpecies();
                    }
                    Global.Cache.Add(key, r, r.Id.ToString("N"));
                }
            }

            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Looks up the link between one pathogen and one species. Both ids must be non-empty.
        /// </summary>
        public static PathogenSpecies LoadPathogenSpeciesByData(Guid idPathogen, Guid idSpecies)
        {
            if (idPathogen == Guid.Empty || idSpecies == Guid.Empty)
                return null;

            PathogenSpecies r = null;
            // The two ids are written back to back with no separator. The key is "Pathogen."
            // followed by 64 hex digits: the pathogen's 32, then the species' 32.
            var key = $"{typeof(Pathogen).Name}.{idPathogen.ToString("N")}{idSpecies.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as PathogenSpecies;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadPathogenSpeciesByData(idPathogen, idSpecies));
                    }
                    catch
                    {
                        r = new PathogenSpecies();
                    }
                    // The dependency is built from the returned object's ids in the same order,
                    // pathogen then species.
                    Global.Cache.Add(key, r, r.IdPathogen.ToString("N") + r.IdSpecies.ToString("N"));
                }
            }

            // Both ids must match, so a placeholder or a record for a different pair yields null.
            return r.IdPathogen == idPathogen && r.IdSpecies == idSpecies ? r : null;
        }

        /// <summary>
        /// Read-through loader for a trial, using the same placeholder-on-failure rule as the other
        /// loaders.
        /// </summary>
        public static Trial LoadTrial(Guid id)
        {
            if (id == Guid.Empty)
                return null;

            Trial r = null;
            var key = $"{typeof(Trial).Name}.{id.ToString("N")}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Trial;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.LoadTrial(id));
                    }
                    catch (Exception)
                    {
                        r = new Trial();
                    }
                    // Unlike the client loaders, the dependency is the requested id rather than
                    // r.Id. A cached placeholder is therefore still associated with the trial it
                    // stands in for.
                    Global.Cache.Add(key, r, id.ToString("N"));
                }
            }

            return r.Id == id ? r : null;
        }

        /// <summary>
        /// Loads the requested parts of a trial's item tree as one cached tuple. The key combines
        /// the trial id with the three load flags, so each flag combination is cached separately.
        /// </summary>
        public static Tuple<TrialItemVarietyPlant[], TrialItemVarietyFruit[], TrialItemVarietyDataCollection[]> ListTrialItemsTreeLoaded(Guid id, bool loadPlants, bool loadFruits, bool loadDataCollection, Guid? idCancelSignal)
        {
            if (id == Guid.Empty)
                return null;

            Tuple<TrialItemVarietyPlant[], TrialItemVarietyFruit[], TrialItemVarietyDataCollection[]> r = null;
            // idCancelSignal is passed to the service but is not part of the key. Calls that
            // differ only in the signal share one cache entry.
            var key = $"{nameof(ListTrialItemsTreeLoaded)}.{id.ToString("N")}.{loadPlants}.{loadFruits}.{loadDataCollection}";
            lock (Locker.Lock(key))
            {
                r = Global.Cache[key] as Tuple<TrialItemVarietyPlant[], TrialItemVarietyFruit[], TrialItemVarietyDataCollection[]>;
                if (r == null)
                {
                    try
                    {
                        r = Global.CallAPI((IWebService x) => x.ListTrialItemsTreeLoaded(id, loadPlants, loadFruits, loadDataCollection, idCancelSignal));
                    }
                    catch (Exception )
                    {
                        // On any failure, a tuple of three nulls is cached and returned. Callers
                        // can therefore receive a non-null tuple whose items are all null.
                        r = new Tuple<TrialItemVarietyPlant[], TrialItemVarietyFruit[], TrialItemVarietyDataCollection[]>(null, null, null);
                    }
                    // Null arrays are replaced with empty ones, so the dependency query below can
                    // run even for the failure tuple.
                    var plants = r.Item1 ?? new TrialItemVarietyPlant[0];
                    var fruits = r.Item2 ?? new TrialItemVarietyFruit[0];
                    var dataCollections = r.Item3 ?? new TrialItemVarietyDataCollection[0];
                    // The dependencies gather, from each non-null item, its own Id and its parent
                    // reference: IdTrialItemVariety for plants and fruits, and IdParent for data
                    // collections. The trial id is added last. For example, one plant with Id P
                    // under variety V, and no fruits or data collections, gives {P, V, trial id}.
                    // For a failed call, only the trial id remains.
                    var dependencies = plants.Where(x => x != null).Select(x => x.Id).Union(plants.Where(x => x != null).Select(x => x.IdTrialItemVariety)).Union(fruits.Where(x => x != null).Select(x => x.Id)).Union(fruits.Where(x => x != null).Select(x => x.IdTrialItemVariety)).Union(dataCollections.Where(x => x != null).Select(x => x.Id)).Union(dataCollections.Where(x => x != null).Select(x => x.IdParent)).Union(new[] { id });
                    // Each Guid is formatted as N before being handed to the cache, matching the
                    // N-formatted dependency strings the other loaders use for single objects.
                    Global.Cache.Add(key, r, dependencies.Select(x => x.ToString("N")).Distinct().ToArray());
                }
            }
            // This returns whatever tuple is cached, including the all-null failure tuple. Null is
            // returned only for Guid.Empty.
            return r;
        }
    }
}
