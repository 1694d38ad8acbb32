using System.IO;
using System.ServiceModel;

namespace Dornebex.Noah.Portable.NoahFilesService {
    /// <summary>
    /// The server's files API: a second service beside IWebService that moves the files' bytes as
    /// streams (streamed transfer). Each call carries the session's login, as the bytes do not go
    /// through the duplex session.
    /// </summary>
    [ServiceContract(Namespace = "http://www.Dornebex.com/noah/")]
    public interface IAPIFiles {
        [OperationContract] Stream DownloadFile(string login, string password, string idCompany, string idFile, int type, int version);
        [OperationContract] void UploadFile(UploadFileStream request);
    }

    /// <summary>
    /// An upload: who sends it and which file version it fills in the headers, the bytes as the body.
    /// </summary>
    [MessageContract]
    public class UploadFileStream {
        [MessageHeader] public string IdFile { get; set; }
        [MessageHeader] public string IdCompany { get; set; }
        [MessageHeader] public string Login { get; set; }
        [MessageHeader] public string Password { get; set; }
        [MessageHeader] public int Type { get; set; }
        [MessageHeader] public int Version { get; set; }
        [MessageBodyMember] public Stream Stream { get; set; }
    }
}
