/*
 * Turns the versions reached more than once in the object walk into shortcuts: the host tells
 * which objects link to the version, and each stored parent that does not already hold the object
 * gets a shortcut of the shortcut type, whose target attribute holds the object's new id. The
 * shortcut and the parent are stored again, so that the second pass upserts them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    internal class ShortcutsExporter
    {
        public const string TargetAttributeName = "Target";

        private readonly Func<MType> _shortcutType;
        private readonly ObjectsStorage _storage;
        private readonly IAppMain _appMain;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly IExceptionListener _exceptionListener;
        private readonly AccessLevelExporter _accessLevelExporter;
        private readonly ImportCache _cache;

        public ShortcutsExporter(Func<MType> shortcutType, ObjectsStorage storage, IAppMain appMain, PluginDataSetExporter dataSetExporter,
            IExceptionListener exceptionListener, AccessLevelExporter accessLevelExporter, ImportCache cache)
        {
            _shortcutType = shortcutType;
            _storage = storage;
            _appMain = appMain;
            _dataSetExporter = dataSetExporter;
            _exceptionListener = exceptionListener;
            _accessLevelExporter = accessLevelExporter;
            _cache = cache;
        }

        public void ExportShortcuts(HashSet<int> versionIds)
        {
            foreach (var versionId in versionIds)
            {
                var target = _storage.RestoreObject(versionId);
                if (target == null)
                {
                    _exceptionListener.HandleError(new ConverterException("Ярлык не создан: объект не найден. Version id = " + versionId));
                    continue;
                }
                var parents = _appMain.GetLObjs(0, versionId, true);
                _dataSetExporter.ExportDs(parents, ExportShortcut, "Экспорт ярлыков", target);
            }
        }

        internal void ExportShortcut(IPluginDataSet src, params object[] param)
        {
            var target = (DObject)param[0];
            var parentVersionId = src.AsInteger("_ID_VERSION");
            var parent = _storage.ImportedVersion.Contains(parentVersionId) ? _storage.RestoreObject(parentVersionId) : null;
            if (parent == null || parent.Children.Any(c => c.ObjectId == target.Id))
                return;

            var shortcut = new DObject
            {
                Id = Guid.NewGuid(),
                CreatorId = target.CreatorId,
                Created = target.Created,
                TypeId = _shortcutType().Id,
                ParentId = parent.Id
            };
            shortcut.Attributes[TargetAttributeName] = target.Id.ToString();
            shortcut.Context.Add(parent.Id);
            shortcut.Context.AddRange(parent.Context);
            _accessLevelExporter.ExportAccessLevels(0, shortcut, parent, target.CreatorId, false);
            parent.Children.Add(new DChild { ObjectId = shortcut.Id, TypeId = shortcut.TypeId });
            _storage.StoreObject(shortcut);
            _storage.StoreObject(parentVersionId, parent);
        }
    }
}
