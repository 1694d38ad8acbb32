using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dornebex.Noah.Portable.NoahWebService {
    /// <summary>
    /// The second service that the trials screen calls beside IWebService: light, cached reads
    /// (a lite accession, a species' labels) and the characterization grades that select the same
    /// grade. Each call carries the signature of the screen that the service caches it for.
    /// </summary>
    [ServiceContract(Namespace = "http://www.Dornebex.com/noah/")]
    public interface INoahWebService {
        [OperationContract] AccessionLite CacheLoadAccessionLite(string signature, Guid idAccession);
        [OperationContract] SpeciesLabelLite[] ListSpeciesLabels(Guid idSpecies);
        [OperationContract] CharacterizationValueLiteResult[] ListVarietiesByCharacterizationValue(string signature, Guid? idSpecies, Guid idCharacterizationGroup, Guid? idSpeciesCharacterization, Guid? idScope);
        [OperationContract] Guid[] GetIdAccessionByCharacterizationGradeRange(string signature, FilterSpecification filter, Guid[] idsCharacterizationConcepts, Guid[] idsAccession);
    }

    /// <summary>
    /// The second service's client (endpoint "NoahWebServiceClient" of the .config file), one per
    /// use: it is disposed when done.
    /// </summary>
    public class NoahWebServiceClient : ClientBase<INoahWebService>, INoahWebService {
        public const string EndpointName = "NoahWebServiceClient";

        public NoahWebServiceClient() : base(EndpointName) {
        }

        public AccessionLite CacheLoadAccessionLite(string signature, Guid idAccession) {
            return Channel.CacheLoadAccessionLite(signature, idAccession);
        }

        public SpeciesLabelLite[] ListSpeciesLabels(Guid idSpecies) {
            return Channel.ListSpeciesLabels(idSpecies);
        }

        public CharacterizationValueLiteResult[] ListVarietiesByCharacterizationValue(string signature, Guid? idSpecies, Guid idCharacterizationGroup, Guid? idSpeciesCharacterization, Guid? idScope) {
            return Channel.ListVarietiesByCharacterizationValue(signature, idSpecies, idCharacterizationGroup, idSpeciesCharacterization, idScope);
        }

        public Guid[] GetIdAccessionByCharacterizationGradeRange(string signature, FilterSpecification filter, Guid[] idsCharacterizationConcepts, Guid[] idsAccession) {
            return Channel.GetIdAccessionByCharacterizationGradeRange(signature, filter, idsCharacterizationConcepts, idsAccession);
        }
    }

    /// <summary>
    /// Where the screens ask the second service for what its cache answers.
    /// </summary>
    public static class WebCacheManager {
        /// <summary>
        /// The accessions (among idsAccession) whose characterization, in the concepts given, has a
        /// grade in the filter's range.
        /// </summary>
        public static IEnumerable<Guid> ProcessGetIdAccessionByCharacterizationGradeRange(string signature, FilterSpecification filter, Guid[] idsCharacterizationConcepts, Guid[] idsAccession) {
            using (var client = Global.CreateWebServiceClient()) {
                return client.GetIdAccessionByCharacterizationGradeRange(signature, filter, idsCharacterizationConcepts, idsAccession) ?? new Guid[0];
            }
        }
    }

    [DataContract(Name = "AccessionLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionLite : Row {
        [DataMember] public Guid IdScope { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
    }

    [DataContract(Name = "SpeciesLabelLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class SpeciesLabelLite : Row {
        [DataMember] public CharacterizationTypeLite CharacterizationTypeLite { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
        [DataMember] public Guid? IdSpeciesCharacterization { get; set; }
    }

    [DataContract(Name = "CharacterizationTypeLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationTypeLite : Row {
        [DataMember] public string Code { get; set; }
    }

    /// <summary>
    /// A grade of a characterization: its value (Id) and how it is written (Code).
    /// </summary>
    [DataContract(Name = "CharacterizationValueLiteResult", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationValueLiteResult : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public int Id { get; set; }
    }

    [DataContract(Name = "FilterSpecification", Namespace = "http://www.Dornebex.com/noah/")]
    public class FilterSpecification : Row {
        [DataMember] public DataFilter CharacterizationFilter { get; set; }
        [DataMember] public Guid[] FamilySpecies { get; set; }
        [DataMember] public GradeRange GradeRange { get; set; }
        [DataMember] public Guid[] IdCharacterizationConcepts { get; set; }
        [DataMember] public Guid? IdHarvestMaster { get; set; }
        [DataMember] public Guid? IdScope { get; set; }
        [DataMember] public bool? IncludeRelated { get; set; }
        [DataMember] public Guid? OpenTestScopeType { get; set; }
        [DataMember] public Guid? ScopeType { get; set; }
    }

    [DataContract(Name = "DataFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataFilter : Row { }

    /// <summary>
    /// A range of grades: Inf and Sup are each an operator and a value.
    /// </summary>
    [DataContract(Name = "GradeRange", Namespace = "http://www.Dornebex.com/noah/")]
    [KnownType(typeof(GradeRange2Int))]
    [KnownType(typeof(GradeRange2String))]
    public class GradeRange : Row {
        [DataMember] public string LimitInf_Op { get; set; }
        [DataMember] public string LimitSup_Op { get; set; }
    }

    [DataContract(Name = "GradeRange2Int", Namespace = "http://www.Dornebex.com/noah/")]
    public class GradeRange2Int : GradeRange {
        [DataMember] public int LimitInf_Value1 { get; set; }
        [DataMember] public int LimitSup_Value1 { get; set; }
    }

    [DataContract(Name = "GradeRange2String", Namespace = "http://www.Dornebex.com/noah/")]
    public class GradeRange2String : GradeRange {
        [DataMember] public string LimitInf_Value1 { get; set; }
        [DataMember] public string LimitSup_Value1 { get; set; }
    }

    [DataContract(Name = "RequestAccessionIds", Namespace = "http://www.Dornebex.com/noah/")]
    public class RequestAccessionIds : Row {
        [DataMember] public Guid? CancelSignalGuid { get; set; }
        [DataMember] public FilterSpecification Filter { get; set; }
        [DataMember] public bool QueryItems { get; set; }
    }
}
