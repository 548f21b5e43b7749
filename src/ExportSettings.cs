/*
 * The export options chosen in the window; MainViewModel fills them and the exporters read them.
 */
namespace Welletec.Pilot.Converter
{
    public class ExportSettings
    {
        public bool IsExportObjects { get; set; }
        public bool IsExportObjectVersions { get; set; }
        public bool IsExportAccessLevels { get; set; }
        public bool IsExportTasks { get; set; }
        public bool IsExportFiles { get; set; }
        public bool IsExportFileVersions { get; set; }
        public bool IsExportAnnotations { get; set; }
        public bool IsConvertStates { get; set; }
    }
}
