/*
 * Turns the loosely typed value of a characterization cell into a small JSON envelope and back,
 * and defines the change-notifying models the dialog binds to: offline work rows, column headers,
 * enum choices and the cell data itself. The converter writes an object with "t" holding a type
 * tag and "v" holding the payload. Lists and dictionaries recurse element by element through the
 * same tag logic. On reading, GetValue switches on the tag, and any tag it does not know is
 * resolved by reflection, limited to types under the program's namespace prefix.
 * CharacterizationItemData uses the converter only for OldValue; with opt-in serialization, only
 * its [JsonProperty] members reach JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Controls;
using Dornebex.Noah.Lib.Tools;
using Dornebex.Noah.Portable.Controls.Common;
using Dornebex.Noah.Portable.Controls.Trials;
using Dornebex.Noah.Portable.NoahWebService;
using static Dornebex.Noah.Portable.Tools.Behavior.DataGridDragCellBehavior;

namespace Dornebex.Noah.Portable.Dialogs
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class CharacterizationDialogViewModel : BaseModel, IDragCellSelectNotification, IDisposable, IWeakEventListener
    {
        public partial class CurrentValueObjectSerializer : JsonConverter
        {
            /// <summary>
            /// Builds the {"t","v"} envelope for one value, testing types in a fixed order. Simple
            /// types set a tag and a string and fall through to the shared exit at the end.
            /// Collections and the catch-all branch return at once. The catch-all `value != null`
            /// branch must stay last, or it would swallow every more specific case. A null value
            /// matches no branch, so the method returns null. Callers turn that null into a "NULL"
            /// tag.
            /// </summary>
            private JObject GetJObject(object value)
            {
                JObject obj = new JObject();
                // An empty type tag together with a null sValue means nothing has matched yet. An
                // empty string input still gives sValue "", which is not null, so it is written as
                // a "string" entry.
                string type = ""; string sValue = null;
                if (value is int intVal)
                {
                    type = "int";
                    sValue = intVal.ToString();
                }
                else if (value is long longVal)
                {
                    type = "long";
                    sValue = longVal.ToString();
                }
                else if (value is string stringVal)
                {
                    type = "string";
                    sValue = stringVal.ToString();
                }
                else if (value is decimal decVal)
                {
                    type = "decimal";
                    // Invariant culture keeps the decimal separator a dot, which matches the
                    // invariant-culture decimal.Parse in GetValue.
                    sValue = decVal.ToString(CultureInfo.InvariantCulture);
                }
                else if (value is bool boolVal)
                {
                    type = "bool";
                    sValue = boolVal.ToString();
                }
                else if (value is DateTime dtVal)
                {
                    type = "date";
                    // The pattern has no offset or kind marker. GetValue re-stamps the parsed
                    // ticks as UTC without converting them.
                    sValue = dtVal.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
                }
                else if (value is DataEnumValue dataEnumValue)
                {
                    type = "enum";
                    // Both enum forms are stored as the tag "enum" plus "ENUM:" and the enum Id
                    // written as 32 upper-case hex digits without dashes. On reading, GetValue
                    // returns this string itself, not a DataEnumValue.
                    sValue = "ENUM:" + dataEnumValue.Id.ToString("N").ToUpper();
                }
                else if (value is CharacterizationItemDataEnumValues charEnumValue)
                {
                    type = "enum";
                    sValue = "ENUM:" + charEnumValue.Enum.Id.ToString("N").ToUpper();
                }
                else if (value is DataFileValue dataFileValue)
                {
                    type = "datafilevalue";
                    // The file value is stored as a JSON text string inside "v", not as a nested
                    // object. GetValue runs it back through JsonConvert.DeserializeObject.
                    sValue = JObject.FromObject(dataFileValue).ToString();
                }
                else if (value is List<object> asObjectArray)
                {
                    type = "objectArray";
                    // Each element gets its own tag, so a mixed list such as [1, "a", null] is
                    // written as [{"t":"int","v":"1"},{"t":"string","v":"a"},{"t":"NULL"}].
                    var jArray = SaveListObject(asObjectArray);
                    obj.Add("t", JToken.FromObject(type));
                    obj.Add("v", jArray);
                    return obj;
                }
                else if (value is List<AccessionOrigin> asAccesionOriginArray)
                {
                    type = "List<NoahWebService.AccessionOrigin>";
                    // These elements are tagged like any other object. Each non-null
                    // AccessionOrigin falls into the catch-all branch and is stored under its full
                    // type name.
                    var jArray = SaveListObject(asAccesionOriginArray.Cast<object>());
                    obj.Add("t", JToken.FromObject(type));
                    obj.Add("v", jArray);
                    return obj;
                }
                else if (value is CharacterizationDataValue[] asCharDataValueArray)
                {
                    type = "NoahWebService.CharacterizationDataValue[]";
                    // Only the payloads are written, with no tag per element. On reading, GetValue
                    // supplies the element type name for every entry through the two-argument
                    // LoadListObject.
                    var jArray = SaveListObjectPlain(asCharDataValueArray);
                    obj.Add("t", JToken.FromObject(type));
                    obj.Add("v", jArray);
                    return obj;
                }
                else if (value is Dictionary<string, object> asDictioanry)
                {
                    type = "Dictionary<string,object>";
                    // The tag is written without a space. GetValue accepts both the spaced and
                    // unspaced spellings.
                    var jArray = SaveKeyValueObject(asDictioanry);
                    obj.Add("t", JToken.FromObject(type));
                    obj.Add("v", jArray);
                    return obj;
                }
                else if (value != null)
                {
                    // Any other object is tagged with its runtime full name and serialized as a
                    // JSON object. GetTypeFromFullname can only read such a tag back if the name
                    // starts with the program namespace prefix.
                    obj.Add("t", value.GetType().FullName);
                    obj.Add("v", JObject.FromObject(value));
                    return obj;
                }

                // This is reached only by the simple-type branches above, which leave sValue set.
                if (sValue != null)
                {
                    obj.Add("t", JToken.FromObject(type));
                    obj.Add("v", JToken.FromObject(sValue));
                    return obj;
                }

                return null;
            }

            /// <summary>
            /// Writes a list as an array of per-element envelopes, copying "t" and "v" from
            /// GetJObject. A null element becomes {"t":"NULL"}, and GetValue maps that back to
            /// null. A null list gives an empty array.
            /// </summary>
            private JArray SaveListObject(IEnumerable<object> asObjectArray)
            {
                JArray jArray = new JArray();
                if (asObjectArray != null)
                {
                    foreach (var val in asObjectArray)
                    {
                        JObject jItemVal = new JObject();
                        var jVal = GetJObject(val);
                        if(jVal != null)
                        {
                            if (jVal.ContainsKey("t"))
                            {
                                jItemVal.Add("t", jVal["t"]);
                            }
                            if (jVal.ContainsKey("v"))
                            {
                                jItemVal.Add("v", jVal["v"]);
                            }
                        }
                        else
                        {
                            jItemVal.Add("t", JToken.FromObject("NULL"));
                        }
                        
                        jArray.Add(jItemVal);
                    }
                }
                return jArray;
            }

            /// <summary>
            /// Writes only each element's "v" payload, dropping the tag. An element with no
            /// envelope or no "v" is written as the string "NULL" in its place.
            /// </summary>
            private JArray SaveListObjectPlain(IEnumerable<object> asObjectArray)
            {
                JArray jArray = new JArray();
                if (asObjectArray != null)
                {
                    foreach (var val in asObjectArray)
                    {
                        JObject jVal = GetJObject(val);
                        if (jVal != null && jVal.ContainsKey("v"))
                        {
                            jArray.Add(jVal["v"]);
                        }
                        else
                        {
                            jArray.Add(JToken.FromObject("NULL"));
                        }
                    }
                }
                return jArray;
            }

            /// <summary>
            /// Writes a dictionary as an array of {"k","t","v"} objects, so any key string and any
            /// value type survive the round trip. A null value keeps its key and is tagged "NULL".
            /// </summary>
            private JArray SaveKeyValueObject(IEnumerable<KeyValuePair<string,object>> dictionaryList)
            {
                JArray jArray = new JArray();
                if (dictionaryList != null)
                {
                    foreach (var keyValuePair in dictionaryList)
                    {
                        JObject jItemVal = new JObject();
                        jItemVal.Add("k", keyValuePair.Key);
                        var jVal = GetJObject(keyValuePair.Value);
                        if (jVal != null)
                        {
                            if (jVal.ContainsKey("t"))
                            {
                                jItemVal.Add("t", jVal["t"]);
                            }
                            if (jVal.ContainsKey("v"))
                            {
                                jItemVal.Add("v", jVal["v"]);
                            }
                        }
                        else
                        {
                            jItemVal.Add("t", JToken.FromObject("NULL"));
                        }

                        jArray.Add(jItemVal);
                    }
                }
                return jArray;
            }

            /// <summary>
            /// A JSON null token gives null directly. Otherwise the whole envelope is loaded and
            /// handed to GetValue with its "t" tag and "v" token.
            /// </summary>
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                JObject jsonObject = JObject.Load(reader);
                string t = (string)jsonObject["t"];
                var jValue = jsonObject["v"];

                return GetValue(t, jValue);

            }

            /// <summary>
            /// Reads an array of tagged envelopes, the form that SaveListObject writes. Each
            /// element is decoded by its own tag, so list order and mixed types are kept.
            /// </summary>
            private List<object> LoadListObject(JArray jArray)
            {
                List<object> list = new List<object>(jArray.Count);
                for (int i = 0; i < jArray.Count; i++)
                {
                    JToken jValue = jArray[i];
                    var sItemType = (string)jValue["t"];
                    var jItemValue = jValue["v"];

                    var val = GetValue(sItemType, jItemValue);
                    list.Add(val);
                }
                return list;
            }

            /// <summary>
            /// Reads an untagged array, the form that SaveListObjectPlain writes, decoding every
            /// element with the single type name the caller gives.
            /// </summary>
            private List<object> LoadListObject(JArray jArray, string type)
            {
                List<object> list = new List<object>(jArray.Count);
                for (int i = 0; i < jArray.Count; i++)
                {
                    JToken jValue = jArray[i];
                
                    var val = GetValue(type, jValue);
                    list.Add(val);
                }
                return list;
            }

            /// <summary>
            /// Reads the {"k","t","v"} array that SaveKeyValueObject writes. Entries stay in order
            /// as pairs, and duplicate keys are not merged here.
            /// </summary>
            private List<KeyValuePair<string, object>> LoadKeyValueObject(JArray jArray)
            {
                List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>(jArray.Count);
                for (int i = 0; i < jArray.Count; i++)
                {
                    JToken jValue = jArray[i];

                    var sKey = (string)jValue["k"];
                    var sItemType = (string)jValue["t"];
                    var jItemValue = jValue["v"];

                    var val = GetValue(sItemType, jItemValue);
                    list.Add(new KeyValuePair<string, object>(sKey, val));
                }
                return list;
            }

            /// <summary>
            /// Central decoder used by ReadJson and by all Load helpers. Simple tags parse the
            /// string payload. Collection tags recurse. Every other tag is treated as a full type
            /// name and resolved by reflection.
            /// </summary>
            private object GetValue(String type, JToken jToken)
            {
                if (type == "NULL")
                {
                    return null;
                }

                // This one type name is rewritten to the non-Summary variant before lookup, so
                // stored data with that tag is read as CustomColumnPedigree.
                if(type == "Dornebex.Noah.Portable.Controls.Trials.DialogViewModel+CustomColumnPedigreeSummary")
                {
                    type = "Dornebex.Noah.Portable.Controls.Trials.DialogViewModel+CustomColumnPedigree";
                }

                switch (type)
                {
                    case "int":
                        // The payload was written as a string, so the token is cast to string
                        // before parsing. For example, "42" becomes int 42.
                        return int.Parse((string)jToken);
                    case "long":
                        return long.Parse((string)jToken);
                    case "string":
                        return (string)jToken;
                    case "decimal":
                        return decimal.Parse((string)jToken, CultureInfo.InvariantCulture);
                    case "bool":
                        // bool.Parse ignores case, so the "True" or "False" written by
                        // bool.ToString is read back.
                        return bool.Parse((string)jToken);
                    case "date":
                        // Json.NET may have already turned a date-looking string into a DateTime
                        // token. That value is used if present; otherwise the string is parsed
                        // against both accepted layouts.
                        DateTime? dt = ((JValue)jToken)?.Value as DateTime?;
                        if (dt == null)
                            dt = DateTime.ParseExact((string)jToken, new[] { "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
                        if (dt != null)
                        {
                            // The ticks are kept unchanged and only the Kind is set to Utc, so no
                            // time-zone shift is applied.
                            return new DateTime(dt.Value.Ticks, DateTimeKind.Utc);
                        }
                        return null;
                    case "enum":
                        // Enum values come back as their stored "ENUM:..." string, not as an enum
                        // object.
                        return (string)jToken;
                    case "datafilevalue":
                        // Both a missing payload and an empty payload give null instead of a
                        // deserialized DataFileValue.
                        return string.IsNullOrEmpty((string)jToken) ? null : JsonConvert.DeserializeObject<DataFileValue>((string)jToken);
                    case "objectArray":
                    case "List<NoahWebService.AccessionOrigin>":
                        var jArray = jToken as JArray;
                        if (jArray != null)
                        {
                            var list = LoadListObject(jArray);
                            // Both tags share the same tagged-list reader. Only the
                            // AccessionOrigin tag casts every element to build a typed List.
                            if (type == "List<NoahWebService.AccessionOrigin>")
                            {
                                return list.Cast<AccessionOrigin>().ToList();
                            }
                            return list;
                        }
                        return null;
                    case "NoahWebService.CharacterizationDataValue[]":
                        var jArray2 = jToken as JArray;
                        if (jArray2 != null)
                        {
                            // Each untagged element is decoded through the default branch with the
                            // CharacterizationDataValue full name, then the results are collected
                            // into an array.
                            var list2 = LoadListObject(jArray2, typeof(CharacterizationDataValue).FullName);
                            return list2.Cast<CharacterizationDataValue>().ToArray();
                        }
                        return null;
                    // The spaced tag is accepted together with the unspaced one that GetJObject
                    // writes.
                    case "Dictionary<string, object>":
                    case "Dictionary<string,object>":
                        var jArray3 = jToken as JArray;
                        if (jArray3 != null)
                        {
                            var list3 = LoadKeyValueObject(jArray3);
                            if (list3 != null)
                            {
                                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                                foreach (var kp in list3)
                                {
                                    // When a key repeats, the earlier entry is removed, so the
                                    // last occurrence in the array wins.
                                    if (dictionary.ContainsKey(kp.Key))
                                    {
                                        dictionary.Remove(kp.Key);
                                    }
                                    dictionary.Add(kp.Key, kp.Value);
                                }

                                return dictionary;
                            }
                            return list3;
                        }
                        return null;
                    default:
                        // Tags that are not listed above are treated as full type names. A name
                        // that cannot be resolved stops deserialization with an exception instead
                        // of yielding null.
                        Type typeF = GetTypeFromFullname(type);
                        if (typeF == null)
                        {
                            // The message shortens the name by replacing the program prefix with
                            // ">".
                            throw new Exception("The type: \"" + type.Replace("Dornebex.Noah.Portable.", ">") + "\" not found!");
                        }
                        return jToken.ToObject(typeF);
                }
            }

            /// <summary>
            /// The method return the type pass in the variable
            /// </summary>
            /// <param name="typeName">the full name of the type</param>
            /// <returns></returns>
            private Type GetTypeFromFullname(string typeName)
            {
                // Resolved types are kept in Global.Cache under a "TYPE:" key, so the assembly
                // scan runs only on a miss.
                string cacheKey = "TYPE:" + typeName;
                Type type = Global.Cache[cacheKey] as Type;
                if (type == null)
                {
                    // Names outside the program namespace prefix are rejected before any assembly
                    // is searched. They are also never cached.
                    if (string.IsNullOrEmpty(typeName) || !typeName.StartsWith(ProgramNamespacePrefix, StringComparison.Ordinal))
                    {
                        return null;
                    }
                    foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        // Assembly.GetType returns null when the name is not defined in that
                        // assembly. The first loaded assembly that defines the name wins.
                        type = asm.GetType(typeName);
                        if (type != null)
                            break;
                    }
                    // This second check is made on the resolved Type. It covers constructed names
                    // whose array element or generic arguments IsProgramType also checks.
                    if (type != null && !IsProgramType(type))
                    {
                        type = null;
                    }
                    if (type != null)
                    {
                        // Only types that pass both checks are added, so a rejected name is looked
                        // up again on the next call.
                        Global.Cache.Add(cacheKey, type);
                    }
                }

                return type;
            }

            /// <summary>
            /// This prefix decides which type names the default branch of GetValue may turn into
            /// objects.
            /// </summary>
            private const string ProgramNamespacePrefix = "Dornebex.Noah.";

            /// <summary>
            /// Recurses through arrays and closed generics. For example, a Dornebex.Noah array type
            /// passes through its element type, but a closed System.Collections.Generic.List of a
            /// program type fails because the generic definition is outside the prefix.
            /// </summary>
            private static bool IsProgramType(Type type)
            {
                if (type.IsArray)
                {
                    return IsProgramType(type.GetElementType());
                }
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    // Both the generic definition and every type argument must lie under the
                    // prefix.
                    return IsProgramType(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsProgramType);
                }
                // FullName can be null for some reflected types, such as generic parameters. Those
                // are rejected.
                return type.FullName != null && type.FullName.StartsWith(ProgramNamespacePrefix, StringComparison.Ordinal);
            }

            /// <summary>
            /// Lists the types Json.NET may hand to this converter by type. OldValue uses it
            /// through its [JsonConverter] attribute regardless of this list.
            /// </summary>
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(int) || objectType == typeof(string) || objectType == typeof(decimal) ||
                    objectType == typeof(bool) || objectType == typeof(DateTime) || objectType == typeof(CharacterizationItemDataEnumValues) ||
                    objectType == typeof(DataEnumValue) || objectType == typeof(DataFileValue);
            }
        }

        /// <summary>
        /// One stored piece of offline work data, with each setter raising PropertyChanged only
        /// when the value differs. ArrayIndex and IdOfflineWorkData tie the item to a
        /// WorkingOfflineData header. ItemData and AutoSave are kept as plain strings.
        /// </summary>
        public class OfflineWorkDataItem : BaseModel
        {
            private long id;
            private long idOfflineWorkData;
            private int arrayIndex;
            private string itemData;

            public long Id
            {
                get { return id; }
                set
                {
                    if (id != value)
                    {
                        id = value;
                        RaisePropertyChanged(nameof(Id));
                    }
                }
            }

            public long IdOfflineWorkData
            {
                get { return idOfflineWorkData; }
                set
                {
                    if (idOfflineWorkData != value)
                    {
                        idOfflineWorkData = value;
                        RaisePropertyChanged(nameof(IdOfflineWorkData));
                    }
                }
            }

            public int ArrayIndex
            {
                get { return arrayIndex; }
                set
                {
                    if (arrayIndex != value)
                    {
                        arrayIndex = value;
                        RaisePropertyChanged(nameof(ArrayIndex));
                    }
                }
            }

            public string ItemData
            {
                get { return itemData; }
                set
                {
                    if (itemData != value)
                    {
                        itemData = value;
                        RaisePropertyChanged(nameof(ItemData));
                    }
                }
            }

            private string autoSave;

            /// <summary>
            /// Uses the same compare-then-notify pattern as the other properties, so assigning an
            /// equal string raises no event.
            /// </summary>
            public string AutoSave { 
                get { return autoSave; } 
                set
                {
                    if (autoSave != value)
                    {
                        autoSave = value;
                        RaisePropertyChanged(nameof(AutoSave));
                    }
                }
            }
        }

        /// <summary>
        /// Header record for a set of offline work data, holding its ids, row count and an
        /// auto-save flag. Every setter notifies only on an actual change.
        /// </summary>
        public class WorkingOfflineData : BaseModel
        {

            private long id;
            private Guid idCompany;
            private long idData;
            private int numRows;
            private bool hasAutoSave;

            public long Id
            {
                get { return id; }
                set
                {
                    if (id != value)
                    {
                        id = value;
                        RaisePropertyChanged(nameof(Id));
                    }
                }
            }

            public Guid IdCompany
            {
                get { return idCompany; }
                set
                {
                    if (idCompany != value)
                    {
                        idCompany = value;
                        RaisePropertyChanged(nameof(IdCompany));
                    }
                }
            }

            public long IdData
            {
                get { return idData; }
                set
                {
                    if (idData != value)
                    {
                        idData = value;
                        RaisePropertyChanged(nameof(IdData));
                    }
                }
            }

            public int NumRows
            {
                get { return numRows; }
                set
                {
                    if (numRows != value)
                    {
                        numRows = value;
                        RaisePropertyChanged(nameof(NumRows));
                    }
                }
            }

            public bool HasAutoSave
            {
                get { return hasAutoSave; }
                set
                {
                    if (hasAutoSave != value)
                    {
                        hasAutoSave = value;
                        RaisePropertyChanged(nameof(HasAutoSave));
                    }
                }
            }

        }
        
        /// <summary>
        /// Per-column state for the characterization grid, combining the column's DataDefinition,
        /// its filter configuration, its visibility and the popup that edits the filter.
        /// </summary>
        public class ColumnHeader : BaseModel
        {
            private DataDefinition dataDefinition;
            /// <summary>
            /// The filter is a reference type, so a change is detected only when a different
            /// instance is assigned, not when the same instance is mutated.
            /// </summary>
            private FilterEditorViewModel.FilterConfiguration filter;
            private bool hidden;
            private Popup popup;

            public DataDefinition DataDefinition
            {
                get { return dataDefinition; }
                set
                {
                    if (dataDefinition != value)
                    {
                        dataDefinition = value;
                        RaisePropertyChanged(nameof(DataDefinition));
                    }
                }
            }
            
            public FilterEditorViewModel.FilterConfiguration Filter
            {
                get { return filter; }
                set
                {
                    if (filter != value)
                    {
                        filter = value;
                        RaisePropertyChanged(nameof(Filter));
                    }
                }
            }

            /// <summary>
            /// If the column is hidden
            /// </summary>
            public bool Hidden
            {
                get { return hidden; }
                set
                {
                    if (hidden != value)
                    {
                        hidden = value;
                        RaisePropertyChanged(nameof(Hidden));
                    }
                }
            }

            /// <summary>
            /// The filter popup of the column header filter
            /// </summary>
            public Popup FilterPopup
            {
                get { return popup; }
                set
                {
                    if (popup != value)
                    {
                        popup = value;
                        RaisePropertyChanged(nameof(FilterPopup));
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one DataEnumValue as a selectable choice. GetJObject serializes this wrapper
        /// through its inner Enum Id.
        /// </summary>
        public class CharacterizationItemDataEnumValues : BaseModel
        {

            private DataEnumValue data;
            private bool isSelected;
            
            public DataEnumValue Enum
            {
                get { return data; }
                set
                {
                    if (data != value)
                    {
                        data = value;
                        RaisePropertyChanged(nameof(Enum));
                    }
                }
            }

            public bool IsSelected
            {
                get { return isSelected; }
                set
                {
                    if (isSelected != value)
                    {
                        isSelected = value;
                        RaisePropertyChanged(nameof(IsSelected));
                        // OnSelect fires only when the flag turns true, after the change
                        // notification. Clearing the selection calls nothing.
                        if (isSelected)
                        {
                            OnSelect?.Invoke(this);
                        }
                    }
                }
            }

            /// <summary>
            /// The callback receives the wrapper that was just selected. It may be null, which the
            /// null-conditional call allows.
            /// </summary>
            public Action<CharacterizationItemDataEnumValues> OnSelect { get; set; }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public partial class CharacterizationItemData : BaseModel
        {
            /// <summary>
            /// Only properties marked [JsonProperty] are persisted for a cell. UI state such as
            /// templates, the row link and focus is kept only in memory.
            /// </summary>
            private bool showDataGroupInfo;
            /// <summary>
            /// The row and both templates are held through weak references, so this cell does not
            /// keep them alive. Their getters return null once the target is collected.
            /// </summary>
            private WeakReference<CharacterizationItem> row;
            private WeakReference<DataTemplate> template;
            private WeakReference<DataTemplate> templateExpanded;
            private DataDefinition dataDefinition;
            private DateTime? valueDate;
            private int? countData;
            private string additionalNotes;
            private string oldAdditionalNotes;
            private Guid? idUser;
            /// <summary>
            /// oldValue and currentValue hold loosely typed cell contents: primitives, enum
            /// wrappers, lists, dictionaries or program objects. CurrentValueObjectSerializer
            /// round-trips all of these.
            /// </summary>
            private object oldValue;
            private object currentValue;
            private bool? oldIsSegregate;
            private bool? isSegregate;
            /// <summary>
            /// This field is readonly, so its value is fixed when the object is constructed.
            /// </summary>
            private readonly bool? isEditable;
            private Func<string, string> validateValue;
            private CharacterizationItemDataEnumValues[] enumValues;
            private bool enumValuesOpened;
            private CharacterizationDataValueMode mode;
            private CharacterizationDataValueMode oldMode;
            private CharacterizationItemData relatedData;
            private bool isFocused;
            private CharacterizationItemDataHistory[] history;
            private Thickness cellFocusBorderThickness;

            [JsonIgnore]
            public bool ShowDataGroupInfo
            {
                get { return showDataGroupInfo; }
                set
                {
                    if (showDataGroupInfo != value)
                    {
                        showDataGroupInfo = value;
                        RaisePropertyChanged(nameof(ShowDataGroupInfo));
                    }
                }
            }

            [JsonIgnore]
            public CharacterizationItem Row
            {
                // The getter returns the live target or null. The setter compares against that
                // resolved target, not the weak reference, before wrapping the new value.
                get { if (row != null && row.TryGetTarget(out CharacterizationItem val)) { return val; } return null; }
                set
                {
                    if (Row != value)
                    {
                        row = new WeakReference<CharacterizationItem>(value);
                        RaisePropertyChanged(nameof(Row));
                    }
                }
            }

            [JsonIgnore]
            public DataTemplate CurrentTemplate
            {
                get
                {
                    // In FormExpanded mode the expanded template is preferred, falling back to
                    // Template when none is set or it has been collected. Every other mode uses
                    // Template.
                    if (Row.DialogViewModel.CharacterizationDialogMode == CharacterizationDialogModeEnum.FormExpanded)
                        return TemplateExpanded ?? Template;
                    else
                        return Template;

                }
            }

            [JsonIgnore]
            public DataTemplate Template
            {
                get { if (template != null && template.TryGetTarget(out DataTemplate val)) { return val; } return null; }
                set
                {
                    if (Template != value)
                    {
                        template = new WeakReference<DataTemplate>(value);
                        RaisePropertyChanged(nameof(Template));
                        // CurrentTemplate is computed from both templates, so it is announced
                        // whenever either template changes.
                        RaisePropertyChanged(nameof(CurrentTemplate));
                    }
                }
            }

            [JsonIgnore]
            public DataTemplate TemplateExpanded
            {
                get { if (templateExpanded != null && templateExpanded.TryGetTarget(out DataTemplate val)) { return val; } return null; }
                set
                {
                    if (TemplateExpanded != value)
                    {
                        templateExpanded = new WeakReference<DataTemplate>(value);
                        RaisePropertyChanged(nameof(TemplateExpanded));
                        RaisePropertyChanged(nameof(CurrentTemplate));
                    }
                }
            }

            [JsonIgnore]
            public DataDefinition DataDefinition
            {
                get { return dataDefinition; }
                set
                {
                    if (dataDefinition != value)
                    {
                        dataDefinition = value;
                        RaisePropertyChanged(nameof(DataDefinition));
                    }
                }
            }

            [JsonProperty]
            public DateTime? ValueDate
            {
                get { return valueDate; }
                set
                {
                    if (valueDate != value)
                    {
                        // DateTime.MinValue and the SQL minimum date are both stored as null, so
                        // either sentinel reads back as "no date".
                        if ((value == null) || (value == DateTime.MinValue) || (value == System.Data.SqlTypes.SqlDateTime.MinValue.Value))
                        {
                            valueDate = null;
                        }
                        else
                        {
                            valueDate = value;
                        }
                        RaisePropertyChanged(nameof(ValueDate));
                    }
                }
            }

            [JsonProperty]
            public int? CountData
            {
                get { return countData; }
                set
                {
                    if (countData != value)
                    {
                        countData = value;
                        RaisePropertyChanged(nameof(CountData));
                    }
                }
            }

            [JsonProperty]
            public string AdditionalNotes
            {
                get { return additionalNotes; }
                set
                {
                    if (additionalNotes != value)
                    {
                        additionalNotes = value;
                        RaisePropertyChanged(nameof(AdditionalNotes));
                        RaisePropertyChanged(nameof(HasAdditionalNotes));
                        // Editing the notes marks the cell as changed and also refreshes
                        // HasAdditionalNotes, which is computed from this value.
                        IsChanged = 1;
                    }
                }
            }

            [JsonProperty]
            public string OldAdditionalNotes
            {
                get { return oldAdditionalNotes; }
                set
                {
                    // The static Equals compares by value and handles a null on either side.
                    if (!Equals(oldAdditionalNotes, value))
                    {
                        oldAdditionalNotes = value;
                        RaisePropertyChanged(nameof(OldAdditionalNotes));
                        RaisePropertyChanged(nameof(HasAdditionalNotes));
                        IsChanged = 1;
                    }
                }
            }

            [JsonProperty]
            public Guid? IdUser
            {
                get { return idUser; }
                set
                {
                    if (idUser != value)
                    {
                        idUser = value;
                        RaisePropertyChanged(nameof(IdUser));
                    }
                }
            }

            [JsonIgnore]
            public bool HasAdditionalNotes
            {
                get
                {
                    // Null and empty notes both count as no notes.
                    return !string.IsNullOrEmpty(AdditionalNotes);
                }
            }

            [JsonProperty]
            [JsonConverter(typeof(CurrentValueObjectSerializer))]
            public object OldValue
            {
                get { return oldValue; }
                set
                {

                    // The comparison uses the incoming raw value, before the normalizations below
                    // are applied.
                    if (!Equals(oldValue, value))
                    {
                        oldValue = value;

                        // An empty string is stored as null, so "" and a missing value look the
                        // same afterwards.
                        if (oldValue is string oldValueString && oldValueString == string.Empty)
                        {
                            oldValue = null;
                        }

                        // For Enum columns a long is replaced by the entry in EnumValues whose
                        // Enum.Value equals it. If no entry matches, oldValue becomes null. For
                        // example, 3 maps to the choice whose Enum.Value is 3.
                        if ((DataDefinition?.Type == DataType.Enum) && (value is long))
                        {
                            oldValue = EnumValues.Where(x => x.Enum.Value == (long)value).FirstOrDefault();
                        }
                        // The change flag is set before the notification, so PropertyChanged
                        // handlers for OldValue already see the cell marked as changed.
                        IsChanged = 1;
                        RaisePropertyChanged(nameof(OldValue));
                    }

                }
            }
        }
    }
}
