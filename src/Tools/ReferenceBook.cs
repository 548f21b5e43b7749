/*
 * The reference-book attributes found while the types are exported. After the object walk,
 * Exporter configures each one: an Object item points at the objects of a type, any other kind
 * lists its values inline.
 */
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Tools
{
    internal class ReferenceBook
    {
        public List<ReferenceBookItem> ReferenceBookItems { get; } = new List<ReferenceBookItem>();
    }

    internal enum ReferenceBookKind
    {
        Object,
        List
    }

    internal class ReferenceBookItem
    {
        public ReferenceBookKind Kind { get; set; }
        public string ObjectTypeName { get; set; }
        public string OldKeyAttribute { get; set; }
        public MType Type { get; set; }
        public MAttribute Attribute { get; set; }
        public bool IsEditable { get; set; }
        public List<string> Values { get; set; } = new List<string>();
        public string EditorType { get; set; } = "ComboBox";
    }
}
