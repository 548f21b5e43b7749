/*
 * Stand-in for the maker's Welletec.Pilot.Server.Api.Contracts, which no registry serves: the
 * import API that the converter calls on the server, and the import session StartImport returns.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    public interface IImportApi
    {
        void RootAuthorize(string login, string encryptedPassword, bool useWindowsAuth);
        IEnumerable<string> GetDatabasesNames();
        IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders);
        void RenameFolder(string oldPath, string newPath);
        void DeleteFolder(string path);
        void CreateFolder(string path);

        ImportSession StartImport(string databaseName, string databaseFolder, string fileArchiveFolder);
        void FinishImport(bool cancelled);
        void UpsertType(MType type);
        void UpsertObject(DObject obj);
        void CreateOrganisationUnit(DOrganisationUnit unit);
        void UpsertPerson(DPerson person);
        void UploadFileBody(Guid fileId, byte[] body);
    }

    public class ImportSession
    {
        public ImportSession(DMetadata metadata)
        {
            Metadata = metadata;
        }

        /// <summary>
        /// The types the new database already holds: the server's system types.
        /// </summary>
        public DMetadata Metadata { get; }
    }
}
