/*
 * The report of the file problems met during an export: one line a file that is missing or
 * unreadable, written next to the logs. The file is made with the first problem, so that no report
 * exists when there was none. Dispose may come twice (a cancel, then the end of the export), and a
 * problem reported after it is dropped.
 */
using System;
using System.IO;
using Welletec.Pilot.Converter.Tools;

namespace Welletec.Pilot.Converter.Files
{
    internal interface IFileReportLogger : IDisposable
    {
        void ReportFile(int versionId, string fileName, string path, string problem);
    }

    internal class FileReportLogger : IFileReportLogger
    {
        private StreamWriter _writer;
        private bool _disposed;

        public FileReportLogger()
        {
            if (File.Exists(ReportPath))
                File.Delete(ReportPath);
        }

        public static string ReportPath => Path.Combine(LoggerSetup.LogFolder ?? Path.GetTempPath(), "FileReport.log");

        public void ReportFile(int versionId, string fileName, string path, string problem)
        {
            if (_disposed)
                return;
            if (_writer == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ReportPath));
                _writer = new StreamWriter(ReportPath) { AutoFlush = true };
            }
            _writer.WriteLine("Version id = {0}; файл [{1}] ({2}): {3}", versionId, fileName, path, problem);
        }

        public void Dispose()
        {
            _disposed = true;
            _writer?.Dispose();
            _writer = null;
        }
    }
}
