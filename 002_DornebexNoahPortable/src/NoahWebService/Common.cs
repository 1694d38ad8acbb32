/*
 * Declares service-wide contracts: a paging request, a version manifest made of per-file hashes,
 * and a set of named types and enums. All of them go through DataContractSerializer under fixed
 * names in the shared namespace. Classes derive from Row and serialize only their [DataMember]
 * members.
 */
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "AccessDeniedException", Namespace = "http://www.Dornebex.com/noah/")]
    public class AccessDeniedException : Row { }

    [DataContract(Name = "NoahException", Namespace = "http://www.Dornebex.com/noah/")]
    public class NoahException : Row { }

    [DataContract(Name = "RequestPage", Namespace = "http://www.Dornebex.com/noah/")]
    public class RequestPage : Row {
        /// <summary>
        /// The three paging fields are plain value types, so the defaults are false and 0 for every
        /// field.
        /// </summary>
        [DataMember] public bool CalculateTotalItems { get; set; }
        [DataMember] public int ItemsPerPage { get; set; }
        [DataMember] public int Page { get; set; }
    }

    [DataContract(Name = "ListResult", Namespace = "http://www.Dornebex.com/noah/")]
    public class ListResult : Row { }

    [DataContract(Name = "StringFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class StringFilter : Row { }

    [DataContract(Name = "CurrentVersion", Namespace = "http://www.Dornebex.com/noah/")]
    public class CurrentVersion : Row {
        /// <summary>
        /// The manifest lists each file with its own hash, next to an overall Hash, a Length stored
        /// as long, and a VersionName.
        /// </summary>
        [DataMember] public CurrentVersion.File[] Files { get; set; }
        [DataMember] public string Hash { get; set; }
        [DataMember] public long Length { get; set; }
        [DataMember] public string VersionName { get; set; }
        /// <summary>
        /// The dotted contract name keeps the outer type's name in the nested type's wire name.
        /// </summary>
        [DataContract(Name = "CurrentVersion.File", Namespace = "http://www.Dornebex.com/noah/")]
        public class File : Row {
            [DataMember] public string Filename { get; set; }
            [DataMember] public string Hash { get; set; }
        }
    }

    [DataContract(Name = "LogLine", Namespace = "http://www.Dornebex.com/noah/")]
    public class LogLine : Row {
        /// <summary>
        /// The explicit dotted Name fixes the wire name of this nested contract independently of
        /// where the C# class is declared.
        /// </summary>
        [DataContract(Name = "LogLine.LogCallStats", Namespace = "http://www.Dornebex.com/noah/")]
        public class LogCallStats : Row { }
    }

    [DataContract(Name = "ProgressChangedNotifier", Namespace = "http://www.Dornebex.com/noah/")]
    public class ProgressChangedNotifier : Row { }

    [DataContract(Name = "EventSubscription", Namespace = "http://www.Dornebex.com/noah/")]
    public class EventSubscription : Row { }

    [DataContract(Name = "Message", Namespace = "http://www.Dornebex.com/noah/")]
    public class Message : Row { }

    [DataContract(Name = "MessageDestination", Namespace = "http://www.Dornebex.com/noah/")]
    public class MessageDestination : Row { }

    [DataContract(Name = "Palette", Namespace = "http://www.Dornebex.com/noah/")]
    public class Palette : Row { }

    [DataContract(Name = "CalendarEvent", Namespace = "http://www.Dornebex.com/noah/")]
    public class CalendarEvent : Row { }

    [DataContract(Name = "CodePattern", Namespace = "http://www.Dornebex.com/noah/")]
    public class CodePattern : Row { }

    [DataContract(Name = "CodePatternType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum CodePatternType { }

    [DataContract(Name = "ChangesTrackingScope", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ChangesTrackingScope { }

    [DataContract(Name = "TagScope", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TagScope { }

    [DataContract(Name = "TypeTag", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeTag : Row { }

    [DataContract(Name = "ScopeType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum ScopeType {
        [EnumMember] Characterization
    }
}
