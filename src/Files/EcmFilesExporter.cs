/*
 * Makes the files of a document into file objects below it.
 */
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Files
{
    internal class EcmFilesExporter
    {
        public EcmFilesExporter(ObjectsStorage storage, AccessLevelExporter accessLevelExporter, MType projectFileType, ImportCache cache,
            ExportSettings settings)
        {
        }
    }
}
