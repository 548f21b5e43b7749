/*
 * Exports the vault's object types to the new database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter.Tools
{
    internal class MetadataExporter
    {
        public MetadataExporter(ImportSession import, IAppProvider appProvider, PluginDataSetExporter dataSetExporter, IImportApi importApi,
            ImportCache cache, IProgressUpdateListener updateListener, bool isConvertStates, ReferenceBook referenceBook)
        {
            _import = import;
        }

        private readonly ImportSession _import;

        public MType RootType { get; private set; }
        public DObject RootObj { get; private set; }
        public DObject TasksRootObj { get; private set; }
        public MType ShortcutType { get; private set; }
        public MType ProjectFileType { get; private set; }
        public string StateAttributeName { get; private set; }
        public AttributeNames AttrsDictionary { get; } = new AttributeNames();

        /// <summary>
        /// The tasks root is a task folder of the server's own type; TasksExporter upserts it.
        /// </summary>
        public void ExportObjectTypes()
        {
            var taskFolderType = _import.Metadata.Types.FirstOrDefault(t => t.Name == "Task_Folder") ?? new MType();
            TasksRootObj = new DObject { Id = Guid.NewGuid(), TypeId = taskFolderType.Id, Created = DateTime.UtcNow };
            TasksRootObj.Attributes["Name"] = "Задания";
        }
    }

    /// <summary>
    /// New attribute names by old attribute name.
    /// </summary>
    internal class AttributeNames : Dictionary<string, string>
    {
        public string GetValue(string oldName)
        {
            return oldName != null && TryGetValue(oldName, out var newName) ? newName : null;
        }
    }
}
