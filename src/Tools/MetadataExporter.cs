/*
 * Exports the vault's object types to the new database: each type that is not the vault's own
 * becomes an MType (Name the server's system name, Title the old name), with its attributes, its
 * allowed child types and, when states are converted, the state attribute. It also makes the root,
 * shortcut, project-file and tasks-root parts that the object walk needs, and fills ImportCache,
 * AttrsDictionary and the reference book.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter.Tools
{
    internal class MetadataExporter
    {
        private static readonly Dictionary<string, string> SystemNames = new Dictionary<string, string>
        {
            { "#Проектная папка", "Project_folder" },
            { "#Файл", "File" },
            { "Проект", "Project" }
        };

        public const string TitleAttributeName = "Title 4C281306-E329-423A-AF45-7B39EC30273F";

        private readonly ImportSession _import;
        private readonly IAppProvider _appProvider;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly IImportApi _importApi;
        private readonly ImportCache _cache;
        private readonly IProgressUpdateListener _updateListener;
        private readonly bool _isConvertStates;
        private readonly ReferenceBook _referenceBook;
        private readonly List<MType> _types = new List<MType>();
        private readonly List<string> _stateNames = new List<string>();
        private int _nextTypeId;

        public MetadataExporter(ImportSession import, IAppProvider appProvider, PluginDataSetExporter dataSetExporter, IImportApi importApi,
            ImportCache cache, IProgressUpdateListener updateListener, bool isConvertStates, ReferenceBook referenceBook)
        {
            _import = import;
            _appProvider = appProvider;
            _dataSetExporter = dataSetExporter;
            _importApi = importApi;
            _cache = cache;
            _updateListener = updateListener;
            _isConvertStates = isConvertStates;
            _referenceBook = referenceBook;
            _nextTypeId = import.Metadata.Types.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1;
            if (isConvertStates)
                StateAttributeName = "State";

            // Exporter hands ProjectFileType on before ExportObjectTypes runs, so it is made here;
            // the vault's "#Файл" type becomes this same type.
            RootType = NewType("Root", "Корень");
            ShortcutType = NewType("Shortcut", "Ярлык");
            ShortcutType.Attributes.Add(new MAttribute { Name = ShortcutsExporter.TargetAttributeName, Title = "Объект", Type = MAttrType.String });
            ProjectFileType = NewType("File", "#Файл");
        }

        public MType RootType { get; private set; }
        public DObject RootObj { get; private set; }
        public DObject TasksRootObj { get; private set; }
        public MType ShortcutType { get; private set; }
        public MType ProjectFileType { get; private set; }
        public string StateAttributeName { get; private set; }
        public AttributeNames AttrsDictionary { get; } = new AttributeNames();

        /// <summary>
        /// Reads types, then their links and attributes, then the states, and upserts every type.
        /// The tasks root is a task folder of the server's own type; TasksExporter upserts it.
        /// </summary>
        public void ExportObjectTypes()
        {
            var main = _appProvider.AppMain;
            if (_isConvertStates)
                _dataSetExporter.ExportDs(main.GetInfoAboutCurrentBase(4), ExportState, "Экспорт состояний");
            _dataSetExporter.ExportDs(main.GetInfoAboutCurrentBase(1), ExportType, "Экспорт типов");
            _dataSetExporter.ExportDs(main.GetInfoAboutCurrentBase(2), ExportChildType, string.Empty);
            _dataSetExporter.ExportDs(main.GetInfoAboutCurrentBase(3), ExportAttribute, "Экспорт атрибутов");

            RootObj = new DObject { Id = Guid.NewGuid(), TypeId = RootType.Id, Created = DateTime.UtcNow };
            var taskFolderType = _import.Metadata.Types.FirstOrDefault(t => t.Name == "Task_Folder") ?? new MType();
            TasksRootObj = new DObject { Id = Guid.NewGuid(), TypeId = taskFolderType.Id, Created = DateTime.UtcNow };
            TasksRootObj.Attributes["Name"] = "Задания";

            for (int i = 0; i < _types.Count; i++)
            {
                _importApi.UpsertType(_types[i]);
                _updateListener.ProgressUpdated(_types.Count, i + 1, "Экспорт типов");
            }
        }

        internal void ExportState(IPluginDataSet src, params object[] param)
        {
            var name = src.AsString("_NAME");
            _cache.AddState(src.AsInteger("_ID_STATE"), new NewState { Name = name });
            _stateNames.Add(name);
        }

        /// <summary>
        /// The vault's own types (a '#' in the name but for the project folder and the file) are
        /// only noted, so that the walk skips their objects.
        /// </summary>
        internal void ExportType(IPluginDataSet src, params object[] param)
        {
            var oldName = src.AsString("_TYPE");
            var keyAttribute = src.AsString("_KEY_ATTR");
            var oldId = src.AsInteger("_ID_TYPE");
            _cache.AddType(oldId, oldName, keyAttribute, null);
            if (_cache.IsSharpType(oldId))
                return;

            string name;
            var type = oldName == ProjectFileType.Title ? ProjectFileType
                : NewType(SystemNames.TryGetValue(oldName, out name) ? name : "Type_" + oldId, oldName);
            type.IsMountable = src.AsInteger("_IS_MOUNTABLE") != 0;
            if (ExporterHelper.IsProjectItemType(type))
                type.Attributes.Add(new MAttribute { Name = TitleAttributeName, Title = "Наименование", Type = MAttrType.String });
            if (_isConvertStates)
                type.Attributes.Add(new MAttribute { Name = StateAttributeName, Title = "Состояние", Type = MAttrType.String,
                    Configuration = "<Attr Kind=\"List\" IsEditable=\"False\">" + string.Concat(_stateNames.Select(s => "<Item>" + SecurityElement.Escape(s) + "</Item>")) + "</Attr>" });
            _cache.AddType(oldId, oldName, keyAttribute, type);
        }

        /// <summary>
        /// Type id 0 stands for the top level, whose types become the root type's children.
        /// </summary>
        internal void ExportChildType(IPluginDataSet src, params object[] param)
        {
            var oldId = src.AsInteger("_ID_TYPE");
            var parent = oldId == 0 ? RootType : _cache.GetNewTypeById(oldId);
            var child = _cache.GetNewTypeById(src.AsInteger("_ID_CHILD_TYPE"));
            if (parent != null && child != null && !parent.Children.Contains(child.Id))
                parent.Children.Add(child.Id);
        }

        /// <summary>
        /// An old attribute name keeps one new name across all types. A reference-book attribute
        /// is also noted in the reference book, which Exporter configures after the object walk.
        /// </summary>
        internal void ExportAttribute(IPluginDataSet src, params object[] param)
        {
            var type = _cache.GetNewTypeById(src.AsInteger("_ID_TYPE"));
            if (type == null)
                return;
            var oldName = src.AsString("_NAME");
            var newName = AttrsDictionary.GetValue(oldName);
            if (newName == null)
            {
                newName = "Attribute_" + (AttrsDictionary.Count + 1);
                AttrsDictionary[oldName] = newName;
            }
            var attribute = new MAttribute { Name = newName, Title = oldName, Type = ExporterHelper.GetAttrType(src.AsInteger("_ATTRTYPE")) };
            type.Attributes.Add(attribute);

            ReferenceBookKind kind;
            if (!Enum.TryParse(src.AsString("_REF_KIND"), out kind))
                return;
            var values = src.AsString("_REF_VALUES");
            _referenceBook.ReferenceBookItems.Add(new ReferenceBookItem
            {
                Kind = kind,
                ObjectTypeName = src.AsString("_REF_TYPE"),
                OldKeyAttribute = _cache.GetKeyAttrByTypeName(src.AsString("_REF_TYPE")),
                Type = type,
                Attribute = attribute,
                IsEditable = src.AsInteger("_IS_EDITABLE") != 0,
                Values = values.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList()
            });
        }

        private MType NewType(string name, string title)
        {
            var type = new MType { Id = _nextTypeId++, Name = name, Title = title, Icon = ExporterHelper.GetIconByTypeName(name) };
            _types.Add(type);
            return type;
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
