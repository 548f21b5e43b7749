/*
 * Stand-in for the maker's Welletec.Pilot.DataClasses, which no registry serves: the objects,
 * types, people and units that the converter sends to the server, with the members it uses.
 * The object classes carry protobuf-net contracts, because ObjectsStorage serializes DObject.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.DataClasses
{
    [ProtoContract]
    public class DObject
    {
        [ProtoMember(1)] public Guid Id { get; set; }
        [ProtoMember(2)] public long LastChange { get; set; }
        [ProtoMember(3)] public int CreatorId { get; set; }
        [ProtoMember(4)] public DateTime Created { get; set; }
        [ProtoMember(5)] public int TypeId { get; set; }
        [ProtoMember(6)] public Guid ParentId { get; set; }
        [ProtoMember(7)] public Dictionary<string, DValue> Attributes { get; set; } = new Dictionary<string, DValue>();
        [ProtoMember(8)] public DChildren Children { get; set; } = new DChildren();
        [ProtoMember(9)] public List<Guid> Context { get; set; } = new List<Guid>();
        [ProtoMember(10)] public List<DRelation> Relations { get; set; } = new List<DRelation>();
        [ProtoMember(11)] public List<DAccessRecord> Access { get; set; } = new List<DAccessRecord>();
        [ProtoMember(12)] public List<DFile> Files { get; set; } = new List<DFile>();
    }

    public class DChildren : List<DChild>
    {
        public void Add(Guid objectId, int typeId)
        {
            Add(new DChild { ObjectId = objectId, TypeId = typeId });
        }
    }

    [ProtoContract]
    public class DChild
    {
        [ProtoMember(1)] public Guid ObjectId { get; set; }
        [ProtoMember(2)] public int TypeId { get; set; }
    }

    public enum RelationType
    {
        SourceFiles,
        TaskAttachments
    }

    [ProtoContract]
    public class DRelation
    {
        [ProtoMember(1)] public Guid Id { get; set; }
        [ProtoMember(2)] public Guid TargetId { get; set; }
        [ProtoMember(3)] public RelationType Type { get; set; }
    }

    public enum AccessLevel
    {
        None,
        View,
        Edit,
        Full
    }

    /// <summary>
    /// One entry of an object's access list: what an organisation unit (a position) may do.
    /// </summary>
    [ProtoContract]
    public class DAccessRecord
    {
        [ProtoMember(1)] public int OrgUnitId { get; set; }
        [ProtoMember(2)] public AccessLevel Level { get; set; }
        [ProtoMember(3)] public bool IsInheritable { get; set; }
    }

    /// <summary>
    /// One file of an object: its body is stored on the server under Id.
    /// </summary>
    [ProtoContract]
    public class DFile
    {
        [ProtoMember(1)] public Guid Id { get; set; }
        [ProtoMember(2)] public string Name { get; set; }
        [ProtoMember(3)] public long Size { get; set; }
        [ProtoMember(4)] public DateTime Created { get; set; }
        [ProtoMember(5)] public int CreatorId { get; set; }
    }

    /// <summary>
    /// An attribute value: exactly one of the typed fields is set.
    /// </summary>
    [ProtoContract]
    public class DValue
    {
        [ProtoMember(1)] public string StrValue { get; set; }
        [ProtoMember(2)] public long? IntValue { get; set; }
        [ProtoMember(3)] public double? DoubleValue { get; set; }
        [ProtoMember(4)] public DateTime? DateValue { get; set; }

        public object Value
        {
            get { return (object)StrValue ?? (object)IntValue ?? (object)DoubleValue ?? DateValue; }
            set
            {
                StrValue = value as string;
                IntValue = value is long || value is int ? Convert.ToInt64(value) : (long?)null;
                DoubleValue = value as double?;
                DateValue = value as DateTime?;
            }
        }

        public override string ToString()
        {
            return Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public static implicit operator DValue(string value) => value == null ? null : new DValue { StrValue = value };
        public static implicit operator DValue(long value) => new DValue { IntValue = value };
        public static implicit operator DValue(double value) => new DValue { DoubleValue = value };
        public static implicit operator DValue(DateTime value) => new DValue { DateValue = value };
    }

    public enum MAttrType
    {
        String,
        Integer,
        Double,
        DateTime
    }

    public class MAttribute
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public MAttrType Type { get; set; }
        public string Configuration { get; set; }
    }

    /// <summary>
    /// An object type: Name is the server's system name, Title the shown one; Children lists the
    /// ids of the types allowed below it.
    /// </summary>
    public class MType
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public byte[] Icon { get; set; }
        public bool IsMountable { get; set; }
        public List<int> Children { get; set; } = new List<int>();
        public List<MAttribute> Attributes { get; set; } = new List<MAttribute>();
    }

    public class DMetadata
    {
        public List<MType> Types { get; set; } = new List<MType>();
    }

    public class DPerson : INPerson
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }
        public string Login { get; set; }
        public string Sid { get; set; }
        public bool IsAdmin { get; set; }
        public List<int> Positions { get; set; } = new List<int>();
    }

    public enum OrgUnitKind
    {
        Department,
        Position
    }

    public class DOrganisationUnit : INOrganisationUnit
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public OrgUnitKind Kind { get; set; }
        public List<int> Children { get; set; } = new List<int>();
        public int Person { get; set; }
    }

    /// <summary>
    /// A folder or file on the server's disks, as the folder picker lists them.
    /// </summary>
    public class FileSystemNode
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsFolder { get; set; }
    }
}
