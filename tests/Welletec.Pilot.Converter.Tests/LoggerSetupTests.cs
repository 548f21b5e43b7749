/*
 * Points log4net at a folder named after a new database and checks where the logs go. The info and
 * error loggers must both write into that folder, one file each, and the folder is deleted
 * afterwards.
 */
using System;
using System.IO;
using log4net;
using Welletec.Pilot.Converter.Tools;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    [Collection("LogFolder")]
    public class LoggerSetupTests
    {
        [Fact]
        public void BothLogsAreWrittenIntoTheDatabasesLogFolder()
        {
            // A GUID in the name makes the folder new, so the count of two files below holds only
            // these two loggers.
            var database = "Db" + Guid.NewGuid().ToString("N");
            LoggerSetup.Setup(database);

            LogManager.GetLogger(typeof(LoggerSetup).Assembly, "InfoLogger").Info("[10]-[guid]");
            LogManager.GetLogger(typeof(LoggerSetup).Assembly, "ErrorLogger").Error("Нет SID");

            Assert.EndsWith(database, LoggerSetup.LogFolder);
            var text = string.Concat(Array.ConvertAll(Directory.GetFiles(LoggerSetup.LogFolder), File.ReadAllText));
            Assert.Contains("[10]-[guid]", text);
            Assert.Contains("Нет SID", text);
            Assert.Equal(2, Directory.GetFiles(LoggerSetup.LogFolder).Length);
            Directory.Delete(LoggerSetup.LogFolder, true);
        }
    }
}
