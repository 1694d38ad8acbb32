using System;
using System.Collections.Generic;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;

namespace Dornebex.Noah.Portable
{
	public static partial class CacheObject
	{
		//! Permet de synchronizer la lecture en cache. Evite que plusieur appel vers le WCF soit lancé pour charger une donnée
		public static Tools.Synchronizer<String> Locker = new Tools.Synchronizer<string>();

		/// <summary>
		/// Returns the cached value, or on a miss records the id in list (creating it if null) for
		/// the next batch load and returns default(T). A cached null also counts as a miss.
		/// </summary>
		internal static T GetCachedValue<T>(ref HashSet<Guid> list, string cachePrefix, Guid idDataValue)
		{
			string cacheKey = cachePrefix + idDataValue.ToString("N");
			var data = (T)Global.Cache[cacheKey];
			if ((object)data == null)
			{
				// Ajoute l'identifiant pour l'appel du batch de chargement suivant
				if (list == null)
					list = new HashSet<Guid>();
				list.Add(idDataValue);

				return default(T);
			}
			else
				return data;
		}

		/// <summary>
		/// On a miss the list is fetched and cached under the "VarietyPrices.ListChanged"
		/// dependency, so invalidating that dependency drops the lists of every variety. On a
		/// service fault it returns null and caches nothing, so the next call asks again.
		/// </summary>
		public static Guid[] ListVarietyPrices(Guid idVariety)
	   {
		   string cacheKey = "VarietyPrices.List." + idVariety.ToString("N");

		   var data = Global.Cache[cacheKey] as Guid[];
		   if (data == null)
		   {
			   try
			   {
				   data = Global.CallAPI<Guid[]>(x => x.ListVarietyPrices(idVariety), true);
				   Global.Cache.Add(cacheKey, data, new String[]
				   {
								"VarietyPrices.ListChanged"
				   });
			   }
			   catch (System.ServiceModel.FaultException<AccessDeniedException>) { return null; }
			   catch (System.ServiceModel.FaultException<NoahException>) { return null; }
		   }

		   return data;
	   }

		/// <summary>
		/// loadList is passed by ref because GetDataValueMultipleFillToLoadParameters is a struct.
		/// Without ref, the dictionary created here would be lost on a copy. Duplicate ids collapse
		/// in the HashSet.
		/// </summary>
		private static void AddToDataValueMultipleQuery(DataType type, Guid id, ref GetDataValueMultipleFillToLoadParameters loadList)
		{
			HashSet<Guid> lst = null;

			if (loadList.toLoad == null)
				loadList.toLoad = new Dictionary<DataType, HashSet<Guid>>();
			if (loadList.toLoad.ContainsKey(type))
				lst = loadList.toLoad[type];
			else
			{
				lst = new HashSet<Guid>();
				loadList.toLoad.Add(type, lst);
			}

			lst.Add(id);
		}

		private struct GetDataValueMultipleFillToLoadParameters
		{
			public Dictionary<DataType, HashSet<Guid>> toLoad;
		}
	}
}
