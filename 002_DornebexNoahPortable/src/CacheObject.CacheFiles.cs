using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dornebex.Noah.Portable.NoahWebService;
using Newtonsoft.Json;
using File = System.IO.File;
using Directory = System.IO.Directory;

namespace Dornebex.Noah.Portable
{
    public static partial class CacheObject
    {
        private static readonly object flushLock = new object();

        /// <summary>
        /// The labels (characterization types) of the species, from cache; on a miss each species'
        /// labels are asked of the second service and cached under the species' id. A failed call
        /// is logged, gives no labels for that species and is not cached.
        /// </summary>
        public static IEnumerable<SpeciesLabelLite> ListSpeciesLabels(IEnumerable<Guid> idsSpecies)
        {
            var ret = new List<SpeciesLabelLite>();
            foreach (var idSpecies in idsSpecies)
            {
                string cacheKey = "SpeciesLabels." + idSpecies.ToString("N");
                lock (Locker.Lock(cacheKey))
                {
                    var labels = Global.Cache[cacheKey] as SpeciesLabelLite[];
                    if (labels == null)
                    {
                        try
                        {
                            labels = Global.ListSpeciesLabels(idSpecies).ToArray();
                            Global.Cache.Add(cacheKey, labels, idSpecies.ToString("N"));
                        }
                        catch (Exception ex)
                        {
                            Global.Log(ex);
                            labels = new SpeciesLabelLite[0];
                        }
                    }
                    ret.AddRange(labels);
                }
            }
            return ret;
        }

        /// <summary>
        /// The folder where accessions are written, a file each (named by its id, in JSON), for the
        /// gateway that builds characterization files from them: those that the cache holds
        /// (FlushCacheFilesAsync), or those of a characterization (WriteAccessionFilesAsync).
        /// </summary>
        public static string AccessionLocation
        {
            get
            {
                return Path.Combine(Global.GetLocalDataDirectory(), "Accessions_" + Global.Company.Id.ToString("N").ToUpper());
            }
        }

        /// <summary>
        /// Writes into AccessionLocation the accessions that the cache holds and that have no file
        /// there yet; with overwrite, every one of them, so that the files hold them as last
        /// loaded. One flush writes at a time.
        /// </summary>
        public static Task FlushCacheFilesAsync(bool overwrite = false)
        {
            var folder = AccessionLocation;
            return Task.Run(() =>
            {
                lock (flushLock)
                {
                    Directory.CreateDirectory(folder);
                    foreach (var accession in Global.Cache.ValuesOf<Accession>().Where(x => x.Id != Guid.Empty))
                    {
                        var file = Path.Combine(folder, accession.Id.ToString("N") + ".json");
                        if (overwrite || !File.Exists(file))
                            File.WriteAllText(file, JsonConvert.SerializeObject(accession));
                    }
                }
            });
        }

        /// <summary>
        /// Leaves in AccessionLocation the files of the accessions given and no others, so that a
        /// characterization file asked of the gateway names those accessions alone.
        /// </summary>
        public static Task WriteAccessionFilesAsync(IEnumerable<Accession> accessions)
        {
            var folder = AccessionLocation;
            return Task.Run(() =>
            {
                lock (flushLock)
                {
                    Directory.CreateDirectory(folder);
                    foreach (var file in Directory.GetFiles(folder, "*.json"))
                        File.Delete(file);
                    foreach (var accession in accessions)
                        File.WriteAllText(Path.Combine(folder, accession.Id.ToString("N") + ".json"), JsonConvert.SerializeObject(accession));
                }
            });
        }
    }
}
