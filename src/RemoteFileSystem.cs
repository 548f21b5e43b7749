/*
 * Exposes the server's folder operations as IRemoteFileSystem by passing every call unchanged to
 * the import API.
 */
using System.Collections.Generic;
using Welletec.Pilot.Controls;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// ConnectionManager creates it only after root authorization, wrapping the authorized proxy.
    /// </summary>
    internal class RemoteFileSystem : IRemoteFileSystem
    {
        private readonly IImportApi _importApi;

        public RemoteFileSystem(IImportApi importApi)
        {
            _importApi = importApi;
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            return _importApi.GetFileSystemNodes(parent, fileExtensionFilter, showNetworkFolders);
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            _importApi.RenameFolder(oldPath, newPath);
        }

        public void DeleteFolder(string path)
        {
            _importApi.DeleteFolder(path);
        }

        public void CreateFolder(string path)
        {
            _importApi.CreateFolder(path);
        }
    }
}
