/*
 * Static helpers for the exporter: an icon lookup by type name with a default, GUID-shaped string
 * tests, a mapping from attribute codes to types, file cleanup, dispatcher pumping, and type tests
 * by name.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter
{
    class ExporterHelper
    {
        private static readonly Welletec.Pilot.Converter.Cache.SvgImageDictionary ImageDictionary = new Welletec.Pilot.Converter.Cache.SvgImageDictionary();
        /// <summary>
        /// Matches text that starts with '{', then a digit, runs up to a '}', and may continue
        /// after it.
        /// </summary>
        private static readonly Regex FilesPanelGuidRegex = new Regex("^(\\{([0-9].*)\\})(.*)$", RegexOptions.Compiled);
        private static readonly Regex GuidRegex = new Regex("^(\\{){0,1}[0-9a-fA-F]{8}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{4}\\-[0-9a-fA-F]{12}(\\}){0,1}$", RegexOptions.Compiled);
        
        internal static byte[] GetIconByTypeName(string typeName)
        {
            // Falls back to the default resource icon when the dictionary has no byte array for
            // the type name.
            byte[] icon = ImageDictionary.GetValue(typeName) as byte[];
            return icon ?? Converter.Properties.Resources.Default;
        }

        public static bool IsFilesPanelGuid(string str)
        {
            return FilesPanelGuidRegex.IsMatch(str);
        }

        public static bool IsGuid(string str)
        {
            return GuidRegex.IsMatch(str);
        }

        public static MAttrType GetAttrType(int attrType)
        {
            switch (attrType)
            {
                case 0:
                    return MAttrType.String;
                case 1:
                    return MAttrType.Integer;
                case 2:
                    return MAttrType.Double;
                case 3:
                    return MAttrType.DateTime;
                default:
                    return MAttrType.String;
            }
        }

        /// <summary>
        /// Takes a file path. If the file exists, its attributes are reset so a read-only file does
        /// not block deletion, and then its whole containing folder is deleted recursively.
        /// </summary>
        public static void DeleteDirectory(string fileName)
        {
            if (!File.Exists(fileName))
                return;
            File.SetAttributes(fileName, FileAttributes.Normal);
            var directory = Path.GetDirectoryName(fileName);
            if (directory != null)
                Directory.Delete(directory, true);
        }

        public static string GetProjectItemName(string fileName)
        {
            // With no '}', LastIndexOf returns -1, so start is 0 and the whole name is returned.
            var start = fileName.LastIndexOf('}') + 1;
            return fileName.Substring(start);
        }

        public static void DoEvents()
        {
            // Synchronously queues an empty action at Background priority on the current thread's
            // dispatcher, so pending work of higher priority runs first.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() => { }));
        }

        public static bool IsProjectType(MType type)
        {
            return type.Name == "Project";
        }

        public static bool IsProjectItemType(MType type)
        {
            return IsProjectFolderType(type) || IsProjectFileType(type);
        }

        public static bool IsProjectFolderType(MType type)
        {
            return type.Name == "Project_folder";
        }

        public static bool IsProjectFileType(MType type)
        {
            return type.Name == "File";
        }
    }
}
