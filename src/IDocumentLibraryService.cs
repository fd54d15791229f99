/*
 * WCF contract shared by the client and the server: upload a file's bytes under a name, query by
 * file type and client number, and download a file by name.
 */
using System;
using System.ServiceModel;

namespace IDocumentLibraryService
{
    [ServiceContract]
    public interface IDocumentLibraryService
    {
        [OperationContract]
        void UploadFile(String filename, byte[] data);

        [OperationContract]
        String FileExists(String filetype, String clientnumber);

        [OperationContract]
        byte[] DownloadFile(String filename);
    }
}
