/*
 * Exports the file history of one vault object through FilesExporter and checks the report log.
 * Version 12 has two history entries: the first holds one drawing, and the second holds a drawing,
 * an annotation and a PDF whose path was never written. The test connects to a fresh import server
 * and calls ExportHistory twice with different flags, then checks the version ids, file names,
 * creators, the running file count and the lines of the report file.
 */
using System;
using System.IO;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tools;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    /// <summary>
    /// LoggerSetupTests shares the LogFolder collection, so xUnit runs these tests one after the
    /// other and they never write log files at the same time.
    /// </summary>
    [Collection("LogFolder")]
    public class FilesTests
    {
        [Fact]
        public void FileVersionsAreUploadedAndAMissingFileIsReported()
        {
            // A folder with a GUID name keeps each run's files apart from other runs.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Each file's text is its own name, and the returned path is what VaultFile.Path
            // points at.
            string FileOf(string name) { var path = Path.Combine(folder, name); File.WriteAllText(path, name); return path; }
            var created = new DateTime(2019, 3, 4, 10, 0, 0, DateTimeKind.Utc);
            var vault = new Vault();
            vault.Objects.Add(new VaultObject
            {
                VersionId = 12,
                History =
                {
                    new VaultHistory { Number = 1, Created = created, Creator = "petrov", Files = { new VaultFile { Name = "План.dwg", Path = FileOf("v1.dwg") } } },
                    new VaultHistory
                    {
                        Number = 2, Created = created.AddDays(1), Creator = "ivanov",
                        Files =
                        {
                            new VaultFile { Name = "План.dwg", Path = FileOf("v2.dwg") },
                            new VaultFile { Name = "Замечания.xml", Path = FileOf("notes.xml"), IsAnnotation = true },
                            new VaultFile { Name = "Спецификация.pdf", Path = Path.Combine(folder, "missing.pdf") }
                        }
                    }
                }
            });
            var api = TestServer.Connect(out var root);
            api.StartImport("db", "db", "fa");
            var report = new FileReportLogger();
            var exporter = new FilesExporter(new AppProviderWrapper(new VaultAppProvider(vault, 0)), api, report);

            // The creator callback maps ivanov, the author of history entry 2, to 1. With both
            // flags false only the latest entry comes back, and of its three files only the plan
            // drawing remains; its Created is taken from the entry.
            var current = exporter.ExportHistory(12, false, false, login => login == "ivanov" ? 1 : 2).Single();
            Assert.Equal(2, current.VersionId);
            var file = current.Files.Single();
            Assert.Equal(("План.dwg", 1, created.AddDays(1)), (file.Name, file.CreatorId, file.Created));

            // With both flags true both entries come back and the annotation is kept, but the PDF
            // that does not exist on disk is still left out.
            var all = exporter.ExportHistory(12, true, true, login => 1);
            Assert.Equal(new[] { 1, 2 }, all.Select(h => h.VersionId));
            Assert.Equal(new[] { "План.dwg", "Замечания.xml" }, all[1].Files.Select(f => f.Name));
            Assert.Equal(4, exporter.FilesCount);
            // Uploading leaves the source file in place.
            Assert.True(File.Exists(Path.Combine(folder, "v1.dwg")));

            // ReportFile after Dispose and a second Dispose must not throw, and the file is then
            // expected to hold exactly two lines.
            report.Dispose();
            report.ReportFile(12, "x", "y", "after dispose");
            report.Dispose();
            var lines = File.ReadAllLines(FileReportLogger.ReportPath);
            Assert.Equal(2, lines.Length);
            Assert.Contains("Спецификация.pdf", lines[0]);
        }
    }
}
