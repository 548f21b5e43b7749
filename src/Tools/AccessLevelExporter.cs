/*
 * Gives each exported object its access list.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    internal class AccessLevelExporter
    {
        public AccessLevelExporter(IAppMain appMain, PluginDataSetExporter dataSetExporter, OrganozationUnitsCache unitsCache)
        {
        }

        public void ExportAccessLevels(int versionId, DObject obj, DObject parent, int creatorId, bool enabled)
        {
        }
    }
}
