/*
 * Uploads the vault's files to the new database's file archive. The host gives a version's file
 * history, a row a file with its version number; the files of the versions asked for are read from
 * the host's temporary copies, uploaded, and returned as DFiles grouped by version (HistoryData).
 * A file that is missing or unreadable goes to the file report and the export goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter.Files
{
    internal class FilesExporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _importApi;
        private readonly IFileReportLogger _reportLogger;

        public FilesExporter(IAppProvider appProvider, IImportApi importApi, IFileReportLogger reportLogger)
        {
            _appProvider = appProvider;
            _importApi = importApi;
            _reportLogger = reportLogger;
        }

        public int FilesCount { get; private set; }

        /// <summary>
        /// The last version only, or all of them, oldest first; annotations only when asked. The
        /// creator of each file is the new id of its version's creator.
        /// </summary>
        public List<HistoryData> ExportHistory(int versionId, bool allVersions, bool annotations, Func<string, int> personNewId)
        {
            var history = new List<HistoryData>();
            var ds = _appProvider.AppMain.GetInfoAboutVersion(0, string.Empty, string.Empty, string.Empty, versionId, 7);
            var rows = new List<Tuple<HistoryData, string, string>>();
            for (var ok = ds.RecordCount > 0 && ds.First(); ok && !ds.Eof; ok = ds.Next())
            {
                var number = ds.AsInteger("_VERSION_NUM");
                var data = history.FirstOrDefault(h => h.VersionId == number);
                if (data == null)
                {
                    data = new HistoryData(number, ds.AsDateTime("_DATEOFCREATE").ToUniversalTime(), ds.AsString("_NAME"), ds.AsString("_REASON"));
                    history.Add(data);
                }
                if (annotations || ds.AsInteger("_IS_ANNOTATION") == 0)
                    rows.Add(Tuple.Create(data, ds.AsString("_FILENAME"), ds.AsString("_FULLPATH")));
            }

            history = history.OrderBy(h => h.VersionId).Skip(allVersions ? 0 : Math.Max(history.Count - 1, 0)).ToList();
            foreach (var row in rows.Where(r => history.Contains(r.Item1)))
            {
                var file = UploadFile(versionId, row.Item2, row.Item3, row.Item1.Created, personNewId(row.Item1.Creator));
                if (file != null)
                    row.Item1.Files.Add(file);
            }
            return history;
        }

        private DFile UploadFile(int versionId, string name, string path, DateTime created, int creatorId)
        {
            byte[] body;
            try
            {
                body = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                _reportLogger.ReportFile(versionId, name, path, e.Message);
                return null;
            }
            var file = new DFile { Id = Guid.NewGuid(), Name = name, Size = body.Length, Created = created, CreatorId = creatorId };
            _importApi.UploadFileBody(file.Id, body);
            ExporterHelper.DeleteDirectory(path);
            FilesCount++;
            return file;
        }
    }
}
