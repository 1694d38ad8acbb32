using System.Collections.Generic;
using System.IO;
using Trinet.Core.IO.Ntfs;

namespace Dornebex.Noah.Lib.Tools.Ntfs
{
    public static class FileSystem
    {
        /// <summary>
        /// The NTFS alternate data streams of the file (Zone.Identifier among them).
        /// </summary>
        public static IEnumerable<AlternateDataStreamInfo> ListAlternateDataStreams(FileInfo file)
        {
            return Trinet.Core.IO.Ntfs.FileSystem.ListAlternateDataStreams(file);
        }
    }
}
