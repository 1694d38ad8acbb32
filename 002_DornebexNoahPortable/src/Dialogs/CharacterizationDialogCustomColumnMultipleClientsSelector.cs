/*
 * Carries a name and a list of web-service clients as a model that can be serialized to JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using Dornebex.Noah.Lib.Tools;

namespace Dornebex.Noah.Portable.Dialogs
{
    /// <summary>
    /// Opt-in serialization means only members marked JsonProperty, such as the two below, are
    /// written to or read from JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CharacterizationDialogCustomColumnMultipleClientsSelector : BaseModel
    {
        [JsonProperty]
        public List<Dornebex.Noah.Portable.NoahWebService.Client> Clients { get; set; }
        [JsonProperty]
        public string Name { get; set; }
    }
}
