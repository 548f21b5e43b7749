/*
 * The report of the file problems met during an export.
 */
using System;

namespace Welletec.Pilot.Converter.Files
{
    internal interface IFileReportLogger : IDisposable
    {
    }

    internal class FileReportLogger : IFileReportLogger
    {
        public void Dispose()
        {
        }
    }
}
