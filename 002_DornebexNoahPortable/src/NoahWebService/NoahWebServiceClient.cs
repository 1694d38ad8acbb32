using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Dornebex.Noah.Portable.NoahWebService {
    /// <summary>
    /// The second service that the trials screen calls beside IWebService: light, cached reads
    /// (a lite accession, a species' labels) and the characterization grades that select the same
    /// grade. Each call carries the signature of the screen that the service caches it for.
    /// </summary>
    [ServiceContract(Namespace = "http://www.Dornebex.com/noah/")]
    public interface INoahWebService {
        [OperationContract] AccessionLite CacheLoadAccessionLite(string signature, Guid idAccession);
        [OperationContract] Concept CacheLoadConcept(string signature, Guid idConcept);
        [OperationContract] Task<CharacterizationTableRow[]> GetCharacterizationTableBySpecificationAndAccessionsAsync(string signature, CharacterizationGroupSpecification2 specification, GetCharacterizationValueFilter filter, Guid? cancelSignal);
        [OperationContract] Trial LoadTrial(string signature, TrialSpecification specification);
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

        public Concept CacheLoadConcept(string signature, Guid idConcept) {
            return Channel.CacheLoadConcept(signature, idConcept);
        }

        public Task<CharacterizationTableRow[]> GetCharacterizationTableBySpecificationAndAccessionsAsync(string signature, CharacterizationGroupSpecification2 specification, GetCharacterizationValueFilter filter, Guid? cancelSignal) {
            return Channel.GetCharacterizationTableBySpecificationAndAccessionsAsync(signature, specification, filter, cancelSignal);
        }

        public Trial LoadTrial(string signature, TrialSpecification specification) {
            return Channel.LoadTrial(signature, specification);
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

    /// <summary>
    /// A label of a species: one of its characterization types, with the concept that the type's
    /// rows are of.
    /// </summary>
    [DataContract(Name = "SpeciesLabelLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class SpeciesLabelLite : Row {
        [DataMember] public SpeciesCharacterizationType CharacterizationTypeLite { get; set; }
        [DataMember] public Guid? IdConcept { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
        [DataMember] public Guid? IdSpeciesCharacterization { get; set; }
    }

    /// <summary>
    /// A characterization type of a species, told by its code (as a group code of the
    /// characterization rows names it). The types that the trials' tables tell apart stand here
    /// by name; any other code is a type all the same, equal to another of the same code.
    /// </summary>
    [DataContract(Name = "CharacterizationTypeLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class SpeciesCharacterizationType : Row {
        public static readonly SpeciesCharacterizationType Unknown = new SpeciesCharacterizationType { Code = "Unknown" };
        public static readonly SpeciesCharacterizationType Fruits = new SpeciesCharacterizationType { Code = "Fruits" };
        public static readonly SpeciesCharacterizationType Peel = new SpeciesCharacterizationType { Code = "Peel" };
        public static readonly SpeciesCharacterizationType MainFruitCharacters = new SpeciesCharacterizationType { Code = "MainFruitCharacters" };
        public static readonly SpeciesCharacterizationType MainPlantCharacters = new SpeciesCharacterizationType { Code = "MainPlantCharacters" };
        public static readonly SpeciesCharacterizationType PeelProperties = new SpeciesCharacterizationType { Code = "PeelProperties" };
        public static readonly SpeciesCharacterizationType MorphologicalDescriptors = new SpeciesCharacterizationType { Code = "MorphologicalDescriptors" };
        public static readonly SpeciesCharacterizationType DescriptionOfTheVariety = new SpeciesCharacterizationType { Code = "DescriptionOfTheVariety" };
        public static readonly SpeciesCharacterizationType VarietyDescription = new SpeciesCharacterizationType { Code = "VarietyDescription" };
        public static readonly SpeciesCharacterizationType GroupPedigree = new SpeciesCharacterizationType { Code = "GroupPedigree" };
        public static readonly SpeciesCharacterizationType Pedigree = new SpeciesCharacterizationType { Code = "Pedigree" };

        /// <summary>
        /// The types named above.
        /// </summary>
        public static readonly SpeciesCharacterizationType[] Known = { Unknown, Fruits, Peel, MainFruitCharacters, MainPlantCharacters, PeelProperties, MorphologicalDescriptors, DescriptionOfTheVariety, VarietyDescription, GroupPedigree, Pedigree };

        [DataMember] public string Code { get; set; }

        /// <summary>
        /// The type of a code; false (and null) when there is no code.
        /// </summary>
        public static bool TryParse(string code, out SpeciesCharacterizationType type) {
            type = string.IsNullOrEmpty(code) ? null : new SpeciesCharacterizationType { Code = code };
            return type != null;
        }

        public bool IsEquals(SpeciesCharacterizationType other) {
            return other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) {
            return IsEquals(obj as SpeciesCharacterizationType);
        }

        public override int GetHashCode() {
            return (Code ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public override string ToString() {
            return Code;
        }
    }

    /// <summary>
    /// What a trial is found by.
    /// </summary>
    [DataContract(Name = "TrialSpecification", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialSpecification : Row {
        [DataMember] public string Code { get; set; }
    }

    /// <summary>
    /// Which characterization table rows are asked for: of the species, of these accessions and
    /// varieties, in the trial's scope type (with the related scopes when IncludeRelated).
    /// </summary>
    [DataContract(Name = "CharacterizationGroupSpecification2", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupSpecification2 : Row {
        [DataMember] public Guid[] IdAccessions { get; set; }
        [DataMember] public Guid[] IdSpecies { get; set; }
        [DataMember] public Guid[] IdSpeciesVarieties { get; set; }
        [DataMember] public bool IncludeRelated { get; set; }
        [DataMember] public Guid ScopeType { get; set; }
    }

    /// <summary>
    /// What the characterization table rows carry besides their values.
    /// </summary>
    [DataContract(Name = "GetCharacterizationValueFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class GetCharacterizationValueFilter : Row {
        [DataMember] public bool CollectVarietals { get; set; }
        [DataMember] public bool IncludePedigree { get; set; }
        [DataMember] public bool IncludeSummaryDescription { get; set; }
        [DataMember] public bool IncludeVarietyDescription { get; set; }
    }

    /// <summary>
    /// A species as the trials' characterization tables name it.
    /// </summary>
    [DataContract(Name = "SpeciesLite", Namespace = "http://www.Dornebex.com/noah/")]
    public class SpeciesLite : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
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
