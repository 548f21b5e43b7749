/*
 * Stand-in for the Pilot server, which cannot be had here: a small server in the same process,
 * started at a URL with a root folder and the root user's login and password. The root folder
 * holds one folder per database; the folder calls act on this machine's real folders; an import
 * keeps what it receives in memory, readable back through Databases, and writes file bodies into
 * the file archive folder it was given. FinishImport(true) drops the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api
{
    public class ImportServer : IDisposable
    {
        private static readonly Dictionary<string, ImportServer> Running = new Dictionary<string, ImportServer>();

        private readonly Dictionary<string, ImportedDatabase> _databases = new Dictionary<string, ImportedDatabase>();

        public ImportServer(string url, string rootFolder, string rootLogin, string rootPassword)
        {
            Url = url;
            RootFolder = rootFolder;
            RootLogin = rootLogin;
            RootPassword = rootPassword;
        }

        public string Url { get; }

        public string RootFolder { get; }

        public string RootLogin { get; }

        internal string RootPassword { get; }

        public IReadOnlyDictionary<string, ImportedDatabase> Databases => _databases;

        public void Start()
        {
            Directory.CreateDirectory(RootFolder);
            lock (Running)
                Running[Key(Url)] = this;
        }

        public void Dispose()
        {
            lock (Running)
                Running.Remove(Key(Url));
        }

        internal static ImportServer Find(string url)
        {
            lock (Running)
                return Running.TryGetValue(Key(url ?? string.Empty), out var server) ? server : null;
        }

        private static string Key(string url)
        {
            return url.Trim().TrimEnd('/').ToLowerInvariant();
        }

        internal IEnumerable<string> GetDatabasesNames()
        {
            return Directory.GetDirectories(RootFolder).Select(Path.GetFileName).OrderBy(n => n).ToList();
        }

        internal ImportedDatabase CreateDatabase(string name, string databaseFolder, string fileArchiveFolder)
        {
            if (string.IsNullOrEmpty(name) || GetDatabasesNames().Contains(name))
                throw new InvalidOperationException($"База данных \"{name}\" уже существует или имя не задано");
            Directory.CreateDirectory(Path.Combine(RootFolder, name));
            var database = new ImportedDatabase(name, databaseFolder, fileArchiveFolder, SystemTypes());
            _databases[name] = database;
            return database;
        }

        internal void DropDatabase(ImportedDatabase database)
        {
            _databases.Remove(database.Name);
            var folder = Path.Combine(RootFolder, database.Name);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// The task types every new database has, with the attributes their objects carry.
        /// </summary>
        private static IEnumerable<MType> SystemTypes()
        {
            MType Type(int id, string name, string title, int[] children, params string[] attributes) => new MType
            {
                Id = id, Name = name, Title = title, Children = children.ToList(),
                Attributes = attributes.Select(a => new MAttribute { Name = a, Title = a }).ToList()
            };
            var task = new[] { "title", "description", "initiator", "executor", "state", "dateOfAssignment", "deadline",
                "dateOfStart", "dateOfCompletion", "isVersion", "validationPhase", "isAgreement" };
            yield return Type(1, "Task_Folder", "Папка заданий", new[] { 1, 2 }, "Name");
            yield return Type(2, "Task_Workflow", "Процесс", new[] { 3 }, "title", "description", "initiator");
            yield return Type(3, "Task_Stage", "Этап", new[] { 4 }, "order");
            yield return Type(4, "Task", "Задание", new[] { 5 }, task);
            yield return Type(5, "Chat_type", "Переписка", new[] { 6 });
            yield return Type(6, "Chat_message_type", "Сообщение", new int[0], "text", "sendTime");
        }
    }

    /// <summary>
    /// What one import stored: types, objects, organisation units and people by id.
    /// </summary>
    public class ImportedDatabase
    {
        internal ImportedDatabase(string name, string databaseFolder, string fileArchiveFolder, IEnumerable<MType> systemTypes)
        {
            Name = name;
            DatabaseFolder = databaseFolder;
            FileArchiveFolder = fileArchiveFolder;
            foreach (var type in systemTypes)
                Types[type.Id] = type;
        }

        public string Name { get; }
        public string DatabaseFolder { get; }
        public string FileArchiveFolder { get; }
        public bool Finished { get; internal set; }
        public Dictionary<int, MType> Types { get; } = new Dictionary<int, MType>();
        public Dictionary<Guid, DObject> Objects { get; } = new Dictionary<Guid, DObject>();
        public Dictionary<int, DOrganisationUnit> OrganisationUnits { get; } = new Dictionary<int, DOrganisationUnit>();
        public Dictionary<int, DPerson> People { get; } = new Dictionary<int, DPerson>();

        public string GetFileBodyPath(Guid fileId)
        {
            return Path.Combine(FileArchiveFolder, fileId.ToString("N"));
        }
    }
}
