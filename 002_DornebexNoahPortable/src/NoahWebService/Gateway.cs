using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dornebex.Noah.Portable.NoahWebService {
    /// <summary>
    /// The gateway: the server's REST service (JSON) for characterization files. Its address is
    /// the .config file's (ConfigurationManager.NoahGateway.Service).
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
