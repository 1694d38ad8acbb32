/*
 * Declares the data contracts for trials, characterization tables, research, germination, field
 * layout and experiment tasks. A Trial holds its configuration, its TrialItems and its
 * TrialVarieties. Each TrialItem holds TrialItemVariety entries, which embed a
 * CharacterizationTableRow; that row holds a CharacterizationRow, which holds a
 * CharacterizationConcept and its Concepts. Research phases, samples, plants and crosses refer to
 * one another and to accessions by Guid ids. Only DataMember properties are serialized; the few
 * constructors build characterization rows on the client, and ByAccession is the only property
 * here that is never sent.
 */
using System;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "Trial", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class Trial : Row {
        /// <summary>
        /// Three-state: null is distinct from false.
        /// </summary>
        [DataMember] public bool? CharacterizationRelated { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public TrialConfiguration Configuration { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
        [DataMember] public int? Crop { get; set; }
        [DataMember] public string Cycle { get; set; }
        [DataMember] public string Goal { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// Non-nullable, so an omitted value reads as Guid.Empty.
        /// </summary>
        [DataMember] public Guid IdCharacterizationScopeType { get; set; }
        [DataMember] public Guid? IdSpecies { get; set; }
        /// <summary>
        /// ItemById searches this array. A null array makes the lookup return null, as does an id
        /// with no match, and with duplicate ids the first in array order wins.
        /// </summary>
        [DataMember] public TrialItem[] Items { get; set; }
        [DataMember] public string Season { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string Technical { get; set; }
        [DataMember] public string Time { get; set; }
        [DataMember] public TrialVariety[] TrialVarieties { get; set; }
        [DataMember] public string Type { get; set; }
        [DataMember] public bool UseRecoding { get; set; }
    }

    [DataContract(Name = "TrialConfiguration", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialConfiguration : Row {
        [DataMember] public bool AllowDataCollection { get; set; }
        [DataMember] public bool AllowFruits { get; set; }
        [DataMember] public bool AllowPlants { get; set; }
        /// <summary>
        /// A plain Guid array, null when the message omits it.
        /// </summary>
        [DataMember] public Guid[] DefaultDataDefinitions { get; set; }
    }

    [DataContract(Name = "TrialCloneRequest", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialCloneRequest : Row { }

    [DataContract(Name = "TrialDataForList", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialDataForList : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TrialFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialFilter : Row { }

    [DataContract(Name = "TrialItem", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class TrialItem : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdClient { get; set; }
        [DataMember] public Guid? IdResponsible { get; set; }
        [DataMember] public Guid? IdVariety { get; set; }
        /// <summary>
        /// IsFruit compares this value with "fruit" using case-sensitive ordinal equality: "fruit"
        /// counts, while "Fruit" or null does not.
        /// </summary>
        [DataMember] public string Kind { get; set; }
        [DataMember] public DateTime? LastEvaluationDate { get; set; }
        [DataMember] public TrialItemVariety[] TrialItemVarieties { get; set; }
    }

    [DataContract(Name = "TrialItemVariety", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialItemVariety : Row {
        [DataMember] public CharacterizationGroup CharacterizationGroup { get; set; }
        /// <summary>
        /// Despite its name, this member holds a CharacterizationTableRow; the CharacterizationRow
        /// itself sits in that table row's Row member.
        /// </summary>
        [DataMember] public CharacterizationTableRow CharacterizationRow { get; set; }
        /// <summary>
        /// Fruits and Plants are nullable counts, so null means no count and differs from 0.
        /// </summary>
        [DataMember] public int? Fruits { get; set; }
        [DataMember] public bool HasDataCollection { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdAccession { get; set; }
        [DataMember] public Guid? IdDenomination { get; set; }
        [DataMember] public Guid? IdParentItem { get; set; }
        [DataMember] public Guid? IdSpecies { get; set; }
        [DataMember] public Guid IdTrialItem { get; set; }
        [DataMember] public Guid IdTrialVariety { get; set; }
        [DataMember] public Guid? IdLocation { get; set; }
        [DataMember] public Guid? IdVariety { get; set; }
        [DataMember] public TrialItemVarietyInfo Info { get; set; }
        [DataMember] public string LongCode { get; set; }
        [DataMember] public int? Plants { get; set; }
        /// <summary>
        /// Nullable here, whereas TrialVariety.Position is a plain int that reads 0 when omitted.
        /// </summary>
        [DataMember] public int? Position { get; set; }
    }

    /// <summary>
    /// A variety's row of the characterization table: its characterization row, whose concept names
    /// the concepts (scopes) it is characterized in.
    /// </summary>
    /// <summary>
    /// A row of a characterization table: its characterization row, whose concept names the
    /// concepts (scopes) it is characterized in, the trial items it stands for and what it is of
    /// their accessions (main characters, summary characteristics, pedigree). ByAccession is the
    /// client's mark of a row that came from the item's accession.
    /// </summary>
    [DataContract(Name = "CharacterizationTableRow", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationTableRow : Row {
        public CharacterizationTableRow() {
        }

        /// <summary>
        /// Builds a row for one trial item. TrialItemIds becomes a one-element array (id X gives {
        /// X }), and the three Accession flags stay null. DataContractSerializer does not run
        /// constructors when reading, so rows received from the service never pass through here.
        /// </summary>
        public CharacterizationTableRow(Guid idTrialItem, Guid? idCharacterizationConcepts, CharacterizationRow row) {
            TrialItemIds = new[] { idTrialItem };
            IdCharacterizationConcepts = idCharacterizationConcepts;
            Row = row;
        }

        /// <summary>
        /// Three-state flags: null is distinct from false and is what both constructors leave.
        /// </summary>
        [DataMember] public bool? AccessionMainCharacters { get; set; }
        [DataMember] public bool? AccessionPedigree { get; set; }
        [DataMember] public bool? AccessionSummaryCharacteristics { get; set; }
        [DataMember] public Guid? IdCharacterizationConcepts { get; set; }
        [DataMember] public CharacterizationRow Row { get; set; }
        /// <summary>
        /// An array, so one row can stand for several trial items; the constructor starts it with
        /// exactly one.
        /// </summary>
        [DataMember] public Guid[] TrialItemIds { get; set; }

        /// <summary>
        /// Carries no DataMember, so it is never sent. On any row read from the service it is
        /// false, and it holds only what client code sets after receipt.
        /// </summary>
        public bool ByAccession { get; set; }
    }

    [DataContract(Name = "CharacterizationRow", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationRow : Row {
        public CharacterizationRow() {
        }

        /// <summary>
        /// Wraps a concept; Values and Varietals stay null and VarietyDescription false until set.
        /// </summary>
        public CharacterizationRow(CharacterizationConcept concept) {
            Concept = concept;
        }

        [DataMember] public CharacterizationConcept Concept { get; set; }
        [DataMember] public CharacterizationDataValue[] Values { get; set; }
        [DataMember] public Varietal[] Varietals { get; set; }
        [DataMember] public bool VarietyDescription { get; set; }
    }

    [DataContract(Name = "CharacterizationConcept", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationConcept : Row {
        public CharacterizationConcept() {
        }

        /// <summary>
        /// A null concept gives a null array rather than an array holding one null. For example
        /// ("G", c) gives [c] and ("G", null) gives null, so right after this constructor Concept
        /// is either null or holds exactly one entry.
        /// </summary>
        public CharacterizationConcept(string groupCode, Concept concept) {
            GroupCode = groupCode;
            Concept = concept == null ? null : new[] { concept };
        }

        /// <summary>
        /// An array even though the constructor puts in at most one element; data read from the
        /// service may hold any number.
        /// </summary>
        [DataMember] public Concept[] Concept { get; set; }
        [DataMember] public string GroupCode { get; set; }
    }

    [DataContract(Name = "Concept", Namespace = "http://www.Dornebex.com/noah/")]
    public class Concept : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "Varietal", Namespace = "http://www.Dornebex.com/noah/")]
    public class Varietal : Row {
        [DataMember] public VarietalHusband[] CharacterizationConcepts_Varietal_Husbands { get; set; }
    }

    [DataContract(Name = "VarietalHusband", Namespace = "http://www.Dornebex.com/noah/")]
    public class VarietalHusband : Row {
        [DataMember] public Guid? IdVarietalHusband { get; set; }
    }

    [DataContract(Name = "TrialItemVarietyDataCollection", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialItemVarietyDataCollection : Row {
        [DataMember] public CharacterizationGroup CharacterizationGroup { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// IdParent is non-nullable and ParentType defaults to TrialItemVariety (0), so an unset
        /// pair reads as Guid.Empty under TrialItemVariety.
        /// </summary>
        [DataMember] public Guid IdParent { get; set; }
        [DataMember] public TrialItemVarietyDataCollectionType ParentType { get; set; }
    }

    /// <summary>
    /// Exchanged by member name; renaming a member changes the contract.
    /// </summary>
    [DataContract(Name = "TrialItemVarietyDataCollectionType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TrialItemVarietyDataCollectionType {
        [EnumMember] TrialItemVariety,
        [EnumMember] Fruit,
        [EnumMember] Plant,
        [EnumMember] DataCollection
    }

    [DataContract(Name = "TrialItemVarietyFruit", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialItemVarietyFruit : Row {
        [DataMember] public CharacterizationGroup CharacterizationGroup { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool HasDataCollection { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdTrialItemVariety { get; set; }
    }

    [DataContract(Name = "TrialItemVarietyInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialItemVarietyInfo : Row {
        [DataMember] public string Code { get; set; }
        /// <summary>
        /// A separate member from TrialItemVariety.IdAccession; nothing here keeps the two equal.
        /// </summary>
        [DataMember] public Guid? IdAccession { get; set; }
    }

    [DataContract(Name = "TrialItemVarietyPlant", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialItemVarietyPlant : Row {
        [DataMember] public CharacterizationGroup CharacterizationGroup { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public bool HasDataCollection { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdTrialItemVariety { get; set; }
    }

    [DataContract(Name = "TrialListSort", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TrialListSort {
        /// <summary>
        /// The only member, with value 0, so it is also what an unset sort sends.
        /// </summary>
        [EnumMember] DateDescending
    }

    [DataContract(Name = "TrialState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TrialState { }

    [DataContract(Name = "TrialVariety", Namespace = "http://www.Dornebex.com/noah/")]
    public class TrialVariety : Row {
        /// <summary>
        /// The embedded Accession follows the static Accession.IgnorePedigreeInfo. The flag is
        /// process-wide, so while it is set, Json serialization of this variety and of every other
        /// Accession omits PedigreeInfo.
        /// </summary>
        [DataMember] public Accession Accession { get; set; }
        [DataMember] public Denomination Denomination { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// Both the id and the embedded Accession travel; nothing in this class keeps them in step.
        /// </summary>
        [DataMember] public Guid? IdAccession { get; set; }
        [DataMember] public Guid? IdDenomination { get; set; }
        [DataMember] public int Position { get; set; }
    }

    [DataContract(Name = "Research", Namespace = "http://www.Dornebex.com/noah/")]
    public class Research : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public ResearchDataDefinition[] DataDefinitions { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// The enum starts at Population = 1, so an Objective that was never set holds 0, which
        /// names no member.
        /// </summary>
        [DataMember] public ResearchObjective Objective { get; set; }
    }

    [DataContract(Name = "ResearchCross", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchCross : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "ResearchDataDefinition", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchDataDefinition : Row {
        [DataMember] public Guid IdDataDefinition { get; set; }
    }

    [DataContract(Name = "ResearchFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchFilter : Row { }

    [DataContract(Name = "ResearchInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchInfo : Row { }

    [DataContract(Name = "ResearchObjective", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ResearchObjective {
        [EnumMember] Population = 1
    }

    [DataContract(Name = "ResearchPhase", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPhase : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdResearch { get; set; }
        [DataMember] public int Number { get; set; }
    }

    [DataContract(Name = "ResearchPhaseSample", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPhaseSample : Row {
        [DataMember] public int? Germinated { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdAccession { get; set; }
        /// <summary>
        /// Optional, unlike the required IdAccession above it.
        /// </summary>
        [DataMember] public Guid? IdPackageExtraction { get; set; }
        [DataMember] public int? Plants { get; set; }
        [DataMember] public int Position { get; set; }
    }

    [DataContract(Name = "ResearchPhaseSector", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPhaseSector : Row { }

    [DataContract(Name = "ResearchPhaseSectorPlant", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPhaseSectorPlant : Row { }

    [DataContract(Name = "ResearchPlant", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPlant : Row {
        [DataMember] public Accession Accession { get; set; }
        [DataMember] public CharacterizationGroup CharacterizationGroup { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// As in TrialVariety, the embedded Accession and IdAccession are carried separately.
        /// </summary>
        [DataMember] public Guid IdAccession { get; set; }
        [DataMember] public Guid? IdPhase { get; set; }
        [DataMember] public int Number { get; set; }
        [DataMember] public string SelectionLabel { get; set; }
        [DataMember] public int? SelectionNumber { get; set; }
        [DataMember] public string SelectionNumberPrefix { get; set; }
        [DataMember] public string SelectionRepetitionLabel { get; set; }
        /// <summary>
        /// Defaults to Unselected (0) when unset.
        /// </summary>
        [DataMember] public ResearchPlantState State { get; set; }
        /// <summary>
        /// The explicit contract name carries the outer type as a prefix. This keeps it apart from
        /// ResearchPlantCross's nested class of the same simple name.
        /// </summary>
        [DataContract(Name = "ResearchPlant.DeleteExceptionDetails", Namespace = "http://www.Dornebex.com/noah/")]
        public class DeleteExceptionDetails : Row { }
    }

    [DataContract(Name = "ResearchPlantCross", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPlantCross : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdAccession { get; set; }
        /// <summary>
        /// Both parent plant ids are required Guids, so an omitted one reads as Guid.Empty;
        /// IdAccession alone is optional.
        /// </summary>
        [DataMember] public Guid IdResearchPlantFemale { get; set; }
        [DataMember] public Guid IdResearchPlantMale { get; set; }
        [DataContract(Name = "ResearchPlantCross.DeleteExceptionDetails", Namespace = "http://www.Dornebex.com/noah/")]
        public class DeleteExceptionDetails : Row { }
    }

    [DataContract(Name = "ResearchPlantCrossFruit", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchPlantCrossFruit : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdResearchPlantCross { get; set; }
    }

    [DataContract(Name = "ResearchPlantState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ResearchPlantState {
        [EnumMember] Unselected,
        [EnumMember] Selected,
        [EnumMember] Rejected,
        [EnumMember] Question
    }

    [DataContract(Name = "ResearchSowingOrder", Namespace = "http://www.Dornebex.com/noah/")]
    public class ResearchSowingOrder : Row { }

    [DataContract(Name = "ResearchState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ResearchState { }

    [DataContract(Name = "Germination", Namespace = "http://www.Dornebex.com/noah/")]
    public class Germination : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "GerminationItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class GerminationItem : Row {
        /// <summary>
        /// Seeds and Germinated are independent nullable counts; nothing in this class bounds
        /// Germinated by Seeds.
        /// </summary>
        [DataMember] public int? Germinated { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdGermination { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public int? Seeds { get; set; }
    }

    [DataContract(Name = "GerminationItemExtraction", Namespace = "http://www.Dornebex.com/noah/")]
    public class GerminationItemExtraction : Row { }

    [DataContract(Name = "GerminationReferenceTable", Namespace = "http://www.Dornebex.com/noah/")]
    public class GerminationReferenceTable : Row { }

    [DataContract(Name = "GerminationTask", Namespace = "http://www.Dornebex.com/noah/")]
    public class GerminationTask : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdDirectory { get; set; }
        /// <summary>
        /// An array of ids, null when omitted; the germinations themselves are not embedded.
        /// </summary>
        [DataMember] public Guid[] IdsGerminations { get; set; }
        [DataMember] public GerminationTaskState State { get; set; }
        [DataMember] public string Subject { get; set; }
    }

    [DataContract(Name = "GerminationTaskState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum GerminationTaskState {
        /// <summary>
        /// Only Pending is declared, so it is both the single nameable state and the default.
        /// </summary>
        [EnumMember] Pending
    }

    [DataContract(Name = "TypeGermination", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeGermination : Row { }

    [DataContract(Name = "Plate", Namespace = "http://www.Dornebex.com/noah/")]
    public class Plate : Row { }

    [DataContract(Name = "PlateFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class PlateFilter : Row { }

    [DataContract(Name = "PlateGermplasm", Namespace = "http://www.Dornebex.com/noah/")]
    public class PlateGermplasm : Row { }

    [DataContract(Name = "PlateStateType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum PlateStateType { }

    [DataContract(Name = "TypePlate", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypePlate : Row { }

    [DataContract(Name = "TypeTray", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeTray : Row { }

    [DataContract(Name = "TypePlantPart", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypePlantPart : Row { }

    /// <summary>
    /// The plot, land and sector contracts below add no members of their own.
    /// </summary>
    [DataContract(Name = "Plot", Namespace = "http://www.Dornebex.com/noah/")]
    public class Plot : Row { }

    [DataContract(Name = "Land", Namespace = "http://www.Dornebex.com/noah/")]
    public class Land : Row { }

    [DataContract(Name = "Sector", Namespace = "http://www.Dornebex.com/noah/")]
    public class Sector : Row { }

    [DataContract(Name = "SectorArea", Namespace = "http://www.Dornebex.com/noah/")]
    public class SectorArea : Row { }

    [DataContract(Name = "SectorItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class SectorItem : Row { }

    [DataContract(Name = "SectorLabel", Namespace = "http://www.Dornebex.com/noah/")]
    public class SectorLabel : Row { }

    [DataContract(Name = "SectorPlantLine", Namespace = "http://www.Dornebex.com/noah/")]
    public class SectorPlantLine : Row { }

    /// <summary>
    /// The experiment task contracts that close the file likewise declare no members and carry only
    /// whatever Row declares.
    /// </summary>
    [DataContract(Name = "ExperimentTask", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTask : Row { }

    [DataContract(Name = "ExperimentTaskAccession", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTaskAccession : Row { }

    [DataContract(Name = "ExperimentTaskEntry", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTaskEntry : Row { }

    [DataContract(Name = "ExperimentTaskGeneticDistance", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTaskGeneticDistance : Row { }

    [DataContract(Name = "ExperimentTaskInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTaskInfo : Row { }

    [DataContract(Name = "ExperimentTaskPrevious", Namespace = "http://www.Dornebex.com/noah/")]
    public class ExperimentTaskPrevious : Row { }
}
