/*
 * Copies the legacy vault into the import server in a fixed order: it opens an import session,
 * exports organization units, then object types, then (by settings) the object tree, tasks and
 * reference-book attributes, and finally closes the session. The object tree is built in two
 * passes. The first pass walks the source tree recursively through data-set callbacks and keeps
 * each new DObject in _storage under its version id. The second pass reloads each stored object,
 * adds the source-file relations gathered in the first pass, and upserts it. _storage, _cache,
 * _organizationUnitsCache, _sourceFileRelations and _shortcutVersions are shared across these
 * steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Welletec.AppPlugin;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Welletec.Pilot.Common;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tools;

namespace Welletec.Pilot.Converter
{
    class Exporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _pilotApi;
        private readonly ExportSettings _exportSettings;
        private readonly IProgressUpdateListener _updateListener;
        private readonly ObjectsStorage _storage;
        private readonly ImportCache _cache;
        private readonly OrganozationUnitsCache _organizationUnitsCache;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly ILog _logger;
        private readonly IExceptionListener _exceptionListener;
        private readonly IAppCache _appCache;
        /// <summary>
        /// Version ids reached again after they were already stored. The shortcut exporter turns
        /// them into shortcuts instead of duplicate objects.
        /// </summary>
        private readonly HashSet<int> _shortcutVersions = new HashSet<int>();
        /// <summary>
        /// Counts the objects created by ExportObjects. It drives the progress bar and the
        /// temp-folder clearing done every 50 objects.
        /// </summary>
        private int _currentFileIndex;
        private bool _cancelled;

        /// <summary>
        /// Setting this also passes the flag to the data-set exporter and disposes the file report
        /// logger, once the export has made one. ExportAllObjects stops its second pass when the flag is set, and FinishImport
        /// receives it.
        /// </summary>
        public bool Cancelled
        {
            get { return _cancelled; }

            set { _cancelled = value; _dataSetExporter.Cancelled = value; _fileReportLogger?.Dispose(); }
        }

        private DocumentHistoryExporter _documentHistoryExporter;
        private FileHistoryExporter _fileHistoryExporter;
        private readonly PluginDataSetExporter _dataSetExporter;
        private FilesExporter _filesExporter;
        private readonly TasksExporter _tasksExporter;
        private readonly OrganizationUnitsExporter _organizationUnitsExporter;
        private readonly ReferenceBook _referenceBook;
        
        /// <summary>
        /// Keyed by version id. Each entry is a list of (related version id, relation Guid) pairs.
        /// AddSourceFileRelation fills both directions with the same Guid, so the two objects share
        /// one relation id.
        /// </summary>
        private readonly Dictionary<int, List< Tuple<int, Guid> > > _sourceFileRelations;
        private ShortcutsExporter _shortcutsExporter;

        private MetadataExporter _metadataExporter;
        private IFileReportLogger _fileReportLogger;

        /// <summary>
        /// Only appProvider and updateListener are null-checked. This builds the parts that do not
        /// need an import session; the session-dependent exporters are created in StartExport.
        /// </summary>
        public Exporter(IAppProvider appProvider, IImportApi pilotApi, ExportSettings exportSettings, IProgressUpdateListener updateListener, ILog infoLogger, IExceptionListener exceptionListener)
        {
            if (appProvider == null)
                throw new ArgumentNullException("appProvider");
            if (updateListener == null)
                throw new ArgumentNullException("updateListener");

            _appProvider = appProvider;
            _pilotApi = pilotApi;
            _exportSettings = exportSettings;
            _updateListener = updateListener;
            _logger = infoLogger;
            _exceptionListener = exceptionListener;
            _appCache = appProvider.AppCache;
            _cache = new ImportCache(appProvider);
            _organizationUnitsCache = new OrganozationUnitsCache();
            _storage = new ObjectsStorage(new HashSet<int>(), exceptionListener);
            _dataSetExporter = new PluginDataSetExporter(updateListener);
            _organizationUnitsExporter = new OrganizationUnitsExporter(appProvider, pilotApi, _dataSetExporter, _organizationUnitsCache, exceptionListener, infoLogger);
            _referenceBook = new ReferenceBook();
            _sourceFileRelations = new Dictionary<int, List<Tuple<int, Guid>>>();
            _accessLevelExporter = new AccessLevelExporter(appProvider.AppMain, _dataSetExporter, _organizationUnitsCache);
            _tasksExporter = new TasksExporter(appProvider.AppWorkFlow, _pilotApi, _dataSetExporter, _organizationUnitsCache, _storage, _logger, exceptionListener);
        }

        public void StartExport(string databaseName, string databaseFolder, string faFolder)
        {
            LoggerSetup.Setup(databaseName);
            _logger.Info("Start export");
            var import = _pilotApi.StartImport(databaseName, databaseFolder, faFolder);
            // Needs the result of StartImport, so it can only be built here and not in the
            // constructor.
            _metadataExporter = new MetadataExporter(import, _appProvider, _dataSetExporter, _pilotApi, _cache, _updateListener, _exportSettings.IsConvertStates, _referenceBook);

            // The lambda delays reading ShortcutType until shortcuts are exported, which happens
            // after ExportObjectTypes has run.
            _shortcutsExporter = new ShortcutsExporter(() => _metadataExporter.ShortcutType, _storage, _appProvider.AppMain, _dataSetExporter, _exceptionListener, _accessLevelExporter, _cache);

            _fileReportLogger = new FileReportLogger();
            _filesExporter = new FilesExporter(_appProvider, _pilotApi, _fileReportLogger);

            _fileHistoryExporter = new FileHistoryExporter(_appProvider, _dataSetExporter, _filesExporter,
                _organizationUnitsCache,
                _exportSettings.IsExportFiles, _exceptionListener, _cache, _fileReportLogger, _exportSettings.IsExportAnnotations);
            var ecmFilesExporter = new EcmFilesExporter(_storage, _accessLevelExporter, _metadataExporter.ProjectFileType, _cache, _exportSettings);
            _documentHistoryExporter = new DocumentHistoryExporter(_appProvider, _dataSetExporter, _filesExporter,
                _organizationUnitsCache, _exportSettings.IsExportFiles, _exceptionListener, _cache ,ecmFilesExporter, _fileReportLogger, _exportSettings.IsExportAnnotations);

            // Organization units go first: the units exporter fills the same
            // _organizationUnitsCache that object, access and task export later use to resolve
            // creator ids.
            _organizationUnitsExporter.ExportOrganizationUnits();
            _metadataExporter.ExportObjectTypes();

            if (_exportSettings.IsExportObjects)
            {
                ExportAllObjects();
            }
            if(_exportSettings.IsExportTasks)
                ExportTasks(import.Metadata.Types);

            // Runs after the object tree because ExportReferenceBookAttributes looks objects up in
            // _storage by version id and reports those it cannot find.
            if (_exportSettings.IsExportObjects)
            {
                AddReferenceBookAttribute();
            }

            _updateListener.ProgressUpdated(100, 100, "Готово");
            _storage.Dispose();
            _fileReportLogger.Dispose();
            // The session is closed even after a cancel, and the server is told whether the run
            // was cancelled.
            _pilotApi.FinishImport(Cancelled);

            _logger.Info("");
            _logger.Info("Finish export");
        }

        private void ExportTasks(IEnumerable<MType> types)
        {
            _tasksExporter.ExportTasks(_metadataExporter.TasksRootObj, types);
        }

        private void ExportAllObjects()
        {
            // The top-level project list is walked with RootObj and RootType as the parent.
            // ExportObjects then recurses into linked objects from there.
            var dataSet = _appProvider.AppMain.GetProjectList2(0, 0);
            _dataSetExporter.ExportDs(dataSet, ExportObjects, string.Empty, _metadataExporter.RootObj, _metadataExporter.RootType);
            _logger.AddHeader("Objects");
            // The root is upserted only after the walk, because the walk adds a DChild entry to it
            // for every top-level object.
            _pilotApi.UpsertObject(_metadataExporter.RootObj);

            _shortcutsExporter.ExportShortcuts(_shortcutVersions);

            // Second pass: source-file relations can point at versions exported later in the walk,
            // so they are only applied once every version has been stored.
            int i = 0;
            foreach (var version in _storage.ImportedVersion)
            {
                if (_cancelled)
                    return;

                var obj = _storage.RestoreObject(version);
                _logger.InfoFormat("[{0}]-[{1}]", version, obj.Id);
                ApplyRelations(version, obj);
                _storage.StoreObject(version, obj);
                // Lets queued dispatcher work run between objects, so the UI keeps updating during
                // a long pass.
                ExporterHelper.DoEvents();
                _pilotApi.UpsertObject(obj);
                _updateListener.ProgressUpdated(_storage.ImportedVersion.Count, i, "Экспорт объектов");
                i++;
            }
        }

        /// <summary>
        /// Callback for each row of a data set. param[0] is the parent DObject and param[1] is the
        /// parent MType. The function creates one object, links it to the parent, and recurses into
        /// the object's linked objects.
        /// </summary>
        private void ExportObjects(IPluginDataSet src, params object[] param)
        {
            var parent = param[0] as DObject;
            var parentType = param[1] as MType;

            var typeId = src.AsInteger("_ID_TYPE");
            if (_cache.IsSharpType(typeId))
                return;
            var newType = _cache.GetNewTypeById(typeId);

            // A version already in ImportedVersion is not created again. It is recorded as a
            // shortcut instead, which also stops the walk from looping when links form a cycle.
            int versionId = src.AsInteger("_ID_VERSION");
            if (_storage.ImportedVersion.Contains(versionId))
            {
                _shortcutVersions.Add(versionId);
                return;
            }

            // Rows whose new type is not an allowed child of the parent type are dropped, together
            // with their whole subtree.
            if (!(parentType.Children.Contains(newType.Id)))
                return;

            // The creator is the first admin, or the first person if no admin exists. If the
            // version info has a name, that person's new id is used instead.
            var creatorId = _organizationUnitsCache.GetFirstAdminId();
            if (creatorId == -1)
                creatorId = _organizationUnitsCache.GetFirstPersonId();

            var personInfo = _appProvider.AppMain.GetInfoAboutVersion(0, String.Empty, String.Empty, String.Empty,
                versionId, 13);
            if (!string.IsNullOrEmpty(personInfo.AsString("_NAME")))
                creatorId = _organizationUnitsCache.GetPersonNewId(personInfo.AsString("_NAME"));

            var obj = new DObject()
            {
                Id = Guid.NewGuid(),
                LastChange = 0,
                CreatorId = creatorId,
                Created = personInfo.AsDateTime("_DATEOFCREATE").ToUniversalTime(),
                TypeId = newType.Id
            };
            _accessLevelExporter.ExportAccessLevels(versionId, obj, parent, creatorId, _exportSettings.IsExportAccessLevels);

            // Context lists the parent first, then the parent's own context, so the nearest
            // ancestor comes first. For example, a folder F under root R gets [R, ...R.Context].
            obj.Context.Add(parent.Id);
            obj.Context.AddRange(parent.Context);

            // Project folders and files take their title from _PRODUCT after the last '}'. For
            // example, "{12}Plan.dwg" gives "Plan.dwg". Other types copy attributes and document
            // history instead.
            if (ExporterHelper.IsProjectItemType(newType))
            {
                var name = ExporterHelper.GetProjectItemName(src.AsString("_PRODUCT"));
                obj.Attributes.Add(MetadataExporter.TitleAttributeName, name);
                _fileHistoryExporter.ExportHistory(versionId, obj, _exportSettings.IsExportFileVersions);
            }
            else
            {
                // A _PRODUCT that is not a GUID is written into the type's key attribute, under
                // its new name.
                if (!ExporterHelper.IsGuid(src.AsString("_PRODUCT")))
                {
                    var keyAttribute = _cache.GetKeyAttrByTypeName(newType.Title);
                    if (!string.IsNullOrEmpty(keyAttribute))
                    {
                        var newKeyAttribute = _metadataExporter.AttrsDictionary.GetValue(keyAttribute) as string;
                        obj.Attributes.Add(newKeyAttribute, src.AsString("_PRODUCT"));
                    }
                }
                //записываем пары 'Название атрибута-значение' для каждого типа
                var dataTable = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty,
                    versionId, 2);

                // versionId goes in as param[1] so that ExportAttrValue can record source-file
                // relations for this version.
                _dataSetExporter.ExportDs(dataTable, ExportAttrValue, string.Empty, obj, versionId);
                _documentHistoryExporter.ExportHistory(versionId, obj, _exportSettings.IsExportObjectVersions);
            }

            if (_exportSettings.IsConvertStates)
            {
                var stateId = src.AsInteger("_ID_STATE");
                var state = _cache.GetNewStateById(stateId);
                if (state != null)
                {
                    obj.Attributes[_metadataExporter.StateAttributeName] = state.Name;
                }
            }
            // The check runs before the counter is incremented, so the temp folder is cleared on
            // the first object and then after every 50.
            if (_currentFileIndex % 50 == 0)
                _appProvider.AppMain.ClearTempUserDir();

            _updateListener.ProgressUpdated(_filesExporter.FilesCount, ++_currentFileIndex, "Экспорт объектов");

            parent.Children.Add(new DChild
            {
                ObjectId = obj.Id,
                TypeId = obj.TypeId
            });
            obj.ParentId = parent.Id;

            // The object is stored before its children are walked, so a link back to this version
            // during the walk is treated as a shortcut.
            _storage.StoreObject(versionId, obj);

            if (!_appCache.IsDocument(typeId))
            {
                var relatedObjectsDataTable = _appProvider.AppMain.GetLObjs(0, versionId, false);
                // For non-documents, all linked objects become children.
                _dataSetExporter.ExportDs(relatedObjectsDataTable, ExportObjects, string.Empty, obj, newType);
            }
            //документы имеют основной файл и приложения
            else if (newType.IsMountable) //поэтому крепверсии и присоединенные файлы представляем как приложения
            {
                // For mountable documents, only the links in this category are followed, and they
                // are represented as attachments. Other documents get no children.
                var relatedObjects2Table = _appProvider.AppMain.GetLinkedObjects2(0, versionId,
                    "Приложения", false, false, false);
                _dataSetExporter.ExportDs(relatedObjects2Table, ExportObjects, string.Empty, obj, newType);
            }
            // The object is stored again because the child walk has added entries to obj.Children.
            _storage.StoreObject(versionId, obj);
        }

        /// <summary>
        /// Adds a SourceFiles relation only for related versions that were actually imported. The
        /// target Guid comes from the stored object of that version.
        /// </summary>
        private void ApplyRelations(int versionId, DObject obj)
        {
            if (_sourceFileRelations.ContainsKey(versionId))
            {
                foreach (Tuple<int,Guid> id in _sourceFileRelations[versionId].Where(id=>_storage.ImportedVersion.Contains(id.Item1)))
                {
                    var entity = _storage.RestoreObject(id.Item1);
                    obj.Relations.Add(new DRelation
                    {
                        Id = id.Item2,
                        TargetId = entity.Id,
                        Type = RelationType.SourceFiles
                    });
                }
            }
        }

        private void ExportAttrValue(IPluginDataSet src, params object[] param)
        {
            var obj = param[0] as DObject;
            // The attribute with this name is skipped and never copied.
            if (src.AsString("_NAME") == "Миниатюра")
                return;

            DValue val;
            // The value is a version id, not an attribute value. For example, version 10 with
            // source 20 adds 20→(10,g) and 10→(20,g) with the same Guid g, and no attribute is
            // written.
            if (src.AsString("_NAME") == "#Исходный файл")
            {
                var sourceVersionId = GetIntValue(src.AsString("_VALUE"));
                var versionId = (int)param[1];
                var id = Guid.NewGuid();
                AddSourceFileRelation(sourceVersionId, versionId, id);
                AddSourceFileRelation(versionId, sourceVersionId, id);
                return;
            }
            
            // These codes match ExporterHelper.GetAttrType: 0 string, 1 integer (stored as long),
            // 2 double, 3 date. Any other code gives null, and the attribute is skipped.
            switch (src.AsInteger("_ATTRTYPE"))
            {
                case 0:
                    val = src.AsString("_VALUE");
                    break;
                case 1:
                    val = (long)GetIntValue(src.AsString("_VALUE"));
                    break;
                case 2:
                    val = GetFloatValue(src.AsString("_VALUE"));
                    break;
                case 3:
                    val = GetDateTimeValue(src.AsString("_VALUE"));
                    break;
                default:
                    val = null;
                    break;
            }

            if (val != null)
            {
                if (val.StrValue != null)
                {
                    // Line breaks are removed from string values.
                    val.Value = val.StrValue.Replace(Environment.NewLine, string.Empty);
                }
                // The old attribute name is mapped to the name created by the metadata exporter.
                var attrNameNew = _metadataExporter.AttrsDictionary.GetValue(src.AsString("_NAME")) as string;
                obj.Attributes.Add(attrNameNew,val);
            }
        }

        /// <summary>
        /// On a parse failure these helpers return the default (0, 0.0 or DateTime.MinValue) and
        /// use the current culture.
        /// </summary>
        private double GetFloatValue(string value)
        {
            double floatVal;
            double.TryParse(value, out floatVal);
            return floatVal;
        }

        private int GetIntValue(string value)
        {
            int intVal;
            int.TryParse(value, out intVal);
            return intVal;
        }

        private DateTime GetDateTimeValue(string value)
        {
            DateTime dateTimeVal;
            DateTime.TryParse(value, out dateTimeVal);
            return dateTimeVal;
        }

        /// <summary>
        /// Gets or creates the list for versionId, then appends the pair. Calling it again with the
        /// same arguments adds a duplicate entry.
        /// </summary>
        private void AddSourceFileRelation(int versionId, int relatedVersionId, Guid relationId)
        {
            List<Tuple<int, Guid>> list;
            if (!_sourceFileRelations.TryGetValue(versionId, out list))
            {
                list = new List<Tuple<int,Guid>>();
                _sourceFileRelations[versionId] = list;
            }
            list.Add(Tuple.Create(relatedVersionId,relationId));
        }

        private bool IsSystemType(string oldTypeName)
        {
            if (oldTypeName == "#Проектная папка" || oldTypeName == "#Файл")
                return false;
            return oldTypeName.Contains("#");
        }

        /// <summary>
        /// Object-kind items are set up from live vault data through ExportReferenceBookAttributes.
        /// All other kinds get an inline list of values. For example, values " A " and "B" become
        /// &lt;Item&gt;A&lt;/Item&gt; and &lt;Item&gt;B&lt;/Item&gt;.
        /// </summary>
        private void AddReferenceBookAttribute()
        {
            foreach (var item in _referenceBook.ReferenceBookItems)
            {
                if (item.Kind == ReferenceBookKind.Object)
                {
                    var dataSet = _appProvider.AppMain.GetInfoAboutVersion(0, item.ObjectTypeName,
                        item.OldKeyAttribute, String.Empty, 0, 15);
                    _dataSetExporter.ExportDs(dataSet, ExportReferenceBookAttributes, "Настройка справочников",item);
                }
                else
                {
                    var type = item.Type;
                    var attribute = item.Attribute;

                    // The attribute is removed, updated and added back, so the type holds the new
                    // configuration before it is upserted.
                    type.Attributes.Remove(attribute);

                    var builder = new StringBuilder();
                    builder.AppendLine(string.Format("<Attr Kind=\"{0}\" IsEditable=\"{1}\">", item.Kind, item.IsEditable));
                    foreach (var attr in item.Values)
                    {
                        builder.AppendLine(string.Format("<Item>{0}</Item>", SecurityElement.Escape(attr.Trim())));
                    }
                    builder.AppendLine("</Attr>");

                    attribute.Configuration = builder.ToString();

                    type.Attributes.Add(attribute);
                    _pilotApi.UpsertType(type);
                }
            }
        }

        /// <summary>
        /// Points a reference-book attribute at the stored object of the row's version. If that
        /// object is missing, an error is reported and the type is left unchanged.
        /// </summary>
        private void ExportReferenceBookAttributes(IPluginDataSet src, params object[] param)
        {
            var item = param[0] as ReferenceBookItem;
            if (item == null)
                return;
            var versionId = src.AsInteger("_ID_VERSION");
            var obj = _storage.RestoreObject(versionId);
            if (obj == null)
            {
                string message = string.Format("Справочник, тип -[{0}], ключевой атрибут - [{1}], VersionId = [{2}] не найден в базе ЛОЦМАН. ", item.ObjectTypeName, item.OldKeyAttribute, versionId) +
                    "Возможно он был удален или отсутствует в дереве.";
                _exceptionListener.HandleError(new ConverterException(message));
                return;
            }
            var type = item.Type;
            var attribute = item.Attribute;
            var attrNameNew = string.Empty;

            type.Attributes.Remove(attribute);

            // The display format uses the key attribute of the leaf subtypes. If there are several
            // leaf subtypes, the last one wins. If there are none, the name stays empty.
            var subTypeIds = _cache.GetNewTypeByName(item.ObjectTypeName).Children;

            // чтобы не дергать сервер проще пройтись по списку собственных типов
            foreach (var id in subTypeIds)
            {
                var subType = _cache.NewTypes.FirstOrDefault(t => t.Id == id);
                if (subType != null && subType.Children.Count == 0)
                {
                    attrNameNew = _cache.GetKeyAttrByTypeName(subType.Title);
                }
            }

            // The tripled braces produce one pair of literal braces, so the key "Code" gives
            // StringFormat="{Code}". Source is the new Guid of the stored object.
            attribute.Configuration = string.Format(
                "<Attr Kind=\"{0}\" Source=\"{1}\" StringFormat=\"{{{2}}}\" EditorType=\"{3}\" IsEditable=\"{4}\"/>",
                item.Kind, obj.Id, attrNameNew, item.EditorType, item.IsEditable);

            type.Attributes.Add(attribute);
            _pilotApi.UpsertType(type);
        }
    }
}
