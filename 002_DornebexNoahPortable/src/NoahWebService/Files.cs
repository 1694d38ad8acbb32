/*
 * Data contracts for the service's files and directories, all under one XML namespace and all
 * derived from Row, so each carries IsNew. A File sits in a directory by IdDirectory, FileData
 * describes a stored version of a file, and FileInfo pairs a File with its FileData array.
 * DataFileValue carries a value's bytes with its DataFileValueMetadata, whose photo pack holds
 * further DataFileValue items. The partial classes get their save and download behavior from
 * Rules.Global.cs.
 */
using System;
using System.Runtime.Serialization;

namespace Dornebex.Noah.Portable.NoahWebService {
    [DataContract(Name = "File", Namespace = "http://www.Dornebex.com/noah/")]
    public class File : Row {
        [DataMember] public DateTime CreatedAt { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// IdDirectory holds the Id of a Directory; ListFilesWithMetadataRequest selects files by
        /// such ids.
        /// </summary>
        [DataMember] public Guid IdDirectory { get; set; }
    }

    [DataContract(Name = "FileData", Namespace = "http://www.Dornebex.com/noah/")]
    public class FileData : Row {
        [DataMember] public DateTime AccessedAt { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
        /// <summary>
        /// The full row of the file that IdFile identifies, sent along with the data.
        /// </summary>
        [DataMember] public File File { get; set; }
        [DataMember] public Guid IdFile { get; set; }
        [DataMember] public Guid IdUser { get; set; }
        [DataMember] public long Length { get; set; }
        [DataMember] public byte[] MD5Hash { get; set; }
        [DataMember] public TypeFileData Type { get; set; }
        [DataMember] public DateTime UpdatedAt { get; set; }
        [DataMember] public int Version { get; set; }
    }

    [DataContract(Name = "FileInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class FileInfo : Row {
        [DataMember] public FileData[] Data { get; set; }
        [DataMember] public File File { get; set; }
    }

    [DataContract(Name = "FileMetadataFilter", Namespace = "http://www.Dornebex.com/noah/")]
    public class FileMetadataFilter : Row {
        [DataMember] public string SqlType { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public string XmlPath { get; set; }
    }

    [DataContract(Name = "Directory", Namespace = "http://www.Dornebex.com/noah/")]
    public class Directory : Row {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "DirectoryInfo", Namespace = "http://www.Dornebex.com/noah/")]
    public class DirectoryInfo : Row { }

    [DataContract(Name = "DirectoryInfoObjectType", Namespace = "http://www.Dornebex.com/noah/")]
    public enum DirectoryInfoObjectType { }

    [DataContract(Name = "DirectoryUser", Namespace = "http://www.Dornebex.com/noah/")]
    public class DirectoryUser : Row { }

    [DataContract(Name = "Document", Namespace = "http://www.Dornebex.com/noah/")]
    public class Document : Row { }

    [DataContract(Name = "Documentation", Namespace = "http://www.Dornebex.com/noah/")]
    public class Documentation : Row { }

    [DataContract(Name = "TypeDocument", Namespace = "http://www.Dornebex.com/noah/")]
    public class TypeDocument : Row { }

    [DataContract(Name = "TypeDocumentScope", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TypeDocumentScope { }

    [DataContract(Name = "TypeFileData", Namespace = "http://www.Dornebex.com/noah/")]
    public enum TypeFileData {
        /// <summary>
        /// File is the only member, so as value 0 it is also the default of FileData.Type.
        /// </summary>
        [EnumMember] File
    }

    [DataContract(Name = "SearchFileItem", Namespace = "http://www.Dornebex.com/noah/")]
    public class SearchFileItem : Row { }

    [DataContract(Name = "ListFilesWithMetadataRequest", Namespace = "http://www.Dornebex.com/noah/")]
    public class ListFilesWithMetadataRequest : Row {
        [DataMember] public FileMetadataFilter[] Filters { get; set; }
        [DataMember] public Guid[] IdsDirectory { get; set; }
    }

    [DataContract(Name = "DataFileValue", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataFileValue : Row {
        /// <summary>
        /// Null when the bytes are not in memory: DownloadAsync then reads them from the service in
        /// chunks of 1 &lt;&lt; 20 bytes, and SaveOfflineAsync skips the file unless asked to
        /// download.
        /// </summary>
        [DataMember] public byte[] Data { get; set; }
        [DataMember] public string Description { get; set; }
        /// <summary>
        /// DownloadAsync sets this to the full path of the file it wrote.
        /// </summary>
        [DataMember] public string DownloadedFilename { get; set; }
        /// <summary>
        /// SetIdDataValue uses this Id as the IdDataValue of a characterization value that holds a
        /// file, and DownloadAsync reads chunks by it.
        /// </summary>
        [DataMember] public Guid Id { get; set; }
        /// <summary>
        /// With IsNew and Metadata.IsToDelete, this decides whether SaveAsync(false) sends the
        /// file; a finished save clears both IsChanged and IsNew.
        /// </summary>
        [DataMember] public bool IsChanged { get; set; }
        [DataMember] public DataFileValueMetadata Metadata { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract(Name = "DataFileValueMetadata", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataFileValueMetadata : Row {
        [DataMember] public DataFileValueMetadata.AudioMetadata Audio { get; set; }
        [DataMember] public string ContentType { get; set; }
        [DataMember] public DateTime CreatedAt { get; set; }
        [DataMember] public Guid? CreatedBy { get; set; }
        [DataMember] public DataFileValueMetadata.ImageMetadata Image { get; set; }
        /// <summary>
        /// SaveAsync(false) still sends a file marked this way, even when it is neither new nor
        /// changed.
        /// </summary>
        [DataMember] public bool IsToDelete { get; set; }
        [DataMember] public DataFileValueMetadata.PhotoPackMetadata PhotoPack { get; set; }
        /// <summary>
        /// The contract name keeps the outer class's name with a dot, so each nested type goes on
        /// the wire as DataFileValueMetadata.X.
        /// </summary>
        [DataContract(Name = "DataFileValueMetadata.AudioMetadata", Namespace = "http://www.Dornebex.com/noah/")]
        public class AudioMetadata : Row {
            /// <summary>
            /// Null when no duration is given.
            /// </summary>
            [DataMember] public long? Duration { get; set; }
            [DataMember] public int EncodedBitDepth { get; set; }
            [DataMember] public int EncodedBitRate { get; set; }
            [DataMember] public int EncodedChannels { get; set; }
            [DataMember] public string EncodedFormat { get; set; }
            [DataMember] public int EncodedSampleRate { get; set; }
            [DataMember] public int OriginalBitDepth { get; set; }
            [DataMember] public int OriginalChannels { get; set; }
            [DataMember] public string OriginalDevice { get; set; }
            [DataMember] public int OriginalSampleRate { get; set; }
            [DataMember] public string Thumbnail { get; set; }
        }
        [DataContract(Name = "DataFileValueMetadata.ImageMetadata", Namespace = "http://www.Dornebex.com/noah/")]
        public class ImageMetadata : Row {
            [DataMember] public DataFileValueMetadata.ImageTransformation ImageTransform { get; set; }
        }
        [DataContract(Name = "DataFileValueMetadata.ImageTransformation", Namespace = "http://www.Dornebex.com/noah/")]
        public partial class ImageTransformation : Row { }
        [DataContract(Name = "DataFileValueMetadata.PhotoPackMetadata", Namespace = "http://www.Dornebex.com/noah/")]
        public partial class PhotoPackMetadata : Row {
            /// <summary>
            /// Each item is a DataFileValue with its own Metadata, so a photo pack nests values
            /// inside a value.
            /// </summary>
            [DataMember] public DataFileValue[] Items { get; set; }
        }
    }

    [DataContract(Name = "DataFileValueRelatedDocument", Namespace = "http://www.Dornebex.com/noah/")]
    public partial class DataFileValueRelatedDocument : Row {
        [DataMember] public byte[] Data { get; set; }
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
        /// <summary>
        /// Save sends SpecialReference together with this document's Data, not SpecialReference's
        /// own Data, and then clears IsNew on this document only.
        /// </summary>
        [DataMember] public DataFileValue SpecialReference { get; set; }
    }
}
