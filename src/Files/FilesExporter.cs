/*
 * Uploads the vault's files to the new database's file archive.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter.Files
{
    internal class FilesExporter
    {
        public FilesExporter(IAppProvider appProvider, IImportApi importApi, IFileReportLogger reportLogger)
        {
        }

        public int FilesCount { get; private set; }
    }
}
