using System;
using System.Data.SQLite;
using System.IO;
using Directory = System.IO.Directory;
using File = System.IO.File;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Dornebex.Noah.Portable;
using Dornebex.Noah.Portable.Controls.Researches;
using Dornebex.Noah.Portable.NoahWebService;
using UtilitiesLibrary.Data.SQLiteUtilities;
using Xunit;

namespace NoahPortable.Tests.Cache
{
    /// <summary>
    /// A refusal of the service with no server: while Fault is set, a call raises it as its channel
    /// to the service is made, before it connects (the tests' .config gives the service's endpoint
    /// this behaviour). Unset, it does nothing.
    /// </summary>
    public class RefusingBehavior : BehaviorExtensionElement, IEndpointBehavior
    {
        public static FaultException Fault { get; set; }

        public override Type BehaviorType => typeof(RefusingBehavior);

        protected override object CreateBehavior() => new RefusingBehavior();

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            if (Fault != null)
                throw Fault;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }

    /// <summary>
    /// The cache as the screens use it. No server answers here (the endpoint is a closed port):
    /// what is cached stands for what an earlier load or save put there, and a load that reaches
    /// the service fails.
    /// </summary>
    [Collection("Global")]
    public class CacheObjectTests : IDisposable
    {
        private readonly string directory = Path.Combine(Path.GetTempPath(), "NoahPortableTests." + Guid.NewGuid().ToString("N"));

        public CacheObjectTests()
        {
            Global.ApplicationDirectory = directory;
            Global.ThreadPool.Start("Tests");
        }

        public void Dispose()
        {
            Global.ApplicationDirectory = null;
            Global.Company = null;
            try
            {
                Directory.Delete(directory, true);
            }
            catch (IOException)
            {
                // The data values' database stays open (Windows keeps the file).
            }
        }

        private bool ServiceWasCalled()
        {
            Global.FlushLog();
            var file = Path.Combine(directory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(file) && File.ReadAllText(file).Contains("Global CallAPI: ");
        }

        [Fact]
        public void ALoadIsServedFromTheCacheUntilTheServerInvalidatesWhatItDependsOn()
        {
            var id = Guid.NewGuid();
            var other = Guid.NewGuid();
            Global.Cache.Add("Accession." + id.ToString("N"), new Accession { Id = id }, id.ToString("N"));
            Global.Cache.Add("Accession." + other.ToString("N"), new Accession { Id = other }, other.ToString("N"));

            Assert.Equal(id, CacheObject.LoadAccession(id)?.Id);

            new ClientCallback().InvalidateCacheDependencies(new[] { id.ToString("N") });
            Assert.True(SpinWait.SpinUntil(() => Global.Cache["Accession." + id.ToString("N")] == null, 5000));

            // The next load goes to the service, which fails: the placeholder it caches reads as null.
            Assert.Null(CacheObject.LoadAccession(id));
            Assert.Equal(other, CacheObject.LoadAccession(other)?.Id);

            // So do the loads that log the failure and get no reply.
            Assert.Null(CacheObject.LoadDataGroup(Guid.NewGuid()));
            Assert.Null(CacheObject.LoadTypeSpecies(Guid.NewGuid()));
        }

        [Fact]
        public void DayValuesTheServiceCouldNotGiveAreNotKeptAsEmptyValues()
        {
            var group = Guid.NewGuid();
            var definitions = new[] { Guid.NewGuid() };

            // Each load that fails gives new empty values to fill, and the next one asks again.
            var first = CacheObject.LoadCharacterizationDataValues(group, definitions).Single();
            Assert.True(first.IsNew);
            Assert.NotEqual(first.Id, CacheObject.LoadCharacterizationDataValues(group, definitions).Single().Id);
        }

        [Fact]
        public void AnExpiredEntryCallsBackItsListenersAndTheNextLoadAsksTheServiceAgain()
        {
            var id = Guid.NewGuid();
            Global.Cache.Add("PackageInfo." + id.ToString("N"), new PackageInfo { IdPackage = id }, DateTime.UtcNow.AddSeconds(1), "Info.IdPackage." + id.ToString("N"));
            var expired = new ManualResetEventSlim();

            Assert.Equal(id, CacheObject.LoadPackageInfo(id, (key, value) => expired.Set())?.IdPackage);

            Assert.True(expired.Wait(5000));
            Assert.Null(CacheObject.LoadPackageInfo(id));
        }

        [Fact]
        public void ABatchGroupsValuesByTheirDefinitionsTypeAndAsksTheServiceOnlyForWhatIsNotCached()
        {
            CharacterizationDataValue Value(DataType type, object cached, string prefix, params Guid[] history)
            {
                var definition = new DataDefinition { Id = Guid.NewGuid(), Type = type };
                Global.Cache.Add("DataDefinition." + definition.Id.ToString("N"), definition);
                var value = new CharacterizationDataValue { IdDataDefinition = definition.Id, IdDataValue = Guid.NewGuid() };
                Global.Cache.Add(prefix + value.IdDataValue.Value.ToString("N"), cached);
                value.History = history.Select(x => new CharacterizationDataValueHistory { IdDataValue = x }).ToArray();
                return value;
            }
            var previous = Guid.NewGuid();
            Global.Cache.Add("DataIntValue." + previous.ToString("N"), 1L);
            var photo = new DataFileValue { Id = Guid.NewGuid() };
            var enumValue = Value(DataType.Enum, 2L, "DataIntValue.", previous);
            var values = new[]
            {
                new[] { enumValue, Value(DataType.Date, 738945L, "DataIntValue."), null },
                null,
                new[] { Value(DataType.Bit, true, "DataBitValue."), Value(DataType.String, "red", "DataStringValue.") },
                new[] { Value(DataType.Photo, photo, "GetDataFileValue.") },
            };

            var result = CacheObject.GetDataValueMultiple(values);
            Assert.Equal(new[] { 2L, 738945L }, result.IntValues.Select(x => x.Value));
            Assert.Equal(new[] { true }, result.BitValues.Select(x => x.Value));
            Assert.Equal(new[] { "red" }, result.StringValues.Select(x => x.Value));
            Assert.Same(photo, result.FileValues.Single());
            Assert.Null(result.DecimalValues);
            Assert.Equal(new[] { 1L, 2L, 738945L }, CacheObject.GetDataValueMultiple(values, loadHistoryValues: true).IntValues.Select(x => x.Value).OrderBy(x => x));
            Assert.False(ServiceWasCalled());

            // One value not cached: the rest still comes from the cache, the missing one is asked for.
            enumValue.IdDataValue = Guid.NewGuid();
            Assert.Equal(new[] { 738945L }, CacheObject.GetDataValueMultiple(values).IntValues.Select(x => x.Value));
            Assert.True(ServiceWasCalled());
        }

        [Fact]
        public void TheServersRefusalOfAResearchListingReachesTheHandlerThatTellsIt()
        {
            var refusal = new FaultException<NoahException>(new NoahException(), "Not allowed to list researches");
            var answered = new ManualResetEventSlim();
            Exception error = null;
            RefusingBehavior.Fault = refusal;
            try
            {
                // A species of its own: no listing cached before answers in the service's place.
                CacheObject.ListResearchesAsync(Guid.NewGuid(), false, new ResearchState[0], null, (ids, total, ex) =>
                {
                    error = ex;
                    answered.Set();
                });
                Assert.True(answered.Wait(10000));
            }
            finally
            {
                RefusingBehavior.Fault = null;
            }

            Assert.Same(refusal, error);
        }

        [Fact]
        public void AResearchWhosePhasesTheServerRefusesIsFoundOnceWithTheRefusal()
        {
            // The list and the research as an earlier lookup cached them: only the phases reach the service.
            var research = new Research { Id = Guid.NewGuid(), Code = "R" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            var states = string.Join(",", Enum.GetValues(typeof(ResearchState)).Cast<ResearchState>());
            Global.Cache.Add($"Research.List.All.False.{states}.NULL", Tuple.Create(new[] { research.Id }, 1));
            Global.Cache.Add("Research." + research.Id.ToString("N"), research);
            var answers = 0;
            var answered = new ManualResetEventSlim();
            string error = null;
            RefusingBehavior.Fault = new FaultException<NoahException>(new NoahException(), "Not allowed to list phases");
            try
            {
                ResearchByCode.FindAsync(research.Code, (found, phases, message) =>
                {
                    Assert.Same(research, found);
                    error = message;
                    Interlocked.Increment(ref answers);
                    answered.Set();
                });
                Assert.True(answered.Wait(10000));
            }
            finally
            {
                RefusingBehavior.Fault = null;
            }

            Assert.Contains("Not allowed to list phases", error);
            Thread.Sleep(200);
            Assert.Equal(1, answers);
        }

        [Fact]
        public void AValueKeptInTheLocalDatabaseIsServedWithoutTheServiceAndThenFromTheCache()
        {
            // Mono's WCF leaves a transaction on a thread whose call failed; SQLite would enlist in it.
            System.Transactions.Transaction.Current = null;
            Global.Company = new Company { Id = Guid.NewGuid() };
            var id = Guid.NewGuid();
            Assert.Null(CacheObject.GetDataIntValue(id, onlyCache: true));

            // Ids are kept as the 16 bytes that their 32 hex digits spell.
            var blob = Enumerable.Range(0, 16).Select(i => Convert.ToByte(id.ToString("N").Substring(2 * i, 2), 16)).ToArray();
            var date = new DateTime(2024, 3, 1);
            var file = Path.Combine(directory, "LocalData", "DataValues_" + Global.Company.Id.ToString("N").ToUpper() + ".sqlite");
            using (var db = new SQLiteConnector(file, SynchronizationModes.Normal, false, true))
                db.Execute("INSERT INTO IntegerDataValue(Id, Value) VALUES({0}, {1});", blob, date.Ticks / TimeSpan.TicksPerDay);

            Assert.Equal(date, CacheObject.GetDataDateValue(id, onlyCache: true));
            Assert.Equal(date.Ticks / TimeSpan.TicksPerDay, Global.Cache["DataIntValue." + id.ToString("N")]);
            Assert.False(ServiceWasCalled());
        }
    }
}
