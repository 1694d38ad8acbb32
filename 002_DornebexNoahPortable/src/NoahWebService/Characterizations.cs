/*
 * Declares the data contracts that pass characterization data to and from the web service. They
 * cover value records and their history, characterization groups, data definitions with validation
 * and style rules, per-company settings for each definition, and arrays of typed values. Every
 * class derives from Row and is opt-in: DataContractSerializer reads and writes only members
 * marked [DataMember], under the fixed contract names and the shared namespace given here. Records
 * link to each other by Guid ids and by nesting; for example, a DataDefinition carries its
 * CompanyData, enum values, style and validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    /// <summary>
    /// The explicit Name keeps the XML type name fixed when the C# class is renamed. Both ends must
    /// agree on the name and the namespace, or the serializer does not match the element to this
    /// type.
    /// </summary>
    [DataContract(Name = "Characterization", Namespace = "http://www.Dornebex.com/noah/")]
    public class Characterization : Row { }

    [DataContract(Name = "CharacterizationDataValue", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class CharacterizationDataValue : Row {
        /// <summary>
        /// With no Order set, the serializer writes these members in alphabetical order after any
        /// members of Row, and expects them in that order when reading. Renaming a member therefore
        /// moves it on the wire as well as renaming it, and elements that arrive out of order are
        /// not read into their members.
        /// </summary>
        [DataMember] public string AdditionalNote { get; set; }
        /// <summary>
        /// Nullable, so a record with no count is sent as a nil element rather than as zero.
        /// </summary>
        [DataMember] public int? CountData { get; set; }
        [DataMember] public DataFileValue DataFileValue { get; set; }
        /// <summary>
        /// A List and an array of the same element type share one collection contract, so this
        /// member and the array members nearby look the same on the wire.
        /// </summary>
        [DataMember] public List<DataFileValue> DataFileValueHistoric { get; set; }
        /// <summary>
        /// Each history entry repeats a subset of this record's fields (note, value id, user,
        /// segregate flag, mode) and adds its own dates.
        /// </summary>
        [DataMember] public CharacterizationDataValueHistory[] History { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdCharacterizationGroup { get; set; }
        [DataMember] public Guid IdDataDefinition { get; set; }
        /// <summary>
        /// Nullable, unlike the group and definition ids, so a value record can exist with no value
        /// id.
        /// </summary>
        [DataMember] public Guid? IdDataValue { get; set; }
        [DataMember] public Guid? IdUser { get; set; }
        [DataMember] public bool? IsSegregate { get; set; }
        [DataMember] public CharacterizationDataValueMode Mode { get; set; }
        /// <summary>
        /// Has the same type as its owner, so records can chain through Previous. The contract does
        /// not set IsReference, so the serializer writes each link as a nested copy, and a chain
        /// that loops back to an object already being written fails to serialize.
        /// </summary>
        [DataMember] public CharacterizationDataValue Previous { get; set; }
        /// <summary>
        /// Not nullable, and Manual is the enum's only member, with value 0. A record that never
        /// sets Reason is therefore sent as Manual.
        /// </summary>
        [DataMember] public CharacterizationDataValue.CoordinatesReason Reason { get; set; }
        /// <summary>
        /// An object-typed member makes the serializer record the runtime type next to the value.
        /// Built-in primitives are known to it; any other runtime type must be declared as a known
        /// type, or serialization fails.
        /// </summary>
        [DataMember] public object SpecialReference { get; set; }
        [DataMember] public string UIValue { get; set; }
        [DataMember] public DateTime UpdatedAt { get; set; }
        [DataMember] public object Value { get; set; }
        /// <summary>
        /// Names a value slot by the same group and definition ids that CharacterizationDataValue
        /// carries, without the value itself.
        /// </summary>
        [DataContract(Name = "CharacterizationDataValue.ChangedItem", Namespace = "http://www.Dornebex.com/noah/")]
        public class ChangedItem : Row {
            [DataMember] public Guid IdCharacterizationGroup { get; set; }
            [DataMember] public Guid IdDataDefinition { get; set; }
        }
        [DataContract(Name = "CharacterizationDataValue.CoordinatesReason", Namespace = "http://www.Dornebex.com/noah/")]
        public enum CoordinatesReason {
            [EnumMember] Manual
        }
    }

    /// <summary>
    /// Has no group or definition ids of its own, so an entry is placed only by the value record
    /// whose History array holds it.
    /// </summary>
    [DataContract(Name = "CharacterizationDataValueHistory", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationDataValueHistory : Row {
        [DataMember] public string AdditionalNote { get; set; }
        [DataMember] public DateTime Date { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdDataValue { get; set; }
        [DataMember] public Guid? IdUser { get; set; }
        [DataMember] public bool? IsSegregate { get; set; }
        [DataMember] public CharacterizationDataValueMode Mode { get; set; }
        /// <summary>
        /// Nullable next to the required Date, so an entry can carry a Date without a user update
        /// time.
        /// </summary>
        [DataMember] public DateTime? UserUpdatedAt { get; set; }
    }

    /// <summary>
    /// Not a flags enum and numbered from 0. An unset Mode is Manual, and an integer outside 0–3
    /// cannot be serialized.
    /// </summary>
    [DataContract(Name = "CharacterizationDataValueMode", Namespace = "http://www.Dornebex.com/noah/")]
    public enum CharacterizationDataValueMode {
        [EnumMember] Manual,
        [EnumMember] Copied,
        [EnumMember] Inherited,
        [EnumMember] Prediction
    }

    /// <summary>
    /// IdCharacterization is required, while the accession and space ids are nullable, so a group
    /// always points to a characterization but may have neither of the other links.
    /// </summary>
    [DataContract(Name = "CharacterizationGroup", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroup : Row {
        /// <summary>
        /// Plain string members; the serializer escapes any XML markup in ExtraXml as text rather
        /// than nesting it as elements.
        /// </summary>
        [DataMember] public string ExtraXml { get; set; }
        [DataMember] public string Icons { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid? IdAccession { get; set; }
        [DataMember] public Guid IdCharacterization { get; set; }
        [DataMember] public Guid? IdSpace { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// An unset Type is Unknown, the member with value 0.
        /// </summary>
        [DataMember] public CharacterizationGroupType Type { get; set; }
    }

    [DataContract(Name = "CharacterizationGroupExtra", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupExtra : Row {
        [DataMember] public string Extra { get; set; }
        [DataMember] public Guid IdCharacterizationGroup { get; set; }
    }

    [DataContract(Name = "CharacterizationGroupFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupFilter : Row { }

    [DataContract(Name = "CharacterizationGroupInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupInfo : Row { }

    [DataContract(Name = "CharacterizationGroupInfoView", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupInfoView : Row { }

    [DataContract(Name = "CharacterizationGroupReferenceTable", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationGroupReferenceTable : Row { }

    [DataContract(Name = "CharacterizationGroupType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum CharacterizationGroupType {
        [EnumMember] Unknown,
        [EnumMember] ResearchPlant
    }

    [DataContract(Name = "CharacterizationPredictionRequest", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationPredictionRequest : Row { }

    [DataContract(Name = "CharacterizationPredictionResponse", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationPredictionResponse : Row { }

    [DataContract(Name = "CharacterizationReferenceTable", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationReferenceTable : Row { }

    [DataContract(Name = "CharacterizationValuesCalendar", Namespace = "http://www.Dornebex.com/noah/")]
    public class CharacterizationValuesCalendar : Row { }

    /// <summary>
    /// Ties a data definition to a company and a data group through the three required Guid ids,
    /// and also embeds the DataGroup object itself.
    /// </summary>
    [DataContract(Name = "CompanyData", Namespace = "http://www.Dornebex.com/noah/")]
    public class CompanyData : Row {
        /// <summary>
        /// Nullable flags: null is sent as a nil element, while 0 with no flags set is a separate,
        /// non-null value.
        /// </summary>
        [DataMember] public CompanyDataBehaviour? Behaviour { get; set; }
        [DataMember] public CompanyDataCharacteristicsSummary CharacteristicsSummary { get; set; }
        [DataMember] public DataGroup DataGroup { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public Guid IdCompany { get; set; }
        [DataMember] public Guid IdDataDefinition { get; set; }
        [DataMember] public Guid IdDataGroup { get; set; }
        [DataMember] public Guid? IdDirectory { get; set; }
        [DataMember] public bool NotAutofillSelection { get; set; }
        [DataMember] public int Position { get; set; }
        [DataMember] public bool ReadOnly { get; set; }
        [DataMember] public bool StaticValue { get; set; }
    }

    /// <summary>
    /// The power-of-two values let flags combine. For example, 5 is ReadOnlyInPortable plus
    /// ReadOnlyInTrialFruit; testing (Behaviour &amp; CompanyDataBehaviour.ReadOnlyInTrialFruit) !=
    /// 0 gives true and the same test for CalculatedByPlugin gives false. For a flags enum the
    /// serializer writes a combination as the member names separated by spaces.
    /// </summary>
    [DataContract(Name = "CompanyDataBehaviour", Namespace = "http://www.Dornebex.com/noah/")]
    [System.Flags]
    public enum CompanyDataBehaviour {
        [EnumMember] ReadOnlyInPortable = 1,
        [EnumMember] ReadOnlyInTrialVariety = 2,
        [EnumMember] ReadOnlyInTrialFruit = 4,
        [EnumMember] CalculatedByPlugin = 8
    }

    /// <summary>
    /// NameValue is 3, which equals Name | Value in numbers. The enum has no [Flags], though, so
    /// NameValue is sent under its own name and a value outside 0–3 cannot be serialized.
    /// </summary>
    [DataContract(Name = "CompanyDataCharacteristicsSummary", Namespace = "http://www.Dornebex.com/noah/")]
    public enum CompanyDataCharacteristicsSummary {
        [EnumMember] No,
        [EnumMember] Name,
        [EnumMember] Value,
        [EnumMember] NameValue
    }

    [DataContract(Name = "CompanyDataShowColumnInList", Namespace = "http://www.Dornebex.com/noah/")]
    public enum CompanyDataShowColumnInList {
        [EnumMember] PortableTrialsTree
    }

    [DataContract(Name = "DataBitValue", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataBitValue : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public bool Value { get; set; }
    }

    /// <summary>
    /// The typed value records share one shape, a Guid Id plus a Value, and differ only in the
    /// value type: bool, decimal, long or string.
    /// </summary>
    [DataContract(Name = "DataDecimalValue", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataDecimalValue : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public decimal Value { get; set; }
    }

    [DataContract(Name = "DataIntValue", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataIntValue : Row {
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// Stored as long, while the integer validation bounds below are int, so a stored value can
        /// lie outside any range a bound can express.
        /// </summary>
        [DataMember] public long Value { get; set; }
    }

    [DataContract(Name = "DataStringValue", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataStringValue : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Value { get; set; }
    }

    /// <summary>
    /// Holds everything needed to read and show one data item: its DataType, the company settings,
    /// the enum choices, the scale, the display style and the validation rules.
    /// </summary>
    [DataContract(Name = "DataDefinition", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataDefinition : Row {
        [DataMember] public CompanyData CompanyData { get; set; }
        /// <summary>
        /// RoleDataGroupMode declares only Read, with value 1, so the default 0 of an unset
        /// property matches no member, and the serializer accepts only listed values for a
        /// non-flags enum.
        /// </summary>
        [DataMember] public RoleDataGroupMode DataGroupAccessMode { get; set; }
        [DataMember] public DataEnumValue[] EnumValues { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public DataDefinitionInputType InputType { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public TypeScale Scale { get; set; }
        [DataMember] public DataDefinitionStyle Style { get; set; }
        [DataMember] public DataType Type { get; set; }
        [DataMember] public DataDefinitionValidation Validation { get; set; }
    }

    /// <summary>
    /// Numbered from 1, so an InputType left at 0 matches neither member and cannot be serialized.
    /// </summary>
    [DataContract(Name = "DataDefinitionInputType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum DataDefinitionInputType {
        [EnumMember] Frequency = 1,
        [EnumMember] FrequencyWeek = 2
    }

    [DataContract(Name = "DataDefinitionProfile", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataDefinitionProfile : Row {
        /// <summary>
        /// A profile is a name plus a list of data definition ids.
        /// </summary>
        [DataMember] public Guid[] IdDataDefinitions { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "DataDefinitionProfiles", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataDefinitionProfiles : Row {
        /// <summary>
        /// Wraps the profile array in its own contract, the shape CompanyConfiguration embeds.
        /// </summary>
        [DataMember] public DataDefinitionProfile[] List { get; set; }
    }

    [DataContract(Name = "DataDefinitionValidation", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataDefinitionValidation : Row {
        /// <summary>
        /// Holds one optional section for each kind of check. A definition uses the section that
        /// fits its DataType, and the others can stay null.
        /// </summary>
        [DataMember] public DataDefinitionValidationDecimal Decimal { get; set; }
        [DataMember] public DataDefinitionValidationInteger Integer { get; set; }
        [DataMember] public DataDefinitionValidationMultiEnum MultiEnum { get; set; }
        [DataMember] public DataDefinitionValidationString String { get; set; }
    }

    [DataContract(Name = "DataDefinitionValidationMultiEnum", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataDefinitionValidationMultiEnum : Row {
        /// <summary>
        /// Each group pairs a name with long values, the same type as DataEnumValue.Value.
        /// </summary>
        [DataMember] public DataDefinitionValidationMultiEnum.Group[] GroupNames { get; set; }
        [DataContract(Name = "DataDefinitionValidationMultiEnum.Group", Namespace = "http://www.Dornebex.com/noah/")]
        public class Group : Row {
            [DataMember] public string Name { get; set; }
            [DataMember] public long[] Values { get; set; }
        }
    }

    [DataContract(Name = "DataDefinitionValidationString", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataDefinitionValidationString : Row { }

    [DataContract(Name = "DataDefinitionStyle", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataDefinitionStyle : Row {
        /// <summary>
        /// Each color rule holds a color string plus optional match fields: an enum value id, a
        /// decimal range or a string value. The nullable fields let a rule leave a field unset.
        /// </summary>
        [DataMember] public DataDefinitionStyle.BackgroundColor[] BackgroundColors { get; set; }
        [DataMember] public DataDefinitionStyle.DateStyle Date { get; set; }
        [DataMember] public DataDefinitionStyle.IntegerStyle Integer { get; set; }
        [DataContract(Name = "DataDefinitionStyle.BackgroundColor", Namespace = "http://www.Dornebex.com/noah/")]
        public partial class BackgroundColor : Row {
            [DataMember] public string Color { get; set; }
            [DataMember] public Guid? IdEnumValue { get; set; }
            [DataMember] public decimal? Maximum { get; set; }
            [DataMember] public decimal? Minimum { get; set; }
            [DataMember] public string Value { get; set; }
        }
        [DataContract(Name = "DataDefinitionStyle.DateStyle", Namespace = "http://www.Dornebex.com/noah/")]
        public class DateStyle : Row {
            [DataMember] public string StringFormat { get; set; }
        }
        [DataContract(Name = "DataDefinitionStyle.IntegerStyle", Namespace = "http://www.Dornebex.com/noah/")]
        public class IntegerStyle : Row {
            [DataMember] public string Format { get; set; }
        }
    }

    [DataContract(Name = "DataDefinitionValidationDecimal", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataDefinitionValidationDecimal : Row {
        /// <summary>
        /// Both bounds are nullable, so a range may be open at either end.
        /// </summary>
        [DataMember] public decimal? Maximum { get; set; }
        [DataMember] public decimal? Minimum { get; set; }
        [DataMember] public string StringFormat { get; set; }
    }

    [DataContract(Name = "DataDefinitionValidationInteger", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataDefinitionValidationInteger : Row {
        /// <summary>
        /// Bounds are int; for example, a limit above 2,147,483,647 cannot be expressed even though
        /// DataIntValue stores long.
        /// </summary>
        [DataMember] public int? Maximum { get; set; }
        [DataMember] public int? Minimum { get; set; }
    }

    [DataContract(Name = "DataEnumValue", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataEnumValue : Row {
        /// <summary>
        /// Ordinal and Value are separate fields, so the display order does not follow the numeric
        /// value sent for the choice.
        /// </summary>
        [DataMember] public string BackgroundColor { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public bool? Enabled { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdDataDefinition { get; set; }
        [DataMember] public bool? IsSegregate { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Ordinal { get; set; }
        [DataMember] public long Value { get; set; }
    }

    [DataContract(Name = "DataGroup", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataGroup : Row {
        [DataMember] public AccessionType[] AccessionTypes { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public int Ordinal { get; set; }
        [DataMember] public string UIColorCode { get; set; }
    }

    /// <summary>
    /// Enum members travel by name, so renaming one breaks the wire format. Inserting a member
    /// shifts the underlying numbers of later members, which matters only to code that casts to
    /// int. Pairs such as Bit and Boolean, or Int and Integer, are distinct members with distinct
    /// wire names.
    /// </summary>
    [DataContract(Name = "DataType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum DataType {
        [EnumMember] Unknown,
        [EnumMember] Bit,
        [EnumMember] Boolean,
        [EnumMember] Int,
        [EnumMember] Integer,
        [EnumMember] Decimal,
        [EnumMember] Double,
        [EnumMember] String,
        [EnumMember] ShortText,
        [EnumMember] LongText,
        [EnumMember] Date,
        [EnumMember] DateTime,
        [EnumMember] Time,
        [EnumMember] Enum,
        [EnumMember] MultiEnum,
        [EnumMember] Scale,
        [EnumMember] Coordinates,
        [EnumMember] Image,
        [EnumMember] Photo,
        [EnumMember] Audio
    }

    /// <summary>
    /// Groups typed value records into one array per storage type.
    /// </summary>
    [DataContract(Name = "DataValueMultiple", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataValueMultiple : Row {
        [DataMember] public DataBitValue[] BitValues { get; set; }
        [DataMember] public DataDecimalValue[] DecimalValues { get; set; }
        [DataMember] public DataFileValue[] FileValues { get; set; }
        [DataMember] public DataIntValue[] IntValues { get; set; }
        [DataMember] public DataStringValue[] StringValues { get; set; }
    }

    /// <summary>
    /// Pairs the ids to load with a single DataType.
    /// </summary>
    [DataContract(Name = "DataValueMultipleQuery", Namespace = "http://www.Dornebex.com/noah/")]
    public class DataValueMultipleQuery : Row {
        [DataMember] public Guid[] ToLoad { get; set; }
        [DataMember] public DataType Type { get; set; }
    }

    [DataContract(Name = "TypeScale", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeScale : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "Phenology", Namespace = "http://www.Dornebex.com/noah/")]
    public class Phenology : Row { }

    [DataContract(Name = "PhenologyDataValue", Namespace = "http://www.Dornebex.com/noah/")]
    public class PhenologyDataValue : Row { }

    [DataContract(Name = "PhenologyGroup", Namespace = "http://www.Dornebex.com/noah/")]
    public class PhenologyGroup : Row { }
}
