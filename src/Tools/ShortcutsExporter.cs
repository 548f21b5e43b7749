/*
 * Turns the versions reached more than once in the object walk into shortcuts.
 */
using System;
using System.Collections.Generic;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    internal class ShortcutsExporter
    {
        public ShortcutsExporter(Func<MType> shortcutType, ObjectsStorage storage, IAppMain appMain, PluginDataSetExporter dataSetExporter,
            IExceptionListener exceptionListener, AccessLevelExporter accessLevelExporter, ImportCache cache)
        {
        }

        public void ExportShortcuts(HashSet<int> versionIds)
        {
        }
    }
}
