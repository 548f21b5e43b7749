/*
 * Exports the files and file versions of project folders and files.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class FileHistoryExporter
    {
        public FileHistoryExporter(IAppProvider appProvider, PluginDataSetExporter dataSetExporter, FilesExporter filesExporter,
            OrganozationUnitsCache unitsCache, bool exportFiles, IExceptionListener exceptionListener, ImportCache cache,
            IFileReportLogger reportLogger, bool exportAnnotations)
        {
        }

        public void ExportHistory(int versionId, DObject obj, bool exportFileVersions)
        {
        }
    }
}
