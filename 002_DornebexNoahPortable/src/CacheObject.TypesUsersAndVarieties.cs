using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using p = Dornebex.Noah.Portable;

namespace Dornebex.Noah.Portable {
    /// <summary>
    /// Caché de objetos en Noah.
    /// </summary>
    public static partial class CacheObject {
        #region Methods

        /// <summary>
        /// Lista las etiquetas de los proveedores de tipos.
        /// </summary>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeProviderAsync(Action<Guid[], Exception> onResponse) {
            // Only the two fault types below are reported to onResponse. Any other exception
            // escapes the queued work item, and the callback is never invoked.
            Global.ThreadPool.Enqueue(() => {
                var key = "TypeProvider.List";
                // Lookup and load are not locked, so two callers missing at once can both call the
                // service.
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesProvider(), true);
                        // The list is evicted through the "TypeProvider.ListChanged" tag rather
                        // than through any id.
                        Global.Cache.Add(key, result, "TypeProvider.ListChanged");
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Obtiene la información de una TypeScale.
        /// </summary>
        /// <param name="id">Identificador de la TypeScale.</param>
        /// <returns>La información de la TypeScale solicitada.</returns>
        public static TypeScale LoadTypeScale(Guid? id) {
            // Both null and Guid.Empty return null without touching the cache or the service.
            if (id == null || id == Guid.Empty) {
                return null;
            }
            TypeScale result = null;
            var key = "TypeScale." + id.Value.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeScale;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadTypeScale(id.Value), true) ?? new TypeScale();
                    } catch {
                        // Failures are cached as an empty placeholder so repeated requests for a
                        // missing or denied id do not call the service again. The id check on
                        // return turns that placeholder into null.
                        result = new TypeScale();
                    }
                    // The entry is tied to the requested id, so invalidating this id also evicts a
                    // cached failure placeholder.
                    Global.Cache.Add(key, result, id.Value.ToString("N"));
                }
            }
            // Returns null both for a cached failure and for a reply whose Id differs from the
            // requested one.
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Lista las etiquetas de las TypeScale que pueden ser utilizadas.
        /// </summary>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeScaleAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                var key = "TypeScale.List";
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesScale(), true);
                        Global.Cache.Add(key, result, "TypeScale.ListChanged");
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Obtiene la información de una especie.
        /// </summary>
        /// <param name="id">Identificador de la especie.</param>
        /// <returns>La información de la especie solicitada.</returns>
        public static TypeSpecies LoadTypeSpecies(Guid id) {
            // Guid.Empty returns null without a cache entry or a service call.
            if (id == Guid.Empty) {
                return null;
            }
            TypeSpecies result = null;
            var key = "TypeSpecies." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeSpecies;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadTypeSpecies(id), true) ?? new TypeSpecies();
                    } catch {
                        result = new TypeSpecies();
                    }
                    // The dependency is the requested id, so invalidating it also drops a failure
                    // placeholder.
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Lista los identificadores de las especies que tiene un género.
        /// </summary>
        /// <param name="idGenus">Identificador del género.</param>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeSpeciesAsync(Guid idGenus, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                // Each genus gets its own list entry and its own list-changed tag.
                var key = "TypeSpecies.List." + idGenus.ToString("N");
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesSpecies(idGenus), true);
                        Global.Cache.Add(key, result, "TypeSpecies.ListChanged." + idGenus.ToString("N"));
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Obtiene la información de una subespecie.
        /// </summary>
        /// <param name="id">Identificador de la subespecie.</param>
        /// <returns>La información de la subespecie solicitada.</returns>
        public static TypeSubspecies LoadTypeSubspecies(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            TypeSubspecies result = null;
            var key = "TypeSubspecies." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeSubspecies;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadTypeSubspecies(id), true) ?? new TypeSubspecies();
                    } catch {
                        result = new TypeSubspecies();
                    }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Lista los identificadores de las subespecies que tiene una especie.
        /// </summary>
        /// <param name="idSpecies">Identificador de la especie.</param>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeSubspeciesAsync(Guid idSpecies, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                // Keyed and tagged per species, so a change to one species' subspecies leaves the
                // others cached.
                var key = "TypeSubspecies.List." + idSpecies.ToString("N");
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesSubspecies(idSpecies), true);
                        Global.Cache.Add(key, result, "TypeSubspecies.ListChanged." + idSpecies.ToString("N"));
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Obtiene la información de una sub subespecie.
        /// </summary>
        /// <param name="id">Identificador de la sub subespecie.</param>
        /// <returns>La información de la sub subespecie solicitada.</returns>
        public static TypeSubsubspecies LoadTypeSubsubspecies(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            TypeSubsubspecies result = null;
            var key = "TypeSubsubspecies." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeSubsubspecies;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadTypeSubsubspecies(id), true) ?? new TypeSubsubspecies();
                    } catch {
                        result = new TypeSubsubspecies();
                    }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Lista los identificadores de las sub subespecies que tiene una subespecie.
        /// </summary>
        /// <param name="idSubspecies">Identificador de la subespecie.</param>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeSubsubspeciesAsync(Guid idSubspecies, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                // Keyed and tagged per subspecies.
                var key = "TypeSubsubspecies.List." + idSubspecies.ToString("N");
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesSubsubspecies(idSubspecies), true);
                        Global.Cache.Add(key, result, "TypeSubsubspecies.ListChanged." + idSubspecies.ToString("N"));
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Obtiene la información de un tipo de mejora.
        /// </summary>
        /// <param name="id">Identificador del tipo de mejora.</param>
        /// <returns>La información del tipo de mejora solicitado.</returns>
        public static TypeImprovement LoadTypeImprovement(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            TypeImprovement result = null;
            var key = "TypeImprovement." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeImprovement;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadTypeImprovement(id), true) ?? new TypeImprovement();
                    } catch {
                        result = new TypeImprovement();
                    }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Lista todos los identificadores de tipos de mejora.
        /// </summary>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListTypeImprovementAsync(Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                var key = "TypeImprovement.List";
                var result = Global.Cache[key] as Guid[];
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.ListTypesImprovement(), true);
                        Global.Cache.Add(key, result, "TypeImprovement.ListChanged");
                        onResponse(result, null);
                    } catch (FaultException<AccessDeniedException> ex) {
                        onResponse(null, ex);
                    } catch (FaultException<NoahException> ex) {
                        onResponse(null, ex);
                    }
                } else
                    onResponse(result, null);
            });
        }

        /// <summary>
        /// Carga información de una serie de tipos de mejora.
        /// </summary>
        /// <param name="ids">Identificadores de los tipos de mejora a cargar.</param>
        /// <returns>Resultado de la operación.</returns>
        public static TypeImprovement[] LoadImprovements(Guid[] ids) {
            // A null or empty id array returns null, not an empty array.
            if (ids == null || ids.Length == 0) {
                return null;
            }
            TypeImprovement[] result = null;
            // The ids are sorted before being joined, so {B, A} and {A, B} share one entry. The
            // cached array keeps the order of whichever call filled it first. Duplicate ids appear
            // in both the key and the result.
            var key = "Improvements." + string.Join(",", from x in ids orderby x select x);
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as TypeImprovement[];
                if (result == null) {
                    try {
                        // Empty ids and failed loads come back null from LoadTypeImprovement and
                        // are dropped, so the result can be shorter than ids.
                        result = (from x in ids select LoadTypeImprovement(x) into type where type != null select type).ToArray();
                    } catch {
                        result = new TypeImprovement[0];
                    }
                    // The batch depends on every member id plus the list-changed tag. A change to
                    // any one of them evicts the whole batch.
                    var depends = (from x in ids select x.ToString("N")).ToList();
                    depends.Add("TypeImprovement.ListChanged");
                    Global.Cache.Add(key, result, depends.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Obtiene la información de un usuario.
        /// </summary>
        /// <param name="id">Identificador del usuario.</param>
        /// <returns>La información del usuario solicitado.</returns>
        public static User LoadUser(Guid id) {
            // Guid.Empty is not rejected here. It is looked up like any other id and cached.
            User result = null;
            var key = "User." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as User;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadUser(id), true) ?? new User();
                    } catch {
                        result = new User();
                    }
                    Global.Cache.Add(key, result, id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Permite obtener los indicadores de operatividad de un usuario.
        /// </summary>
        /// <param name="idUser">Identificador del usuario.</param>
        /// <returns>Indicadores de operatividad del usuario.</returns>
        public static User.Operativity LoadUserOperativity(Guid idUser) {
            if (idUser == Guid.Empty) {
                // An empty id yields a new default object each call. It is not cached and is never
                // null.
                return new User.Operativity();
            }
            User.Operativity result = null;
            var key = "LoadUserOperativity." + idUser.ToString("N");
            // There is no per-key lock here, so concurrent misses can each call the service.
            result = Global.Cache[key] as User.Operativity;
            if (result == null) {
                try {
                    result = Global.CallAPI((x) => x.LoadUserOperativity(idUser), true);
                } catch {
                }
                // A failed call and a null reply both end up as a default object. That default is
                // cached, so it is not retried until the user id is invalidated.
                if (result == null) {
                    result = new User.Operativity();
                }
                Global.Cache.Add(key, result, idUser.ToString("N"));
            }
            return result;
        }

        /// <summary>
        /// Obtiene la información de un rol.
        /// </summary>
        /// <param name="id">Identificador del rol.</param>
        /// <returns>La información del rol solicitado.</returns>
        public static Role LoadRole(Guid id) {
            // Guid.Empty is not rejected and goes to the service like any other id.
            Role result = null;
            var key = "Role." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as Role;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadRole(id), true) ?? new Role();
                    } catch {
                        result = new Role();
                    }
                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }
            // Returns null for a cached failure placeholder or a mismatched reply.
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Obtiene la información de una variedad.
        /// </summary>
        /// <param name="id">Identificador de la variedad.</param>
        /// <returns>La información de la variedad solicitada.</returns>
        public static VarietyZ LoadVarietyZ(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            VarietyZ result = null;
            var key = "VarietyZ." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as VarietyZ;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadVarietyZ(id), true);
                        // A null reply from the service throws here, and the catch turns it into a
                        // cached placeholder. Denominations already added before a failure stay
                        // cached.
                        if (result.Denominations != null) {
                            foreach (var item in result.Denominations) {
                                // Each denomination is cached under the same key and tag that a
                                // single denomination load would use, so later lookups avoid
                                // another service call.
                                Global.Cache.Add("Denomination." + item.Id.ToString("N"), item, item.Id.ToString("N"));
                            }
                            // Seeds both denomination list variants under the exact key format
                            // that ListVarietyZDenominations builds, so either onlyEnabled value
                            // then hits the cache. For example, with onlyEnabled true the key ends
                            // in ".True" after the 32-digit id. The true variant holds only
                            // enabled ids; the false variant holds all of them.
                            Global.Cache.Add(string.Format("VarietyZ.Denominations.List.{0}.{1}", result.Id.ToString("N"), true.ToString()),
                                (from x in result.Denominations where x.Enabled select x.Id).ToArray(),
                                "VarietyZ.Denominations.ListChanged." + result.Id.ToString("N"));
                            Global.Cache.Add(string.Format("VarietyZ.Denominations.List.{0}.{1}", result.Id.ToString("N"), false.ToString()),
                                (from x in result.Denominations select x.Id).ToArray(),
                                "VarietyZ.Denominations.ListChanged." + result.Id.ToString("N"));
                        }
                    } catch {
                        result = new VarietyZ();
                    }
                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        /// <summary>
        /// Obtiene una variedad desde el código de referencia.
        /// </summary>
        /// <param name="code">Código de referencia.</param>
        /// <returns>La variedad asociada.</returns>
        public static VarietyZ LoadVarietyZByCode(string code) {
            VarietyZ result = null;
            // A null code throws before the lock is taken. The key uses the "Accession." prefix,
            // not "VarietyZ.".
            var key = "Accession." + code.ToString();
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as VarietyZ;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadVarietyZByCode(code), true);
                        if (result != null) {
                            // Only a non-null reply is cached, tied to both the variety id and the
                            // code. Misses and failures are not cached, so the next call asks the
                            // service again.
                            Global.Cache.Add(key, result, result.Id.ToString("N"), code.ToString());
                            return result;
                        }
                    } catch {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Obtiene la información de una variedad.
        /// </summary>
        /// <param name="id">Identificador de la variedad.</param>
        /// <returns>La variedad solicitado.</returns>
        public static VarietyZInfo LoadVarietyZInfo(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            VarietyZInfo result = null;
            var key = "VarietyZInfo." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as VarietyZInfo;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadVarietyZInfo(id), true) ?? new VarietyZInfo();
                    } catch {
                        result = new VarietyZInfo();
                    }
                    // Besides the variety id, the entry carries an extra "Info.IdVariety." tag, so
                    // info can be invalidated apart from the variety itself.
                    Global.Cache.Add(key, result, id.ToString("N"), "Info.IdVariety." + id.ToString("N"));
                }
            }
            // Info is matched on IdVariety, not on an Id property.
            return (result.IdVariety == id) ? result : null;
        }

        /// <summary>
        /// Lista los identificadores de denominaciones de una variedad.
        /// </summary>
        /// <param name="idVariety">Identificador de la variedad.</param>
        /// <param name="onlyEnabled">Filtro para habilitado.</param>
        /// <param name="onResponse">Acción a realizar al terminar la operación.</param>
        public static void ListVarietyZDenominationsAsync(Guid idVariety, bool onlyEnabled, Action<Guid[], Exception> onResponse) {
            Global.ThreadPool.Enqueue(() => {
                // The error argument is always null. A failed load reaches the callback only as a
                // null array.
                onResponse(ListVarietyZDenominations(idVariety, onlyEnabled), null);
            });
        }

        /// <summary>
        /// Lista los identificadores de denominaciones de una variedad.
        /// </summary>
        /// <param name="idVariety">Identificador de la variedad.</param>
        /// <param name="onlyEnabled">Filtro para habilitado.</param>
        public static Guid[] ListVarietyZDenominations(Guid idVariety, bool onlyEnabled) {
            // Guid.Empty returns null without a service call.
            if (idVariety == Guid.Empty) {
                return null;
            }
            var key = string.Format("VarietyZ.Denominations.List.{0}.{1}", idVariety.ToString("N"), onlyEnabled.ToString());
            var result = Global.Cache[key] as Guid[];
            if (result == null) {
                try {
                    // There is no per-key lock, so concurrent misses may each call the service.
                    result = Global.CallAPI((x) => x.ListVarietyZDenominations(idVariety, onlyEnabled), true);
                    Global.Cache.Add(key, result, "VarietyZ.Denominations.ListChanged." + idVariety.ToString("N"));
                } catch {
                    // Failures return null and are not cached, so the next call retries.
                    return null;
                }
            } else
                return result;
            return result;
        }

        /// <summary>
        /// Lista los nombres de denominaciones de una variedad.
        /// </summary>
        /// <param name="id">Identificador de la variedad.</param>
        public static string GetVarietyZDenominations(Guid? id) {
            // Both a null id and Guid.Empty return null.
            if (id == null || id.Value == Guid.Empty) {
                return null;
            }
            var key = "GetVarietyZDenominations." + id.Value.ToString("N");
            var result = "";
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as string;
                // An empty string counts as a miss, so a result that is empty or has no
                // denominations is recomputed on every call.
                if (string.IsNullOrEmpty(result)) {
                    var array = ListVarietyZDenominations(id.Value, true);
                    List<string> list = new List<string>();
                    // When the variety has no enabled denominations, nothing is cached and the
                    // method returns null.
                    if (array != null && array.Length > 0) {
                        foreach (var item in array) {
                            var obj = LoadDenomination(item);
                            if (obj != null) {
                                list.Add(obj.Name);
                            }
                        }
                        // Names keep the order of the id list, and repeats are dropped. For
                        // example, "A", "B", "A" gives "A, B".
                        result = string.Join(", ", (from x in list select x).Distinct().ToArray());
                        // The joined names are tied only to the variety id.
                        Global.Cache.Add(key, result, id.Value.ToString("N"));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lista los identificadores de las entradas relacionadas a la variedad.
        /// </summary>
        /// <param name="id">Identificador de la variedad.</param>
        public static Guid[] ListVarietyZAccessions(Guid id) {
            if (id == Guid.Empty) {
                return null;
            }
            var key = "VarietyZ.Accessions.List." + id.ToString("N");
            var result = Global.Cache[key] as Guid[];
            if (result == null) {
                try {
                    result = Global.CallAPI((x) => x.ListVarietyZAccessions(id), true);
                    Global.Cache.Add(key, result, "VarietyZ.Accessions.ListChanged." + id.ToString("N"));
                } catch {
                    // Unlike the denomination list, a failure here returns an empty array rather
                    // than null. It is not cached, so the next call retries.
                    return new Guid[0];
                }
            } else
                return result;
            return result;
        }

        /// <summary>
        /// Permite obtener la información de un precio de variedad.
        /// </summary>
        /// <param name="id">Identificador del precio de variedad.</param>
        /// <returns>El precio de variedad solicitado.</returns>
        public static VarietyPrice LoadVarietyPrice(Guid id) {
            // Guid.Empty returns null before any cache or service access.
            if (id == Guid.Empty) {
                return null;
            }
            VarietyPrice result = null;
            var key = "VarietyPrice." + id.ToString("N");
            lock (Locker.Lock(key)) {
                result = Global.Cache[key] as VarietyPrice;
                if (result == null) {
                    try {
                        result = Global.CallAPI((x) => x.LoadVarietyPrice(id), true) ?? new VarietyPrice();
                    } catch {
                        result = new VarietyPrice();
                    }
                    // Tied to the loaded object's Id. A failed load caches a placeholder that the
                    // id check below turns into null.
                    Global.Cache.Add(key, result, result.Id.ToString("N"));
                }
            }
            return (result.Id == id) ? result : null;
        }

        #endregion Methods
    }
}
