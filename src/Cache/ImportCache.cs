/*
 * Maps the old vault's types and states to the new ones. MetadataExporter fills it while it
 * exports the types; the object walk then looks types up by old id and name, the key attribute by
 * old type name, and states by old id.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Cache
{
    internal class ImportCache
    {
        private readonly Dictionary<int, string> _oldTypeNames = new Dictionary<int, string>();
        private readonly Dictionary<int, MType> _typesById = new Dictionary<int, MType>();
        private readonly Dictionary<string, MType> _typesByName = new Dictionary<string, MType>();
        private readonly Dictionary<string, string> _keyAttributes = new Dictionary<string, string>();
        private readonly Dictionary<int, NewState> _states = new Dictionary<int, NewState>();

        public ImportCache(IAppProvider appProvider)
        {
        }

        public IEnumerable<MType> NewTypes => _typesById.Values.Distinct();

        public void AddType(int oldTypeId, string oldTypeName, string keyAttribute, MType newType)
        {
            _oldTypeNames[oldTypeId] = oldTypeName;
            _keyAttributes[oldTypeName] = keyAttribute;
            if (newType == null)
                return;
            _typesById[oldTypeId] = newType;
            _typesByName[oldTypeName] = newType;
        }

        public void AddState(int oldStateId, NewState state)
        {
            _states[oldStateId] = state;
        }

        /// <summary>
        /// Old types whose name holds '#' are the vault's own and are not exported, except the
        /// project folder and the file.
        /// </summary>
        public bool IsSharpType(int oldTypeId)
        {
            if (!_oldTypeNames.TryGetValue(oldTypeId, out var oldTypeName))
                return false;
            if (oldTypeName == "#Проектная папка" || oldTypeName == "#Файл")
                return false;
            return oldTypeName.Contains("#");
        }

        public MType GetNewTypeById(int oldTypeId)
        {
            return _typesById.TryGetValue(oldTypeId, out var type) ? type : null;
        }

        public MType GetNewTypeByName(string oldTypeName)
        {
            return _typesByName.TryGetValue(oldTypeName, out var type) ? type : null;
        }

        public string GetKeyAttrByTypeName(string oldTypeName)
        {
            return oldTypeName != null && _keyAttributes.TryGetValue(oldTypeName, out var keyAttribute) ? keyAttribute : null;
        }

        public NewState GetNewStateById(int oldStateId)
        {
            return _states.TryGetValue(oldStateId, out var state) ? state : null;
        }
    }

    /// <summary>
    /// A state of the new database: Name is the value the state attribute takes.
    /// </summary>
    internal class NewState
    {
        public string Name { get; set; }
    }
}
