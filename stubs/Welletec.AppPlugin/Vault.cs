/*
 * Part of the host stand-in: an in-memory legacy vault and the IPluginAppProvider over it. The
 * example fills a Vault; each host call turns the vault's records into a PluginDataSet with the
 * fields the converter reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.AppPlugin
{
    public class Vault
    {
        public List<VaultUser> Users { get; } = new List<VaultUser>();
        /// <summary>Role tree: _TYPE 3 organisation, 2 department, 1 position, 0 user.</summary>
        public List<VaultRole> Roles { get; } = new List<VaultRole>();
        public List<VaultType> Types { get; } = new List<VaultType>();
        public List<VaultState> States { get; } = new List<VaultState>();
        public List<VaultObject> Objects { get; } = new List<VaultObject>();
        /// <summary>Version ids of the top-level objects.</summary>
        public List<int> Projects { get; } = new List<int>();
        public List<VaultTask> Tasks { get; } = new List<VaultTask>();
        public List<VaultMessage> Messages { get; } = new List<VaultMessage>();
    }

    public class VaultUser { public int Id; public string Login; public string FullName; public bool IsAdmin; }

    public class VaultRole { public int Id; public int Type; public string Name; public int Parent; }

    public class VaultState { public int Id; public string Name; }

    public class VaultType
    {
        public int Id; public string Name; public string KeyAttribute; public bool IsDocument; public bool IsMountable;
        /// <summary>Ids of the types allowed below this one.</summary>
        public List<int> ChildTypes = new List<int>();
        public List<VaultAttribute> Attributes = new List<VaultAttribute>();
    }

    /// <summary>
    /// AttrType: 0 string, 1 integer, 2 double, 3 date. A reference-book attribute has a
    /// ReferenceKind: "Object" takes its values from the objects of ReferenceType, any other kind
    /// from Values.
    /// </summary>
    public class VaultAttribute
    {
        public string Name; public int AttrType; public string ReferenceKind; public string ReferenceType;
        public List<string> Values = new List<string>(); public bool IsEditable;
    }

    public class VaultObject
    {
        public int VersionId; public int TypeId; public string Product; public int StateId;
        public string Creator; public DateTime Created;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public List<int> Links = new List<int>();
        public List<int> Attachments = new List<int>();
        public List<VaultAccess> Access = new List<VaultAccess>();
        public List<VaultHistory> History = new List<VaultHistory>();
    }

    /// <summary>Level: 0 none, 1 view, 2 edit, 3 full; for a role of the role tree or a user's login.</summary>
    public class VaultAccess { public int RoleId; public string Login; public int Level; }

    /// <summary>One stored version of an object's files, the last one the current.</summary>
    public class VaultHistory
    {
        public int Number; public DateTime Created; public string Creator; public string Reason;
        public List<VaultFile> Files = new List<VaultFile>();
    }

    public class VaultFile { public string Name; public string Path; public bool IsAnnotation; }

    public class VaultTask
    {
        public int ListOwnerId; public int RouteId; public string RouteName; public string Task;
        public string Owner; public string Executor; public DateTime Created; public DateTime Deadline;
        public int State; public int WfState; public DateTime Stop; public DateTime Start; public int OperationId;
        public List<int> Attachments = new List<int>();
    }

    public class VaultMessage { public int RouteId; public string Subject; public string Author; public string Body; public DateTime Sent; }

    public class VaultAppProvider : IPluginAppProvider, IAppMain, IAppWorkFlow, IAppCache
    {
        private readonly Vault _vault;
        private readonly int _appHandle;

        public VaultAppProvider(Vault vault, int appHandle)
        {
            _vault = vault;
            _appHandle = appHandle;
        }

        public IAppMain AppMain => this;
        public IAppWorkFlow AppWorkFlow => this;
        public IAppCache AppCache => this;
        public int GetAppHandle() => _appHandle;

        /// <summary>Number of times the host's temporary folder was cleared.</summary>
        public int TempDirClears { get; private set; }

        public IPluginDataSet GetProjectList2(int mode, int parentId) => ObjectRows(_vault.Projects);

        /// <summary>withParents: the objects that link to the version instead of those it links to.</summary>
        public IPluginDataSet GetLObjs(int mode, int versionId, bool withParents)
        {
            return ObjectRows(withParents
                ? _vault.Objects.Where(o => o.Links.Contains(versionId) || o.Attachments.Contains(versionId)).Select(o => o.VersionId)
                : Version(versionId).Links);
        }

        public IPluginDataSet GetLinkedObjects2(int mode, int versionId, string linkName, bool withFiles, bool recursive, bool withParents)
        {
            return ObjectRows(linkName == "Приложения" ? Version(versionId).Attachments : new List<int>());
        }

        public void ClearTempUserDir() => TempDirClears++;

        public bool IsDocument(int typeId) => _vault.Types.Any(t => t.Id == typeId && t.IsDocument);

        /// <summary>
        /// infoKind 13: the creator and creation date; 2: the attribute values; 15: the versions of
        /// the objects of typeName; 5: the access list; 7: the file history, a row per file (a temporary copy).
        /// </summary>
        public IPluginDataSet GetInfoAboutVersion(int mode, string typeName, string attrName, string value, int versionId, int infoKind)
        {
            switch (infoKind)
            {
                case 13:
                    return PluginDataSet.Of(new[] { Version(versionId) }, ("_NAME", o => o.Creator), ("_DATEOFCREATE", o => o.Created));
                case 2:
                    var type = _vault.Types.Single(t => t.Id == Version(versionId).TypeId);
                    return PluginDataSet.Of(Version(versionId).Values, ("_NAME", v => v.Key), ("_VALUE", v => v.Value),
                        ("_ATTRTYPE", v => type.Attributes.FirstOrDefault(a => a.Name == v.Key)?.AttrType ?? 0));
                case 15:
                    var typeIds = _vault.Types.Where(t => t.Name == typeName).Select(t => t.Id).ToList();
                    return PluginDataSet.Of(_vault.Objects.Where(o => typeIds.Contains(o.TypeId)), ("_ID_VERSION", o => o.VersionId));
                case 5:
                    return PluginDataSet.Of(Version(versionId).Access, ("_ID_ROLE", a => a.RoleId), ("_USERNAME", a => a.Login), ("_ACCESS", a => a.Level));
                case 7:
                    var files = Version(versionId).History.SelectMany(h => h.Files.Select(f => new { h, f }));
                    return PluginDataSet.Of(files, ("_VERSION_NUM", x => x.h.Number), ("_DATEOFCREATE", x => x.h.Created),
                        ("_NAME", x => x.h.Creator), ("_REASON", x => x.h.Reason), ("_FILENAME", x => x.f.Name),
                        ("_FULLPATH", x => TempCopy(x.f.Path)), ("_IS_ANNOTATION", x => x.f.IsAnnotation ? 1 : 0));
                default:
                    throw new ArgumentException($"Unknown version info kind {infoKind}");
            }
        }

        /// <summary>
        /// infoKind 51: the users; 1: the object types; 2: the allowed child types (_ID_TYPE 0 for
        /// the top level); 3: the types' attributes; 4: the states.
        /// </summary>
        public IPluginDataSet GetInfoAboutCurrentBase(int infoKind)
        {
            switch (infoKind)
            {
                case 51:
                    return PluginDataSet.Of(_vault.Users, ("_FULLUSERNAME", u => u.FullName), ("_USERNAME", u => u.Login),
                        ("_IS_ADMIN", u => u.IsAdmin ? 1 : 0), ("_ID_USER", u => u.Id));
                case 1:
                    return PluginDataSet.Of(_vault.Types, ("_ID_TYPE", t => t.Id), ("_TYPE", t => t.Name), ("_KEY_ATTR", t => t.KeyAttribute),
                        ("_IS_DOCUMENT", t => t.IsDocument ? 1 : 0), ("_IS_MOUNTABLE", t => t.IsMountable ? 1 : 0));
                case 2:
                    var top = _vault.Projects.Select(p => Version(p).TypeId).Distinct().Select(c => new { Id = 0, Child = c });
                    var links = top.Concat(_vault.Types.SelectMany(t => t.ChildTypes.Select(c => new { t.Id, Child = c })));
                    return PluginDataSet.Of(links, ("_ID_TYPE", l => l.Id), ("_ID_CHILD_TYPE", l => l.Child));
                case 3:
                    var attributes = _vault.Types.SelectMany(t => t.Attributes.Select(a => new { t, a }));
                    return PluginDataSet.Of(attributes, ("_ID_TYPE", x => x.t.Id), ("_NAME", x => x.a.Name), ("_ATTRTYPE", x => x.a.AttrType),
                        ("_REF_KIND", x => x.a.ReferenceKind), ("_REF_TYPE", x => x.a.ReferenceType),
                        ("_REF_VALUES", x => string.Join(";", x.a.Values)), ("_IS_EDITABLE", x => x.a.IsEditable ? 1 : 0));
                case 4:
                    return PluginDataSet.Of(_vault.States, ("_ID_STATE", s => s.Id), ("_NAME", s => s.Name));
                default:
                    throw new ArgumentException($"Unknown base info kind {infoKind}");
            }
        }

        public IPluginDataSet GetRoleTree(int mode)
        {
            return PluginDataSet.Of(_vault.Roles, ("_TYPE", r => r.Type), ("_NAME", r => r.Name), ("_ID", r => r.Id), ("_PARENT", r => r.Parent));
        }

        public IPluginDataSet GetUserList()
        {
            return PluginDataSet.Of(_vault.Users, ("_NAME", u => u.Login), ("_ID", u => u.Id));
        }

        public IPluginDataSet GetTaskListForUser(int userId, int listKind, int stateMask, int mode)
        {
            return PluginDataSet.Of(_vault.Tasks.Where(t => t.ListOwnerId == userId), ("_ROUTENAME", t => t.RouteName), ("_TASK", t => t.Task),
                ("_USERNAME", t => t.Executor), ("_OWNERNAME", t => t.Owner), ("_DATE_CREATE_BP", t => t.Created),
                ("_DATE_CRITICAL", t => t.Deadline), ("_STATE", t => t.State), ("_WF_STATE", t => t.WfState),
                ("_DATE_STOP", t => t.Stop), ("_DATE_START", t => t.Start), ("_ID_ROUTE", t => t.RouteId),
                ("_PDM_ID", t => t.Attachments.FirstOrDefault()), ("_ID_OPERATION", t => t.OperationId));
        }

        public IPluginDataSet GetAttachDocumentListIntoProcess(int routeId)
        {
            return PluginDataSet.Of(_vault.Tasks.Where(t => t.RouteId == routeId).SelectMany(t => t.Attachments).Distinct(), ("_PDM_OBJECT_ID", a => a));
        }

        /// <summary>A route without messages gives a data set without fields.</summary>
        public IPluginDataSet GetCorrespondenceList(int routeId)
        {
            var messages = _vault.Messages.Where(m => m.RouteId == routeId).ToList();
            if (messages.Count == 0)
                return new PluginDataSet(new string[0], new IDictionary<string, object>[0]);
            return PluginDataSet.Of(messages, ("_MSG_SUBJECT", m => m.Subject), ("_AUTHOR_USER", m => m.Author),
                ("_MSG_BODY", m => m.Body), ("_DATE_SEND", m => m.Sent));
        }

        /// <summary>
        /// The host hands out a copy of a stored file in a temporary folder of its own; a missing
        /// file keeps its path.
        /// </summary>
        private static string TempCopy(string path)
        {
            if (!System.IO.File.Exists(path))
                return path;
            var copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "VaultTemp", Guid.NewGuid().ToString("N"), System.IO.Path.GetFileName(path));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
            System.IO.File.Copy(path, copy);
            return copy;
        }

        private VaultObject Version(int versionId)
        {
            return _vault.Objects.Single(o => o.VersionId == versionId);
        }

        private IPluginDataSet ObjectRows(IEnumerable<int> versionIds)
        {
            return PluginDataSet.Of(versionIds.Select(Version), ("_ID_TYPE", o => o.TypeId), ("_ID_VERSION", o => o.VersionId),
                ("_PRODUCT", o => o.Product), ("_ID_STATE", o => o.StateId));
        }
    }
}
