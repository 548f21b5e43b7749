/*
 * Exports the files and file versions of project folders and files: the current files, and the
 * older versions when asked, with annotations when asked, are attached to the object, each with
 * its version's creation time and creator.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class FileHistoryExporter
    {
        private readonly FilesExporter _filesExporter;
        private readonly OrganozationUnitsCache _unitsCache;
        private readonly bool _exportFiles;
        private readonly bool _exportAnnotations;

        public FileHistoryExporter(IAppProvider appProvider, PluginDataSetExporter dataSetExporter, FilesExporter filesExporter,
            OrganozationUnitsCache unitsCache, bool exportFiles, IExceptionListener exceptionListener, ImportCache cache,
            IFileReportLogger reportLogger, bool exportAnnotations)
        {
            _filesExporter = filesExporter;
            _unitsCache = unitsCache;
            _exportFiles = exportFiles;
            _exportAnnotations = exportAnnotations;
        }

        public void ExportHistory(int versionId, DObject obj, bool exportFileVersions)
        {
            if (!_exportFiles)
                return;
            foreach (var data in _filesExporter.ExportHistory(versionId, exportFileVersions, _exportAnnotations, _unitsCache.GetPersonNewId))
                obj.Files.AddRange(data.Files);
        }
    }
}
