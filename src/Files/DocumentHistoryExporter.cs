/*
 * Exports the versions and files of documents.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class DocumentHistoryExporter
    {
        public DocumentHistoryExporter(IAppProvider appProvider, PluginDataSetExporter dataSetExporter, FilesExporter filesExporter,
            OrganozationUnitsCache unitsCache, bool exportFiles, IExceptionListener exceptionListener, ImportCache cache,
            EcmFilesExporter ecmFilesExporter, IFileReportLogger reportLogger, bool exportAnnotations)
        {
        }

        public void ExportHistory(int versionId, DObject obj, bool exportObjectVersions)
        {
        }
    }
}
