using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Dornebex.Noah.Portable.NoahWebService {
    /// <summary>
    /// The gateway: the server's REST service (JSON) for characterization files and the offline
    /// works. Its address is the .config file's (ConfigurationManager.NoahGateway.Service).
    /// </summary>
    public class Service : IDisposable {
        // One connection serves every Service: disposing one ends nothing that another, or an
        // editor that keeps it, still uses.
        private static readonly HttpClient client = new HttpClient();

        private readonly Uri address;

        public Service(string address) {
            this.address = new Uri(address.EndsWith("/") ? address : address + "/");
        }

        /// <summary>
        /// The characterization file (the editor's work, as JSON) of the accessions kept at
        /// accessionLocation, in the data definitions given; empty when the gateway has none.
        /// </summary>
        public Task<string> GetCharacterizationXDefinitionFileAsync(CancellationToken cancellationToken, string accessionLocation, Guid[] idDataDefinitions) {
            var query = "CharacterizationXDefinitionFile?accessionLocation=" + Uri.EscapeDataString(accessionLocation)
                + string.Concat((idDataDefinitions ?? new Guid[0]).Select(x => "&idDataDefinitions=" + x.ToString("D")));
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, new Uri(address, query)), cancellationToken);
        }

        /// <summary>
        /// A page (1 on) of the works of a category that match the filter (field name → value).
        /// </summary>
        public Task<QueryResultValue<Work>> Post_WorkListAsync(string cultural, Dictionary<string, string> filter, int category, string sort, int page, int pageSize) {
            return PostAsync<QueryResultValue<Work>>("WorkList", new { cultural, filter, category, sort, page, pageSize });
        }

        /// <summary>
        /// A new offline characterization work of the object (its code).
        /// </summary>
        public Task<Work> Post_NewCharacterizationOffilineWorkAsync(string cultural, string objectCode) {
            return PostAsync<Work>("NewCharacterizationOffilineWork", new { cultural, objectCode });
        }

        private async Task<T> PostAsync<T>(string operation, object body) {
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(address, operation)) {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            var json = await SendAsync(request, CancellationToken.None);
            return string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The answer's text; a failed answer throws (HttpRequestException).
        /// </summary>
        private static async Task<string> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            using (request)
            using (var response = await client.SendAsync(request, cancellationToken)) {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public void Dispose() {
        }
    }

    [DataContract(Name = "Work", Namespace = "http://www.Dornebex.com/noah/")]
    public class Work : Row {
        [DataMember] public long Id { get; set; }
        [DataMember] public string ObjectCode { get; set; }
    }

    /// <summary>
    /// A page of a query's result.
    /// </summary>
    [DataContract(Name = "QueryResultValueOf{0}", Namespace = "http://www.Dornebex.com/noah/")]
    public class QueryResultValue<T> : Row {
        [DataMember] public T[] Items { get; set; }
        [DataMember] public int PageSize { get; set; }
    }
}

namespace Dornebex.Noah.Portable.Controls.Trials {
    /// <summary>
    /// The settings of the .config file that the trials screen reads beside the WCF endpoints. It
    /// stands in the screen's namespace, where it is read: elsewhere the name is the framework's.
    /// </summary>
    public static class ConfigurationManager {
        public static class NoahGateway {
            /// <summary>
            /// The gateway's address (appSettings "NoahGateway.Service").
            /// </summary>
            public static string Service => System.Configuration.ConfigurationManager.AppSettings["NoahGateway.Service"];
        }
    }
}
