/*
 * Drives the metadata exporters with one-row plugin data sets. Old types, child links, states and
 * attributes become server types in the ImportCache and the ReferenceBook, and the checks cover
 * their names, ids, children and attribute settings. Icon and attribute-type lookups are checked
 * for known and unknown values, and AccessLevelExporter is checked turning role and user rows into
 * access records, then copying them to a child or falling back to the creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class MetadataTests
    {
        private static IPluginDataSet Row(params (string Field, object Value)[] fields)
        {
            // Each field's value function ignores the row index and returns the constant, and { 0
            // } gives the set its one row.
            var ds = PluginDataSet.Of(new[] { 0 }, fields.Select(f => (f.Field, (Func<int, object>)(i => f.Value))).ToArray());
            // The set is moved onto its row before it is handed to an exporter.
            ds.First();
            return ds;
        }

        private static IPluginDataSet TypeRow(int id, string name, string key = "", int mountable = 0)
        {
            return Row(("_ID_TYPE", id), ("_TYPE", name), ("_KEY_ATTR", key), ("_IS_MOUNTABLE", mountable));
        }

        [Fact]
        public void OldTypesBecomeServerTypesWithAttributesChildrenStatesAndReferenceBooks()
        {
            var cache = new ImportCache(null);
            var book = new ReferenceBook();
            // The session's metadata already holds a type with id 6, so new type ids must come
            // after it, as the folder.Id > 6 check below shows. ProjectFileType named File exists
            // before any type is exported.
            var exporter = new MetadataExporter(new ImportSession(new DMetadata { Types = { new MType { Id = 6, Name = "Task" } } }),
                null, null, null, cache, new RecordingListener(), true, book);
            Assert.Equal("File", exporter.ProjectFileType.Name);

            // The state is exported before the types; the state attribute of Документ, checked
            // below, lists it as an item.
            exporter.ExportState(Row(("_ID_STATE", 2), ("_NAME", "Утвержден")));
            // Names starting with # are treated specially: #Проектная папка becomes
            // Project_folder, #Файл maps onto ProjectFileType, and #Служебный is recorded as a
            // sharp type, while id 2 is not.
            exporter.ExportType(TypeRow(1, "#Проектная папка"));
            exporter.ExportType(TypeRow(2, "#Файл"));
            exporter.ExportType(TypeRow(3, "Документ", "Обозначение", 1));
            exporter.ExportType(TypeRow(7, "#Служебный"));
            // A parent id of 0 links the type under RootType.
            exporter.ExportChildType(Row(("_ID_TYPE", 0), ("_ID_CHILD_TYPE", 1)));
            exporter.ExportChildType(Row(("_ID_TYPE", 1), ("_ID_CHILD_TYPE", 2)));
            // The child link to sharp type 7 does not appear in folder.Children, which holds only
            // the file type.
            exporter.ExportChildType(Row(("_ID_TYPE", 1), ("_ID_CHILD_TYPE", 7)));
            // Attribute type code 1 gives Integer. Only Марка has a reference kind (List), so only
            // it adds a reference book item, whose values are _REF_VALUES split at the semicolon
            // into АР and КР.
            foreach (var name in new[] { "Обозначение", "Марка" })
                exporter.ExportAttribute(Row(("_ID_TYPE", 3), ("_NAME", name), ("_ATTRTYPE", 1), ("_REF_KIND", name == "Марка" ? "List" : ""),
                    ("_REF_TYPE", ""), ("_REF_VALUES", "АР;КР"), ("_IS_EDITABLE", 1)));

            var folder = cache.GetNewTypeById(1);
            var document = cache.GetNewTypeByName("Документ");
            Assert.Equal("Project_folder", folder.Name);
            Assert.Same(exporter.ProjectFileType, cache.GetNewTypeById(2));
            Assert.True(folder.Id > 6 && document.IsMountable && cache.IsSharpType(7) && !cache.IsSharpType(2));
            Assert.Equal(new[] { folder.Id }, exporter.RootType.Children);
            Assert.Equal(new[] { exporter.ProjectFileType.Id }, folder.Children);
            // The key attribute is looked up by the type's Title, Документ, not by its generated
            // name.
            Assert.Equal("Обозначение", cache.GetKeyAttrByTypeName(document.Title));
            Assert.Equal("Утвержден", cache.GetNewStateById(2).Name);

            var designation = document.Attributes.Single(a => a.Title == "Обозначение");
            Assert.Equal(designation.Name, exporter.AttrsDictionary.GetValue("Обозначение"));
            Assert.Equal(MAttrType.Integer, designation.Type);
            Assert.Contains(document.Attributes, a => a.Name == exporter.StateAttributeName && a.Configuration.Contains("<Item>Утвержден</Item>"));
            var item = book.ReferenceBookItems.Single();
            Assert.Equal(ReferenceBookKind.List, item.Kind);
            Assert.Equal(new[] { "АР", "КР" }, item.Values);
        }

        [Fact]
        public void IconsFallBackToDefault()
        {
            // An unknown type name gets the default icon, and attribute-type code 9 gives String.
            Assert.Equal(Properties.Resources.Folder, ExporterHelper.GetIconByTypeName("Project_folder"));
            Assert.Equal(Properties.Resources.Default, ExporterHelper.GetIconByTypeName("Type_3"));
            Assert.Equal(MAttrType.String, ExporterHelper.GetAttrType(9));
        }

        [Fact]
        public void AccessComesFromRolesAndUsersOrFromTheParentOrTheCreator()
        {
            // Role 103 maps to unit 4, and person 1 (ivanov) holds position 3.
            var units = new OrganozationUnitsCache();
            units.AddOrganizationUnit(103, new DOrganisationUnit { Id = 4 });
            units.AddPerson(1, "ivanov", new DPerson { Id = 1, Positions = { 3 } });
            var exporter = new AccessLevelExporter(null, null, units);

            var obj = new DObject();
            // A role row goes to the role's unit and a user row to that user's position, with
            // access code 2 giving Edit and 3 giving Full. The unknown user nobody adds no record.
            exporter.ExportAccessRecord(Row(("_ID_ROLE", 103), ("_USERNAME", ""), ("_ACCESS", 2)), obj);
            exporter.ExportAccessRecord(Row(("_ID_ROLE", 0), ("_USERNAME", "ivanov"), ("_ACCESS", 3)), obj);
            exporter.ExportAccessRecord(Row(("_ID_ROLE", 0), ("_USERNAME", "nobody"), ("_ACCESS", 3)), obj);
            Assert.Equal(new[] { (4, AccessLevel.Edit), (3, AccessLevel.Full) }, obj.Access.Select(a => (a.OrgUnitId, a.Level)));

            var child = new DObject();
            // The child takes the parent's two records. The second call, with a parent that has no
            // records, leaves one Full record for position 3 of person 1, replacing rather than
            // adding to the two it had.
            exporter.ExportAccessLevels(12, child, obj, 1, false);
            Assert.Equal(2, child.Access.Count);
            exporter.ExportAccessLevels(12, child, new DObject(), 1, false);
            Assert.Equal((3, AccessLevel.Full), (child.Access.Single().OrgUnitId, child.Access.Single().Level));
        }
    }
}
