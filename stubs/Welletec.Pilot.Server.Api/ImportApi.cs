/*
 * Part of the server stand-in: one client's connection to ImportServer. Every call but
 * RootAuthorize needs the root user signed in; the import calls need an open import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.Api
{
    internal class ImportApi : IImportApi
    {
        private readonly ImportServer _server;
        private bool _authorized;
        private ImportedDatabase _import;

        public ImportApi(ImportServer server)
        {
            _server = server;
        }

        public void RootAuthorize(string login, string encryptedPassword, bool useWindowsAuth)
        {
            if (!string.Equals(login, _server.RootLogin, StringComparison.OrdinalIgnoreCase))
                throw new UnauthorizedAccessException($"Пользователь {login} не является администратором сервера");
            if (!useWindowsAuth && encryptedPassword.DecryptAes() != _server.RootPassword)
                throw new UnauthorizedAccessException($"Неверный пароль пользователя {login}");
            _authorized = true;
        }

        public IEnumerable<string> GetDatabasesNames()
        {
            CheckAuthorized();
            return _server.GetDatabasesNames();
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            CheckAuthorized();
            if (parent == null)
                return Directory.GetLogicalDrives().Select(d => new FileSystemNode { Name = d, Path = d, IsFolder = true }).ToList();
            var folders = Directory.GetDirectories(parent.Path).OrderBy(p => p)
                .Select(p => new FileSystemNode { Name = Path.GetFileName(p), Path = p, IsFolder = true });
            var files = string.IsNullOrEmpty(fileExtensionFilter) ? new string[0] : Directory.GetFiles(parent.Path, fileExtensionFilter);
            return folders.Concat(files.OrderBy(p => p).Select(p => new FileSystemNode { Name = Path.GetFileName(p), Path = p })).ToList();
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            CheckAuthorized();
            Directory.Move(oldPath, newPath);
        }

        public void DeleteFolder(string path)
        {
            CheckAuthorized();
            Directory.Delete(path, true);
        }

        public void CreateFolder(string path)
        {
            CheckAuthorized();
            Directory.CreateDirectory(path);
        }

        public ImportSession StartImport(string databaseName, string databaseFolder, string fileArchiveFolder)
        {
            CheckAuthorized();
            if (_import != null)
                throw new InvalidOperationException("Импорт уже начат");
            _import = _server.CreateDatabase(databaseName, databaseFolder, fileArchiveFolder);
            return new ImportSession(new DMetadata { Types = _import.Types.Values.ToList() });
        }

        public void FinishImport(bool cancelled)
        {
            var import = CheckImport();
            if (cancelled)
                _server.DropDatabase(import);
            else
                import.Finished = true;
            _import = null;
        }

        public void UpsertType(MType type)
        {
            CheckImport().Types[type.Id] = type;
        }

        public void UpsertObject(DObject obj)
        {
            // A copy, so later changes on the client's object reach the server only when sent.
            CheckImport().Objects[obj.Id] = Serializer.DeepClone(obj);
        }

        public void CreateOrganisationUnit(DOrganisationUnit unit)
        {
            var import = CheckImport();
            if (import.OrganisationUnits.ContainsKey(unit.Id))
                throw new InvalidOperationException($"Организационная единица {unit.Id} уже существует");
            import.OrganisationUnits[unit.Id] = unit;
        }

        public void UpsertPerson(DPerson person)
        {
            var import = CheckImport();
            if (person.Positions.Any(p => !import.OrganisationUnits.ContainsKey(p)))
                throw new InvalidOperationException($"Должность пользователя {person.Login} не найдена");
            import.People[person.Id] = person;
        }

        public void UploadFileBody(Guid fileId, byte[] body)
        {
            var import = CheckImport();
            Directory.CreateDirectory(import.FileArchiveFolder);
            File.WriteAllBytes(import.GetFileBodyPath(fileId), body);
        }

        private void CheckAuthorized()
        {
            if (!_authorized)
                throw new UnauthorizedAccessException("Требуется авторизация администратора сервера");
        }

        private ImportedDatabase CheckImport()
        {
            CheckAuthorized();
            if (_import == null)
                throw new InvalidOperationException("Импорт не начат");
            return _import;
        }
    }
}
