/*
 * Declares the contracts for company, user and organization records, which the web service
 * exchanges through DataContractSerializer. A Company embeds its CompanyConfiguration, and the
 * configuration holds custom column layouts, data definition profiles, hidden data groups and
 * flags for portable and offline behavior. Other classes derive from Row and carry mostly Guid
 * ids, and they link to one another through those ids and through nested arrays such as
 * User.Areas.
 */
using System;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "Company", Namespace = "http://www.Dornebex.com/noah/")]
    public class Company : Row {
        /// <summary>
        /// The configuration travels embedded in the Company rather than being referenced by id.
        /// </summary>
        [DataMember] public CompanyConfiguration Configuration { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "CompanyConfiguration", Namespace = "http://www.Dornebex.com/noah/")]
    public class CompanyConfiguration : Row {
        /// <summary>
        /// DataContractSerializer writes a Dictionary as a list of key and value entries. Each
        /// string key maps to an array of column items, and a duplicate key in incoming data cannot
        /// be added to the dictionary.
        /// </summary>
        [DataMember] public System.Collections.Generic.Dictionary<string, CompanyConfiguration.CharacterizationCustomColumnSectionItem[]> CharacterizationCustomColumns { get; set; }
        [DataMember] public DataDefinitionProfiles DataDefinitionProfiles { get; set; }
        /// <summary>
        /// Nullable long; null is sent as a nil element, which differs from a limit of 0.
        /// </summary>
        [DataMember] public long? FileMaxLength { get; set; }
        /// <summary>
        /// The wrapper holds a List of entries, and each entry pairs one data group id with an
        /// array of role ids.
        /// </summary>
        [DataMember] public CompanyConfiguration.HiddenDataGroupsConfiguration HiddenDataGroups { get; set; }
        [DataMember] public bool OfflineSyncHistoricValues { get; set; }
        [DataMember] public bool? PortableHideNumberOfPhotos { get; set; }
        /// <summary>
        /// Holds user ids as a plain Guid array.
        /// </summary>
        [DataMember] public Guid[] TrialSuperEvaluatorUsers { get; set; }
        [DataContract(Name = "CompanyConfiguration.CharacterizationCustomColumnSectionItem", Namespace = "http://www.Dornebex.com/noah/")]
        public class CharacterizationCustomColumnSectionItem : Row {
            [DataMember] public string GridHeaderTitle { get; set; }
            /// <summary>
            /// GridHeaderTitle and HeaderTitle are separate strings, so one column can carry two
            /// different titles.
            /// </summary>
            [DataMember] public string HeaderTitle { get; set; }
            [DataMember] public string Name { get; set; }
            [DataMember] public bool StartHidden { get; set; }
            /// <summary>
            /// Type is a plain string, not an enum, so the serializer accepts any value here.
            /// </summary>
            [DataMember] public string Type { get; set; }
        }
        [DataContract(Name = "CompanyConfiguration.HiddenDataGroupsConfiguration", Namespace = "http://www.Dornebex.com/noah/")]
        public class HiddenDataGroupsConfiguration : Row {
            [DataMember] public CompanyConfiguration.HiddenDataGroup[] List { get; set; }
        }
        [DataContract(Name = "CompanyConfiguration.HiddenDataGroup", Namespace = "http://www.Dornebex.com/noah/")]
        public class HiddenDataGroup : Row {
            [DataMember] public Guid IdDataGroup { get; set; }
            /// <summary>
            /// A group entry can list several roles, so one data group id may be tied to many roles
            /// in a single entry.
            /// </summary>
            [DataMember] public Guid[] IdRoles { get; set; }
        }
        [DataContract(Name = "CompanyConfiguration.PasswordPolicyConfiguration", Namespace = "http://www.Dornebex.com/noah/")]
        public class PasswordPolicyConfiguration : Row {
            [DataContract(Name = "CompanyConfiguration.PasswordPolicyConfiguration.ValidationFlags", Namespace = "http://www.Dornebex.com/noah/")]
            public enum ValidationFlags { }
        }
    }

    [DataContract(Name = "User", Namespace = "http://www.Dornebex.com/noah/")]
    public class User : Row {
        /// <summary>
        /// Areas are embedded objects while roles are only ids, so a serialized User contains full
        /// Area records but only references to roles.
        /// </summary>
        [DataMember] public Area[] Areas { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid IdCompany { get; set; }
        [DataMember] public Guid[] IdRoles { get; set; }
        [DataMember] public string Login { get; set; }
        /// <summary>
        /// Serialized like every other [DataMember] of this class.
        /// </summary>
        [DataMember] public string Password { get; set; }
        [DataContract(Name = "User.Operativity", Namespace = "http://www.Dornebex.com/noah/")]
        public class Operativity : Row { }
    }

    [DataContract(Name = "UserCustomData", Namespace = "http://www.Dornebex.com/noah/")]
    public class UserCustomData : Row { }

    [DataContract(Name = "UserCustomDataType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum UserCustomDataType { }

    [DataContract(Name = "UserIcon", Namespace = "http://www.Dornebex.com/noah/")]
    public class UserIcon : Row { }

    [DataContract(Name = "SaveUserIconsTable", Namespace = "http://www.Dornebex.com/noah/")]
    public enum SaveUserIconsTable {
        /// <summary>
        /// CharacterizationGroups has value 0, so it is also the default of an unset field.
        /// </summary>
        [EnumMember] CharacterizationGroups
    }

    [DataContract(Name = "UserNotification", Namespace = "http://www.Dornebex.com/noah/")]
    public class UserNotification : Row { }

    [DataContract(Name = "UserNotificationSubscription", Namespace = "http://www.Dornebex.com/noah/")]
    public class UserNotificationSubscription : Row { }

    [DataContract(Name = "Role", Namespace = "http://www.Dornebex.com/noah/")]
    public class Role : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "RoleDataGroup", Namespace = "http://www.Dornebex.com/noah/")]
    public class RoleDataGroup : Row { }

    [DataContract(Name = "RoleDataGroupMode", Namespace = "http://www.Dornebex.com/noah/")]
    public enum RoleDataGroupMode {
        /// <summary>
        /// Read is the only member, with value 1; the default 0 matches no member and cannot be
        /// serialized as this non-flags enum.
        /// </summary>
        [EnumMember] Read = 1
    }

    [DataContract(Name = "Task", Namespace = "http://www.Dornebex.com/noah/")]
    public class Task : Row { }

    [DataContract(Name = "TaskChange", Namespace = "http://www.Dornebex.com/noah/")]
    public class TaskChange : Row { }

    [DataContract(Name = "TaskState", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TaskState { }

    [DataContract(Name = "TaskUser", Namespace = "http://www.Dornebex.com/noah/")]
    public class TaskUser : Row { }

    [DataContract(Name = "Area", Namespace = "http://www.Dornebex.com/noah/")]
    public class Area : Row {
        [DataMember] public string Code { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// Carries both Id and IdArea as separate required Guids on the same record.
        /// </summary>
        [DataMember] public Guid IdArea { get; set; }
    }

    [DataContract(Name = "Country", Namespace = "http://www.Dornebex.com/noah/")]
    public class Country : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "Client", Namespace = "http://www.Dornebex.com/noah/")]
    public class Client : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "ClientAddress", Namespace = "http://www.Dornebex.com/noah/")]
    public class ClientAddress : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "ClientContact", Namespace = "http://www.Dornebex.com/noah/")]
    public class ClientContact : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeClient", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeClient : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "TypeBankAccount", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeBankAccount : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "Provider", Namespace = "http://www.Dornebex.com/noah/")]
    public class Provider : Row {
        [DataMember] public Guid Id { get; set; }
    }

    [DataContract(Name = "ProviderDocumentation", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProviderDocumentation : Row { }

    [DataContract(Name = "ProviderQualityOfService", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProviderQualityOfService : Row {
        /// <summary>
        /// Refers to its provider only by id, with no id of its own among its data members.
        /// </summary>
        [DataMember] public Guid IdProvider { get; set; }
    }

    [DataContract(Name = "TypeProvider", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeProvider : Row {
        [DataMember] public Guid Id { get; set; }
    }
}
