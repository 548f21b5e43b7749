/*
 * The SVG icons of the known type names, taken from the resources; null for any other name, for
 * which ExporterHelper falls back to the default icon.
 */
using System.Collections.Generic;
using Welletec.Pilot.Converter.Properties;

namespace Welletec.Pilot.Converter.Cache
{
    internal class SvgImageDictionary
    {
        private readonly Dictionary<string, string> _resourceNames = new Dictionary<string, string>
        {
            { "Root", nameof(Resources.House) },
            { "Project", nameof(Resources.Project) },
            { "Project_folder", nameof(Resources.Folder) },
            { "File", nameof(Resources.Document) },
            { "Shortcut", nameof(Resources.MainSet) },
            { "Section", nameof(Resources.Section) },
            { "SubSection", nameof(Resources.SubSection) }
        };

        public object GetValue(string typeName)
        {
            if (typeName == null || !_resourceNames.TryGetValue(typeName, out var resourceName))
                return null;
            return Resources.ResourceManager.GetObject(resourceName, Resources.Culture);
        }
    }
}
