/*
 * Exports the versions and files of documents: the files of the current version, and of the older
 * versions when asked, become file objects below the document through EcmFilesExporter.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class DocumentHistoryExporter
    {
        private readonly FilesExporter _filesExporter;
        private readonly OrganozationUnitsCache _unitsCache;
        /// <summary>
        /// This is fixed when the exporter is built. When it is false, ExportHistory returns before
        /// asking the host for anything, so the document gets neither uploaded files nor file
        /// children.
        /// </summary>
        private readonly bool _exportFiles;
        private readonly EcmFilesExporter _ecmFilesExporter;
        private readonly bool _exportAnnotations;

        public DocumentHistoryExporter(IAppProvider appProvider, PluginDataSetExporter dataSetExporter, FilesExporter filesExporter,
            OrganozationUnitsCache unitsCache, bool exportFiles, IExceptionListener exceptionListener, ImportCache cache,
            EcmFilesExporter ecmFilesExporter, IFileReportLogger reportLogger, bool exportAnnotations)
        {
            _filesExporter = filesExporter;
            _unitsCache = unitsCache;
            _exportFiles = exportFiles;
            _ecmFilesExporter = ecmFilesExporter;
            _exportAnnotations = exportAnnotations;
        }

        /// <summary>
        /// When exportObjectVersions is true, the files of every version are uploaded, oldest
        /// first. When it is false, only the version with the highest number is kept: versions 1, 2
        /// and 3 give only version 3.
        /// </summary>
        public void ExportHistory(int versionId, DObject obj, bool exportObjectVersions)
        {
            if (!_exportFiles)
                return;
            // GetPersonNewId is called once for each uploaded file, with the name of that file's
            // version creator. A missing or unreadable file is left out, so a version may carry
            // fewer files.
            var history = _filesExporter.ExportHistory(versionId, exportObjectVersions, _exportAnnotations, _unitsCache.GetPersonNewId);
            // This must run after the upload. Files with the same name across versions become one
            // file object, and obj.Children gains one entry for each distinct name.
            _ecmFilesExporter.ExportFiles(obj, history);
        }
    }
}
