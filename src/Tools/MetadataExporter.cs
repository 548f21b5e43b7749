/*
 * Exports the vault's object types to the new database.
 */
using System.Collections.Generic;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Converter.Tools
{
    internal class MetadataExporter
    {
        public MetadataExporter(ImportSession import, IAppProvider appProvider, PluginDataSetExporter dataSetExporter, IImportApi importApi,
            ImportCache cache, IProgressUpdateListener updateListener, bool isConvertStates, ReferenceBook referenceBook)
        {
        }

        public MType RootType { get; private set; }
        public DObject RootObj { get; private set; }
        public DObject TasksRootObj { get; private set; }
        public MType ShortcutType { get; private set; }
        public MType ProjectFileType { get; private set; }
        public string StateAttributeName { get; private set; }
        public AttributeNames AttrsDictionary { get; } = new AttributeNames();

        public void ExportObjectTypes()
        {
        }
    }

    /// <summary>
    /// New attribute names by old attribute name.
    /// </summary>
    internal class AttributeNames : Dictionary<string, string>
    {
        public string GetValue(string oldName)
        {
            return oldName != null && TryGetValue(oldName, out var newName) ? newName : null;
        }
    }
}
