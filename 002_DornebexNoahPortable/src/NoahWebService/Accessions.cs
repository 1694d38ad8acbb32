using System;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "Accession", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class Accession : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string FilialLabel { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdCharacterization { get; set; }
        [DataMember] public Guid IdCharacterizationGroup { get; set; }
        [DataMember] public Guid IdCompany { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
        [DataMember] public Guid[] IdsAreas { get; set; }
        [DataMember] public AccessionPedigreeInfo PedigreeInfo { get; set; }
        [DataMember] public string PedigreeLabel { get; set; }
        [DataMember] public DateTime RegistryDate { get; set; }
        [DataMember] public TypeSpecies Species { get; set; }
        [DataMember] public AccessionState State { get; set; }
        [DataMember] public string[] To_SameAccessionsCodes { get; set; }
        [DataMember] public AccessionType Type { get; set; }
        [DataMember] public VarietyZ VarietyZ { get; set; }
    }

    [DataContract(Name = "AccessionType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionType {
        [EnumMember] Unknown,
        [EnumMember] Seed,
        [EnumMember] Plant,
        [EnumMember] Fruit,
        [EnumMember] Tree,
        [EnumMember] Root,
        [EnumMember] Bulb,
        [EnumMember] Animal,
        [EnumMember] Bacterium,
        [EnumMember] Oil,
        [EnumMember] SeedFlour,
        [EnumMember] DegreasedSeedFlour,
        [EnumMember] HydrolyzedProtein,
        [EnumMember] EthanolicExtract
    }

    [DataContract(Name = "AccessionState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionState {
        [EnumMember] Ok
    }

    [DataContract(Name = "AccessionAbioticStress", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionAbioticStress : Row {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract(Name = "AccessionBusinessState", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionBusinessState : Row { }

    [DataContract(Name = "AccessionBusinessStateClientTarget", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionBusinessStateClientTarget : Row { }

    [DataContract(Name = "AccessionCrossesFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionCrossesFilter : Row { }

    [DataContract(Name = "AccessionCrossesResult", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionCrossesResult : Row { }

    [DataContract(Name = "AccessionEvent", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionEvent : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public string Details { get; set; }
        [DataMember] public string EventTypeName { get; set; }
    }

    [DataContract(Name = "AccessionEventType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionEventType { }

    [DataContract(Name = "AccessionFilial", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionFilial { }

    [DataContract(Name = "AccessionFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionFilter : Row { }

    [DataContract(Name = "AccessionInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionInfo : Row {
        [DataMember] public Guid IdAccession { get; set; }
        [DataMember] public Guid? IdLocation { get; set; }
        [DataMember] public AccessionResistance[] Resistances { get; set; }
        [DataMember] public AccessionAbioticStress[] Tolerances { get; set; }
    }

    [DataContract(Name = "AccessionOrigin", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionOrigin : Row {
        [DataMember] public AccessionOriginBranch Branch { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public int Count { get; set; }
        [DataMember] public Guid IdAccession { get; set; }
        [DataMember] public bool IsOnlyOneOrigin { get; set; }
    }

    [DataContract(Name = "AccessionOriginBranch", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionOriginBranch {
        [EnumMember] Female,
        [EnumMember] Male
    }

    [DataContract(Name = "AccessionPedigreeInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class AccessionPedigreeInfo : Row {
        [DataMember] public string AccessionFemaleCode { get; set; }
        [DataMember] public string AccessionMaleCode { get; set; }
        [DataMember] public int? Backcross { get; set; }
        [DataMember] public Guid IdAccession { get; set; }
        [DataMember] public Guid? IdAccessionFemale { get; set; }
        [DataMember] public Guid? IdAccessionMale { get; set; }
        [DataMember] public Guid? IdOriginAccession { get; set; }
        [DataMember] public string OriginAccessionCode { get; set; }
    }

    [DataContract(Name = "AccessionResistance", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionResistance : Row {
        [DataMember] public AccessionResistanceType Value { get; set; }
    }

    [DataContract(Name = "AccessionResistanceType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum AccessionResistanceType {
        [EnumMember] S,
        [EnumMember] IR,
        [EnumMember] HR
    }

    [DataContract(Name = "AccessionSentFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessionSentFilter : Row { }

    [DataContract(Name = "Pedigree", Namespace = "http://www.Dornebex.com/noah/")]
    public class Pedigree : Row {
        [DataMember] public Guid IdAccession { get; set; }
    }

    [DataContract(Name = "VarietyZ", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class VarietyZ : Row {
        [DataMember] public Denomination[] Denominations { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
    }

    [DataContract(Name = "VarietyZFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class VarietyZFilter : Row { }

    [DataContract(Name = "VarietyZInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class VarietyZInfo : Row {
        [DataMember] public Guid IdVariety { get; set; }
    }

    [DataContract(Name = "VarietyPrice", Namespace = "http://www.Dornebex.com/noah/")]
    public class VarietyPrice : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "Denomination", Namespace = "http://www.Dornebex.com/noah/")]
    public class Denomination : Row {
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdVarietyZ { get; set; }
        [DataMember] public DenominationInfo Info { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public VarietyZ VarietyZ { get; set; }
    }

    [DataContract(Name = "DenominationCountry", Namespace = "http://www.Dornebex.com/noah/")]
    public class DenominationCountry : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "DenominationCountryFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class DenominationCountryFilter : Row { }

    [DataContract(Name = "DenominationFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class DenominationFilter : Row { }

    [DataContract(Name = "DenominationInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class DenominationInfo : Row { }

    [DataContract(Name = "DenominationType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum DenominationType {
        [EnumMember] Text
    }

    [DataContract(Name = "TypeGenus", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeGenus : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "TypeSpecies", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeSpecies : Row {
        [DataMember] public string CommonName { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdGenus { get; set; }
        [DataMember] public string ScientificName { get; set; }
    }

    [DataContract(Name = "TypeSubspecies", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeSubspecies : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeSubsubspecies", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeSubsubspecies : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeAbioticStress", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeAbioticStress : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeImprovement", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeImprovement : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "CountrySpeciesDirectory", Namespace = "http://www.Dornebex.com/noah/")]
    public class CountrySpeciesDirectory : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "Entry", Namespace = "http://www.Dornebex.com/noah/")]
    public class Entry : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdAccession { get; set; }
        [DataMember] public int? Seeds { get; set; }
        [DataMember] public decimal? Weight { get; set; }
    }

    [DataContract(Name = "EntryCleaning", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryCleaning : Row { }

    [DataContract(Name = "EntryDiseaseTest", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryDiseaseTest : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "EntryFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryFilter : Row { }

    [DataContract(Name = "EntryHealthAnalyses", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryHealthAnalyses : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "EntryImprovement", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryImprovement : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "EntryInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryInfo : Row { }

    [DataContract(Name = "EntryPlant", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryPlant : Row { }

    [DataContract(Name = "EntryPlantLocation", Namespace = "http://www.Dornebex.com/noah/")]
    public class EntryPlantLocation : Row { }

    [DataContract(Name = "Pathogen", Namespace = "http://www.Dornebex.com/noah/")]
    public class Pathogen : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "PathogenSpecies", Namespace = "http://www.Dornebex.com/noah/")]
    public class PathogenSpecies : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdPathogen { get; set; }
        [DataMember] public Guid IdSpecies { get; set; }
    }

    [DataContract(Name = "VirtualAccession", Namespace = "http://www.Dornebex.com/noah/")]
    public class VirtualAccession : Row { }

    [DataContract(Name = "VirtualAccessionsPrinting", Namespace = "http://www.Dornebex.com/noah/")]
    public class VirtualAccessionsPrinting : Row { }

    [DataContract(Name = "SameAccessionCopyTask", Namespace = "http://www.Dornebex.com/noah/")]
    public class SameAccessionCopyTask : Row { }

    [DataContract(Name = "ForbiddenCross", Namespace = "http://www.Dornebex.com/noah/")]
    public class ForbiddenCross : Row { }

    [DataContract(Name = "ForbiddenCrossType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ForbiddenCrossType { }

    [DataContract(Name = "DominanceRule", Namespace = "http://www.Dornebex.com/noah/")]
    public class DominanceRule : Row { }

    [DataContract(Name = "Incidence", Namespace = "http://www.Dornebex.com/noah/")]
    public class Incidence : Row { }

    [DataContract(Name = "TypeBacteria", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeBacteria : Row { }

    [DataContract(Name = "TypeDisease", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeDisease : Row { }

    [DataContract(Name = "TypeFungus", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeFungus : Row { }

    [DataContract(Name = "TypeInsect", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeInsect : Row { }

    [DataContract(Name = "TypeHealthMethod", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeHealthMethod : Row { }

    [DataContract(Name = "TypeCleaningMethod", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeCleaningMethod : Row { }

    [DataContract(Name = "TypeThreshingMethod", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeThreshingMethod : Row { }

    [DataContract(Name = "TypeDamp", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeDamp : Row { }

    [DataContract(Name = "TypeDrying", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeDrying : Row { }

    [DataContract(Name = "Damp", Namespace = "http://www.Dornebex.com/noah/")]
    public class Damp : Row { }

    [DataContract(Name = "DampDrying", Namespace = "http://www.Dornebex.com/noah/")]
    public class DampDrying : Row { }

    [DataContract(Name = "TypeBusinessState", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeBusinessState : Row { }
}
