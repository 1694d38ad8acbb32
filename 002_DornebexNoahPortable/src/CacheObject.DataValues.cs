using System;
using System.IO;
using File = System.IO.File;
using System.Runtime.ExceptionServices;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using UtilitiesLibrary.Data;
using UtilitiesLibrary.Data.SQLiteUtilities;

namespace Dornebex.Noah.Portable
{
	/// <summary>
	/// Provides cache management and data access through the web.
	/// </summary>
	public static partial class CacheObject
	{
		/// <summary>
		/// Returns the database containing data values.
		/// </summary>
		/// <returns></returns>
		private static SQLiteConnector GetDBDataValues()
		{
			if (dbDataValues == null)
			{
				// There is one database file per company, named by the company Id in upper-case
				// hex without dashes. The connection is kept in dbDataValues after first use, so a
				// later change of Global.Company does not switch files.
				var file = Path.Combine(Global.GetLocalDataDirectory(), "DataValues_" + Global.Company.Id.ToString("N").ToUpper() + ".sqlite");

				// Creates the database if it doesn't exist.
				if (File.Exists(file) == false)
				{
					// On a new file the schema is built before UserVersion is set to 1. If
					// creation stops partway, the file stays at version 0.
					SQLiteConnector.CreateDatabase(file, null, 0, System.Data.SQLite.SQLiteJournalModeEnum.Delete);
					dbDataValues = new SQLiteConnector(file, System.Data.SQLite.SynchronizationModes.Normal, false, true);
					dbDataValues.UserVersion = 0;
					// page_size only takes effect on a database with no tables yet or on the
					// VACUUM below, so it must come before the CREATE TABLE statements.
					dbDataValues.Execute("PRAGMA page_size = 8192;");
					dbDataValues.Execute("CREATE TABLE IntegerDataValue (Id BLOB NOT NULL, Value INTEGER NOT NULL);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_IntegerDataValue_Id ON IntegerDataValue (Id COLLATE BINARY ASC);");
					// Value is unique as well as Id, which makes the table a one-to-one map. The
					// GetDataId overloads rely on this to look up an identifier by value, and
					// INSERT OR REPLACE with the same value under a new Id replaces the old row.
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_IntegerDataValue_Value ON IntegerDataValue (Value COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE TABLE DecimalDataValue (Id BLOB NOT NULL, Value DECIMAL NOT NULL);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_DecimalDataValue_Id ON DecimalDataValue (Id COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_DecimalDataValue_Value ON DecimalDataValue (Value COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE TABLE BitDataValue (Id BLOB NOT NULL, Value BOOLEAN NOT NULL);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_BitDataValue_Id ON BitDataValue (Id COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_BitDataValue_Value ON BitDataValue (Value COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE TABLE StringDataValue (Id BLOB NOT NULL, Value TEXT NOT NULL);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_StringDataValue_Id ON StringDataValue (Id COLLATE BINARY ASC);");
					dbDataValues.Execute("CREATE UNIQUE INDEX IX_StringDataValue_Value ON StringDataValue (Value COLLATE BINARY ASC);");
					dbDataValues.Execute("VACUUM;");
					dbDataValues.UserVersion = 1;
				}
				else
				{
					dbDataValues = new SQLiteConnector(file, System.Data.SQLite.SynchronizationModes.Normal, false, true);
				}
			}

			return dbDataValues;
		}

		/// <summary>
		/// Saves the specified data ID.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private static void SaveDataIdToDB(Guid id, bool value)
		{
			// The Guid goes into the SQL as an x'' blob literal from its 32 hex digits, so Id is
			// stored as 16 raw bytes. The value is passed through the {0} placeholder.
			GetDBDataValues().Execute("INSERT OR REPLACE INTO BitDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);
		}

		/// <summary>
		/// Saves the specified data ID.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private static void SaveDataIdToDB(Guid id, int value)
		{
			GetDBDataValues().Execute("INSERT OR REPLACE INTO IntegerDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);
		}

		/// <summary>
		/// Saves the specified data ID.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private static void SaveDataIdToDB(Guid id, long value)
		{
			// long values share IntegerDataValue with int values, and dates and enums are stored
			// here as well.
			GetDBDataValues().Execute("INSERT OR REPLACE INTO IntegerDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);
		}

		/// <summary>
		/// Saves the specified data ID.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private static void SaveDataIdToDB(Guid id, decimal value)
		{
			GetDBDataValues().Execute("INSERT OR REPLACE INTO DecimalDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);
		}

		/// <summary>
		/// Saves the specified data ID.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="value">The value.</param>
		private static void SaveDataIdToDB(Guid id, string value)
		{
			GetDBDataValues().Execute("INSERT OR REPLACE INTO StringDataValue(Id, Value) VALUES(x'" + id.ToString("N") + "', {0});", value);
		}

		/// <summary>
		/// Gets the data ID from the DB.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static Guid GetDataIdFromDB(bool value)
		{
			// HEX(Id) returns the stored bytes as upper-case hex, which ParseGetDataIdFromDB turns
			// back into a Guid. No row gives null, which becomes Guid.Empty.
			return ParseGetDataIdFromDB(GetDBDataValues().GetScalar<string>("SELECT HEX(Id) FROM BitDataValue WHERE Value = {0}", value));
		}

		/// <summary>
		/// Gets the data ID from the DB.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static Guid GetDataIdFromDB(long value)
		{
			return ParseGetDataIdFromDB(GetDBDataValues().GetScalar<string>("SELECT HEX(Id) FROM IntegerDataValue WHERE Value = {0}", value));
		}

		/// <summary>
		/// Gets the data ID from the DB.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static Guid GetDataIdFromDB(decimal value)
		{
			return ParseGetDataIdFromDB(GetDBDataValues().GetScalar<string>("SELECT HEX(Id) FROM DecimalDataValue WHERE Value = {0}", value));
		}

		/// <summary>
		/// Gets the data ID from the DB.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		private static Guid GetDataIdFromDB(string value)
		{
			return ParseGetDataIdFromDB(GetDBDataValues().GetScalar<string>("SELECT HEX(Id) FROM StringDataValue WHERE Value = {0}", value));
		}

		/// <summary>
		/// Gets a bit value from the DB.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>The data, if the value is zero it will return as False.</returns>
		private static bool? GetDataBitFromDB(Guid id)
		{
			// A missing row gives null. A stored 0 reads back as false.
			return GetDBDataValues().GetScalar<bool?>("SELECT Value FROM BitDataValue WHERE Id = x'" + id.ToString("N") + "'");
		}

		/// <summary>
		/// Gets a int value from the DB.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>The data.</returns>
		private static long? GetDataIntFromDB(Guid id)
		{
			return GetDBDataValues().GetScalar<long?>("SELECT Value FROM IntegerDataValue WHERE Id = x'" + id.ToString("N") + "'");
		}

		/// <summary>
		/// Gets a decimal value from the DB.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>The data.</returns>
		private static decimal? GetDataDecimalFromDB(Guid id)
		{
			return GetDBDataValues().GetScalar<decimal?>("SELECT Value FROM DecimalDataValue WHERE Id = x'" + id.ToString("N") + "'");
		}

		/// <summary>
		/// Gets a string value from the DB.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns>The data.</returns>
		private static string GetDataStringFromDB(Guid id)
		{
			return GetDBDataValues().GetScalar<string>("SELECT Value FROM StringDataValue WHERE Id = x'" + id.ToString("N") + "'");
		}

		/// <summary>
		/// Gets the specified data values from each of its types.
		/// </summary>
		/// <param name="query">The list of data values per data type querying from the server.</param>
		/// <param name="ignoreOutput">if set to <c>true</c> will don't build the output, but will still request and save to cache.</param>
		/// <returns>All the values grouped by data type.</returns>
		public static DataValueMultiple GetDataValueMultiple(DataValueMultipleQuery[] query, bool ignoreOutput = false)
		{
			// When ignoreOutput is true, no result lists are built and the method returns null.
			// Values are still fetched and cached.
			DataValueMultiple dataValues = null;
			if (ignoreOutput == false)
			{
				dataValues = new DataValueMultiple();
			}
			System.Collections.Generic.List<DataBitValue> dataValuesBit = null;
			System.Collections.Generic.List<DataDecimalValue> dataValuesDecimal = null;
			System.Collections.Generic.List<DataIntValue> dataValuesInt = null;
			System.Collections.Generic.List<DataStringValue> dataValuesString = null;
			System.Collections.Generic.List<DataFileValue> dataValuesFile = null;

			// Checks the cache and list the values to be ny type.
			System.Collections.Generic.HashSet<Guid> toLoadBit = null;
			System.Collections.Generic.HashSet<Guid> toLoadDecimal = null;
			System.Collections.Generic.HashSet<Guid> toLoadInt = null;
			System.Collections.Generic.HashSet<Guid> toLoadString = null;
			System.Collections.Generic.HashSet<Guid> toLoadFile = null;
			foreach (var item in query)
			{
				// A query entry with a null ToLoad is skipped, not treated as an error.
				if (item.ToLoad == null)
				{
					continue;
				}

				switch (item.Type)
				{
					case DataType.Bit:
						foreach (var value in item.ToLoad)
						{
							// GetCachedValue adds any identifier it cannot resolve to the toLoad
							// set, creating the set when needed. A null set afterwards means
							// everything for that type was found locally.
							bool? val = GetCachedValue<bool?>(ref toLoadBit, "DataBitValue.", value);
							if (val != null && ignoreOutput == false)
							{
								if (dataValuesBit == null)
								{
									dataValuesBit = new System.Collections.Generic.List<DataBitValue>();
								}
								dataValuesBit.Add(new DataBitValue()
								{
									Id = value,
									IsNew = false,
									Value = (bool)val
								});
							}
						}
						break;

					case DataType.Decimal:
						foreach (var value in item.ToLoad)
						{
							decimal? val = GetCachedValue<decimal?>(ref toLoadDecimal, "DataDecimalValue.", value);
							if (val != null && ignoreOutput == false)
							{
								if (dataValuesDecimal == null)
								{
									dataValuesDecimal = new System.Collections.Generic.List<DataDecimalValue>();
								}
								dataValuesDecimal.Add(new DataDecimalValue()
								{
									Id = value,
									IsNew = false,
									Value = (decimal)val
								});
							}
						}
						break;

					case DataType.Int:
					// Enum, MultiEnum and Date values are stored as integers, so they share the
					// int cache key prefix and the int request.
					case DataType.Enum:
					case DataType.MultiEnum:
					case DataType.Date:
						foreach (var value in item.ToLoad)
						{
							long? val = GetCachedValue<long?>(ref toLoadInt, "DataIntValue.", value);
							if (val != null && ignoreOutput == false)
							{
								if (dataValuesInt == null)
								{
									dataValuesInt = new System.Collections.Generic.List<DataIntValue>();
								}
								dataValuesInt.Add(new DataIntValue()
								{
									Id = value,
									IsNew = false,
									Value = (long)val
								});
							}
						}
						break;

					case DataType.String:
						foreach (var value in item.ToLoad)
						{
							string val = GetCachedValue<string>(ref toLoadString, "DataStringValue.", value);
							if (val != null && ignoreOutput == false)
							{
								if (dataValuesString == null)
								{
									dataValuesString = new System.Collections.Generic.List<DataStringValue>();
								}
								dataValuesString.Add(new DataStringValue()
								{
									Id = value,
									IsNew = false,
									Value = val
								});
							}
						}
						break;

					case DataType.Audio: // DataFileValue
					// Audio and photo files share one cache prefix and one set of missing
					// identifiers. Both are requested below under DataType.Audio.
					case DataType.Photo: // DataFileValue
						foreach (var value in item.ToLoad)
						{
							DataFileValue val = GetCachedValue<DataFileValue>(ref toLoadFile, "GetDataFileValue.", value);
							if (val != null && ignoreOutput == false)
							{
								if (dataValuesFile == null)
								{
									dataValuesFile = new System.Collections.Generic.List<DataFileValue>();
								}
								dataValuesFile.Add(val);
							}
						}
						break;

					default:
						// Any other data type stops the whole batch before a service request is
						// made.
						throw new NotImplementedException(item.Type.ToString());
				}
			}

			// The service is called only when at least one identifier could not be resolved
			// locally. A single request covers all types.
			if (toLoadBit != null || toLoadDecimal != null || toLoadInt != null || toLoadString != null || toLoadFile != null)
			{
				System.Collections.Generic.List<DataValueMultipleQuery> request = new System.Collections.Generic.List<DataValueMultipleQuery>();
				if (toLoadBit != null)
				{
					request.Add(new DataValueMultipleQuery()
					{
						Type = DataType.Bit,
						ToLoad = System.Linq.Enumerable.ToArray(toLoadBit)
					});
				}
				if (toLoadDecimal != null)
				{
					request.Add(new DataValueMultipleQuery()
					{
						Type = DataType.Decimal,
						ToLoad = System.Linq.Enumerable.ToArray(toLoadDecimal)
					});
				}
				if (toLoadInt != null)
				{
					request.Add(new DataValueMultipleQuery()
					{
						Type = DataType.Int,
						ToLoad = System.Linq.Enumerable.ToArray(toLoadInt)
					});
				}
				if (toLoadString != null)
				{
					request.Add(new DataValueMultipleQuery()
					{
						Type = DataType.String,
						ToLoad = System.Linq.Enumerable.ToArray(toLoadString)
					});
				}
				if (toLoadFile != null)
				{
					request.Add(new DataValueMultipleQuery()
					{
						Type = DataType.Audio,
						ToLoad = System.Linq.Enumerable.ToArray(toLoadFile)
					});
				}

				// A null response leaves the output holding only the locally found values.
				var responseDV = Global.CallAPI(x => x.GetDataValueMultiple(request.ToArray()), true);
				if (responseDV != null)
				{
					if (responseDV.BitValues != null)
					{
						foreach (var item in responseDV.BitValues)
						{
							// Values from the batch response are added only to the in-memory
							// cache, not to the local database.
							Global.Cache.Add(string.Format("DataBitValue.{0:N}", item.Id), item.Value);
							if (ignoreOutput == false)
							{
								if (dataValuesBit == null)
								{
									dataValuesBit = new System.Collections.Generic.List<DataBitValue>();
								}
								dataValuesBit.Add(item);
							}
						}
					}
					if (responseDV.DecimalValues != null)
					{
						foreach (var item in responseDV.DecimalValues)
						{
							Global.Cache.Add(string.Format("DataDecimalValue.{0:N}", item.Id), item.Value);
							if (ignoreOutput == false)
							{
								if (dataValuesDecimal == null)
								{
									dataValuesDecimal = new System.Collections.Generic.List<DataDecimalValue>();
								}
								dataValuesDecimal.Add(item);
							}
						}
					}
					if (responseDV.IntValues != null)
					{
						foreach (var item in responseDV.IntValues)
						{
							Global.Cache.Add(string.Format("DataIntValue.{0:N}", item.Id), item.Value);
							if (ignoreOutput == false)
							{
								if (dataValuesInt == null)
								{
									dataValuesInt = new System.Collections.Generic.List<DataIntValue>();
								}
								dataValuesInt.Add(item);
							}
						}
					}
					if (responseDV.StringValues != null)
					{
						foreach (var item in responseDV.StringValues)
						{
							Global.Cache.Add(string.Format("DataStringValue.{0:N}", item.Id), item.Value);
							if (ignoreOutput == false)
							{
								if (dataValuesString == null)
								{
									dataValuesString = new System.Collections.Generic.List<DataStringValue>();
								}
								dataValuesString.Add(item);
							}
						}
					}
					if (responseDV.FileValues != null)
					{
						foreach (var item in responseDV.FileValues)
						{
							// File values are cached together with their Id in N format as an
							// extra argument to the cache, which the bit, decimal, int and string
							// values do not get.
							Global.Cache.Add(string.Format("GetDataFileValue.{0:N}", item.Id), item, new string[] { item.Id.ToString("N") });
							if (ignoreOutput == false)
							{
								if (dataValuesFile == null)
								{
									dataValuesFile = new System.Collections.Generic.List<DataFileValue>();
								}
								dataValuesFile.Add(item);
							}
						}
					}
				}
			}

			if (ignoreOutput == false)
			{
				// A type with no values found gets a null array, not an empty one.
				dataValues.BitValues = dataValuesBit == null ? null : dataValuesBit.ToArray();
				dataValues.DecimalValues = dataValuesDecimal == null ? null : dataValuesDecimal.ToArray();
				dataValues.IntValues = dataValuesInt == null ? null : dataValuesInt.ToArray();
				dataValues.StringValues = dataValuesString == null ? null : dataValuesString.ToArray();
				dataValues.FileValues = dataValuesFile == null ? null : dataValuesFile.ToArray();
				return dataValues;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the specified data values from the cache even if outside of its time live.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="ignoreOutput">if set to <c>true</c> will don't build the output, but will still request and save to cache.</param>
		/// <param name="loadHistoryValues">if set to <c>true</c> also loads the values of the history entries.</param>
		/// <returns>All the values grouped by data type.</returns>
		public static DataValueMultiple GetDataValueMultiple(CharacterizationDataValue[][] values, bool ignoreOutput = false, bool loadHistoryValues = false)
		{
			if (values != null)
			{
				GetDataValueMultipleFillToLoadParameters fillToLoad;
				fillToLoad.toLoad = null;

				foreach (var valueGroup in values)
				{
					if (valueGroup != null)
					{
						foreach (var dataValue in valueGroup)
						{
							if (dataValue != null)
							{
								// The definition's Type decides which table and request each value
								// goes to, so every value in a group is read with the type of its
								// own definition.
								var def = LoadDataDefinition(dataValue.IdDataDefinition);
								// Fills toLoad with each value.
								if (dataValue.IdDataValue != null)
								{
									AddToDataValueMultipleQuery(def.Type, dataValue.IdDataValue.Value, ref fillToLoad);
								}

								// History entries are added only when loadHistoryValues is true.
								// They use the type of the current value's definition.
								if (loadHistoryValues == true && dataValue.History != null && dataValue.History.Length != 0)
								{
									foreach (var historyValue in dataValue.History)
									{
										if (historyValue != null && historyValue.IdDataValue != null)
										{
											AddToDataValueMultipleQuery(def.Type, historyValue.IdDataValue.Value, ref fillToLoad);
										}
									}
								}
							}
						}
					}
				}

				// Checks anything left in toLoad so it loads it.
				if (fillToLoad.toLoad != null)
				{
					var query = new DataValueMultipleQuery[fillToLoad.toLoad.Count];
					int i = 0;
					foreach (var item in fillToLoad.toLoad)
					{
						query[i] = new DataValueMultipleQuery()
						{
							Type = item.Key,
							ToLoad = System.Linq.Enumerable.ToArray(item.Value)
						};
						i++;
					}

					// This delegates to the query overload, so cache lookups and one batched
					// service call happen there. With nothing to load, the method returns null
					// even if ignoreOutput is false.
					return GetDataValueMultiple(query, ignoreOutput);
				}
			}

			return null;
		}


		/// <summary>
		/// Parses the get data id from DB.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		private static Guid ParseGetDataIdFromDB(string id)
		{
			// A null scalar, meaning no matching row, is turned into Guid.Empty, which callers
			// treat as not found.
			if (id == null)
			{
				return Guid.Empty;
			}
			else
			{
				return new Guid(id);
			}
		}

		#region GetDataID
		/// <summary>
		/// Gets the data ID.
		/// </summary>
		/// <param name="value">The value.</param>
		public static Guid GetDataId(bool value)
		{
			// The key suffix is "0" for true and "1" for false, so the two bit values never share
			// a cache entry or a lock.
			var dataValueCacheKey = "DataBitId." + (value ? "0" : "1");
			lock (Locker.Lock(dataValueCacheKey))
			{
				var id = Global.Cache[dataValueCacheKey] as Guid?;
				if (id == null || id == Guid.Empty)
				{
					id = GetDataIdFromDB(value);
					if (id == null || id == Guid.Empty)
					{
						try
						{
							// SaveDataIdToDB runs only after the service returns, so a failed call
							// writes nothing to the database.
							id = Global.CallAPI(x => x.GetDataBitId(value), true);
							SaveDataIdToDB(id.Value, value);
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
						}
					}
					Global.Cache.Add(dataValueCacheKey, id);
				}
				// When a caught fault leaves id at Guid.Empty, that empty value is cached. Because
				// the check above treats Guid.Empty as missing, the next call tries the database
				// and service again.
				return id.Value;
			}
		}

		/// <summary>
		/// Gets the data ID.
		/// </summary>
		/// <param name="value">The value.</param>
		public static Guid GetDataId(decimal value)
		{
			var dataValueCacheKey = "DataDecimalId." + value.ToString("G");
			lock (Locker.Lock(dataValueCacheKey))
			{
				var id = Global.Cache[dataValueCacheKey] as Guid?;
				if (id == null || id == Guid.Empty)
				{
					id = GetDataIdFromDB(value);
					if (id == null || id == Guid.Empty)
					{
						try
						{
							id = Global.CallAPI(x => x.GetDataDecimalId(value), true);
							SaveDataIdToDB(id.Value, value);
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
						}
					}
					Global.Cache.Add(dataValueCacheKey, id);
				}

				return id.Value;
			}
		}

		/// <summary>
		/// Gets the data ID.
		/// </summary>
		/// <param name="value">The value.</param>
		public static Guid GetDataId(long value)
		{
			var dataValueCacheKey = "DataIntId." + value;
			lock (Locker.Lock(dataValueCacheKey))
			{
				var id = Global.Cache[dataValueCacheKey] as Guid?;
				if (id == null || id == Guid.Empty)
				{
					id = GetDataIdFromDB(value);
					if (id == null || id == Guid.Empty)
					{
						try
						{
							id = Global.CallAPI(x => x.GetDataIntId(value), true);
							SaveDataIdToDB(id.Value, value);
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
						}
					}
					Global.Cache.Add(dataValueCacheKey, id);
				}
				return id.Value;
			}
		}

		/// <summary>
		/// Gets the data ID.
		/// </summary>
		/// <param name="date">The date.</param>
		public static Guid GetDataId(DateTime date)
		{
			// Dates are stored as whole days since DateTime.MinValue, so the time of day is
			// dropped. For example, noon on the second day of year 1 is 1.5 days of ticks and
			// becomes 1. The result is cast to int before widening to long.
			return GetDataId((int)(date.Ticks / TimeSpan.TicksPerDay));
		}

		/// <summary>
		/// Gets the data ID.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns></returns>
		public static Guid GetDataId(string value)
		{
			// Leading and trailing spaces are trimmed first, so " a" and "a" map to the same
			// identifier. Null, empty or all-space input returns Guid.Empty without touching the
			// cache, database or service.
			value = value?.Trim();
			if (string.IsNullOrEmpty(value))
			{
				return Guid.Empty;
			}

			// Slow query through the cloud.
			var dataValueCacheKey = "DataStringId." + Cryptography.ToHexMD5(value);
			lock (Locker.Lock(dataValueCacheKey))
			{
				var id = Global.Cache[dataValueCacheKey] as Guid?;
				if (id == null || id == Guid.Empty)
				{
					id = GetDataIdFromDB(value);
					if (id == null || id == Guid.Empty)
					{
						try
						{
							// Unlike the other GetDataId overloads, an identifier fetched here is
							// not written to StringDataValue. Only the in-memory cache keeps it.
							id = Global.CallAPI(x => x.GetDataStringId(value), true);
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
						}
					}
					Global.Cache.Add(dataValueCacheKey, id);
				}


				// If the service raised one of the caught faults, id still holds the value from
				// the database lookup, so Guid.Empty is cached and returned.
				return id.Value;
			}
		}
		#endregion

		#region GetDataValue

		/// <summary>
		/// Gets the data value.
		/// </summary>
		/// <param name="idValue">The id value.</param>
		/// <param name="onlyCache">Sets if a query for that ID should check the cloud if the value was not found in the cache.</param>
		public static bool? GetDataBitValue(Guid idValue, bool onlyCache = false)
		{
			// First it gets from the global cache to get the valuse from app that is inpirely open for the user's time (not for that windows).
			// Second it'll take the data from the Database for data values.
			// Last it pulls it from the cloud. (If onlyCache == false)
			if (idValue == Guid.Empty)
			{
				return null;
			}

			var globalCacheDataValue = "DataBitValue." + idValue.ToString("N");
			lock (Locker.Lock(globalCacheDataValue))
			{
				// The lookup order is in-memory cache, then the local database, then the service
				// unless onlyCache is set. Each step runs under a per-key lock, so concurrent
				// callers for one identifier make at most one service request.
				var value = Global.Cache[globalCacheDataValue] as bool?;

				if (value == null)
				{
					value = GetDataBitFromDB(idValue);

					if (value == null)
					{
						if (onlyCache == true)
						{
							// With onlyCache set, a miss returns before the cache is written, so a
							// later call without onlyCache still reaches the service.
							return null;
						}

						try
						{
							value = Global.CallAPI(x => x.GetDataBitValue(idValue), true);
							if (value != null)
							{
								SaveDataIdToDB(idValue, value.Value);
							}
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
							// On a NoahException fault or an access-denied fault the value stays
							// null and null is cached. Because a null cache entry counts as a
							// miss, later calls look it up again.
							value = null;
						}
						catch (Exception e)
						{
							Global.Log(nameof(CacheObject), "Exception", "GetDataBitValue: {0}", e.ToString());
							// Other exceptions are logged and rethrown.
							throw e;
						}
					}
					Global.Cache.Add(globalCacheDataValue, value);
				}

				return value;
			}
		}
		/// <summary>
		/// Gets the data value.
		/// </summary>
		/// <param name="idValue">The id value.</param>
		/// <param name="onlyCache">Sets if a query for that ID should check the cloud if the value was not found in the cache.</param>
		public static decimal? GetDataDecimalValue(Guid idValue, bool onlyCache = false)
		{
			if (idValue == Guid.Empty)
			{
				return null;
			}

			var globalCacheDataValue = "DataDecimalValue." + idValue.ToString("N");
			lock (Locker.Lock(globalCacheDataValue))
			{
				var value = Global.Cache[globalCacheDataValue] as decimal?;

				if (value == null)
				{
					value = GetDataDecimalFromDB(idValue);

					if (value == null)
					{
						if (onlyCache == true)
						{
							return null;
						}

						try
						{
							value = Global.CallAPI(x => x.GetDataDecimalValue(idValue), true);
							if (value != null)
							{
								SaveDataIdToDB(idValue, value.Value);
							}
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
							value = null;
						}
						catch (Exception e)
						{
							Global.Log(nameof(CacheObject), "Exception", "GetDataDecimalValue: {0}", e.ToString());
							throw e;
						}
					}
					Global.Cache.Add(globalCacheDataValue, value);
				}

				return value;
			}
		}

		/// <summary>
		/// Gets the data value.
		/// </summary>
		/// <param name="idValue">The id value.</param>
		/// <param name="onlyCache">Sets if a query for that ID should check the cloud if the value was not found in the cache.</param>
		public static long? GetDataIntValue(Guid idValue, bool onlyCache = false)
		{
			if (idValue == Guid.Empty)
			{
				return null;
			}

			var globalCacheDataValue = "DataIntValue." + idValue.ToString("N");
			lock (Locker.Lock(globalCacheDataValue))
			{
				var value = Global.Cache[globalCacheDataValue] as long?;

				if (value == null)
				{
					value = GetDataIntFromDB(idValue);

					if (value == null)
					{
						if (onlyCache == true)
						{
							return null;
						}
						try
						{
							value = Global.CallAPI(x => x.GetDataIntValue(idValue), true);
							if (value != null)
							{
								SaveDataIdToDB(idValue, value.Value);
							}
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
							value = null;
						}
						catch (Exception e)
						{
							Global.Log(nameof(CacheObject), "Exception", "GetDataIntValue: {0}", e.ToString());
							throw e;
						}
					}
					Global.Cache.Add(globalCacheDataValue, value);
				}
				return value;
			}
		}

		/// <summary>
		/// Gets the data value.
		/// </summary>
		/// <param name="idValue">The id value.</param>
		/// <param name="onlyCache">Sets if a query for that ID should check the cloud if the value was not found in the cache.</param>
		public static DateTime? GetDataDateValue(Guid idValue, bool onlyCache = false)
		{
			// The date is read through the int path and shares its cache entries, database rows
			// and onlyCache rule.
			var r = GetDataIntValue(idValue, onlyCache);
			if (r == null)
			{
				return null;
			}
			// This reverses the day count used by GetDataId(DateTime). The result is always
			// midnight and is marked UTC whatever kind the original date had.
			return new DateTime(((long)r) * TimeSpan.TicksPerDay, global::System.DateTimeKind.Utc);
		}

		/// <summary>
		/// Gets the data value.
		/// </summary>
		/// <param name="idValue">The id value.</param>
		/// <param name="onlyCache">Sets if a query for that ID should check the cloud if the value was not found in the cache.</param>
		public static string GetDataStringValue(Guid idValue, bool onlyCache = false)
		{
			if (idValue == Guid.Empty)
			{
				return null;
			}

			var globalCacheDataValue = "DataStringValue." + idValue.ToString("N");
			lock (Locker.Lock(globalCacheDataValue))
			{
				var value = Global.Cache[globalCacheDataValue] as string;

				if (value == null)
				{
					value = GetDataStringFromDB(idValue);

					if (value == null)
					{
						if (onlyCache == true)
						{
							return null;
						}
						try
						{
							value = Global.CallAPI(x => x.GetDataStringValue(idValue), true);
							if (value != null)
							{
								SaveDataIdToDB(idValue, value);
							}
						}
						catch (System.ServiceModel.FaultException<AccessDeniedException>)
						{
						}
						catch (System.ServiceModel.FaultException<NoahException>)
						{
							value = null;
						}
						catch (Exception e)
						{
							Global.Log(nameof(CacheObject), "Exception", "GetDataStringValue: {0}", e.ToString());
							throw e;
						}
					}
					Global.Cache.Add(globalCacheDataValue, value);
				}

				return value;
			}
		}
		#endregion
	}
}
