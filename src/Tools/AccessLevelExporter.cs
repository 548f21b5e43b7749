/*
 * Gives each exported object its access list: the version's rights read from the host, for roles
 * (organisation units) and for users (their positions), when access levels are exported; else the
 * parent's list, or full access for the creator's positions when the parent has none.
 */
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    internal class AccessLevelExporter
    {
        private readonly IAppMain _appMain;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _unitsCache;

        public AccessLevelExporter(IAppMain appMain, PluginDataSetExporter dataSetExporter, OrganozationUnitsCache unitsCache)
        {
            _appMain = appMain;
            _dataSetExporter = dataSetExporter;
            _unitsCache = unitsCache;
        }

        public void ExportAccessLevels(int versionId, DObject obj, DObject parent, int creatorId, bool enabled)
        {
            obj.Access.Clear();
            if (enabled)
            {
                var dataSet = _appMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 5);
                _dataSetExporter.ExportDs(dataSet, ExportAccessRecord, string.Empty, obj);
            }
            else if (parent != null && parent.Access.Count > 0)
            {
                obj.Access.AddRange(parent.Access.Select(a => new DAccessRecord { OrgUnitId = a.OrgUnitId, Level = a.Level, IsInheritable = a.IsInheritable }));
            }
            else
            {
                var creator = _unitsCache.GetPerson(creatorId);
                if (creator != null)
                    obj.Access.AddRange(creator.Positions.Select(p => new DAccessRecord { OrgUnitId = p, Level = AccessLevel.Full, IsInheritable = true }));
            }
        }

        /// <summary>
        /// A row names a role of the role tree by _ID_ROLE, or else a user by _USERNAME, whose
        /// positions get the level. Roles and users the cache does not know are skipped.
        /// </summary>
        internal void ExportAccessRecord(IPluginDataSet src, params object[] param)
        {
            var obj = (DObject)param[0];
            var level = (AccessLevel)src.AsInteger("_ACCESS");
            var unit = _unitsCache.GetOrganizationUnit(src.AsInteger("_ID_ROLE"));
            var person = unit == null ? _unitsCache.GetPerson(src.AsString("_USERNAME")) : null;
            var unitIds = unit != null ? new[] { unit.Id } : person != null ? person.Positions.ToArray() : new int[0];
            obj.Access.AddRange(unitIds.Select(id => new DAccessRecord { OrgUnitId = id, Level = level, IsInheritable = true }));
        }
    }
}
