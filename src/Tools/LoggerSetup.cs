/*
 * Configures log4net for one export: the "InfoLogger" (old and new ids) and the "ErrorLogger"
 * (errors reported to the window) write to files in a folder of that database, LogFolder, which
 * the window's log button opens.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Welletec.Pilot.Converter.Tools
{
    internal static class LoggerSetup
    {
        public static string LogFolder { get; private set; }

        public static void Setup(string databaseName)
        {
            LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Welletec", "Converter", databaseName);
            Directory.CreateDirectory(LogFolder);

            var hierarchy = (Hierarchy)LogManager.GetRepository(Assembly.GetExecutingAssembly());
            AddFileAppender(hierarchy, "InfoLogger", "Info.log", "%message%newline");
            AddFileAppender(hierarchy, "ErrorLogger", "Errors.log", "%date %-5level %message%newline");
            hierarchy.Configured = true;
        }

        private static void AddFileAppender(Hierarchy hierarchy, string loggerName, string fileName, string pattern)
        {
            var logger = (Logger)hierarchy.GetLogger(loggerName);
            logger.RemoveAllAppenders();
            var layout = new PatternLayout(pattern);
            layout.ActivateOptions();
            var appender = new FileAppender
            {
                File = Path.Combine(LogFolder, fileName),
                AppendToFile = true,
                Layout = layout,
                LockingModel = new FileAppender.MinimalLock()
            };
            appender.ActivateOptions();
            logger.AddAppender(appender);
            logger.Additivity = false;
            logger.Level = hierarchy.LevelMap["ALL"];
        }
    }
}
