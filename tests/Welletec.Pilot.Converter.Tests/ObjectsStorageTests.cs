/*
 * Stores DObjects in ObjectsStorage by version id and restores them, checking the id, creation
 * date, typed attribute values and children. A version never stored comes back as null and no
 * error reaches the listener. Objects stored without a version get temporary ids counting down
 * from -2.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class ObjectsStorageTests
    {
        [Fact]
        public void StoredObjectComesBackWithItsTree()
        {
            var listener = new RecordingListener();
            using (var storage = new ObjectsStorage(new HashSet<int>(), listener))
            {
                var obj = new DObject { Id = Guid.NewGuid(), TypeId = 7, Created = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc) };
                // A string value and a long value test that each attribute comes back with its own
                // type.
                obj.Attributes["name"] = "Plan";
                obj.Attributes["count"] = 3L;
                obj.Children.Add(Guid.NewGuid(), 8);
                storage.StoreObject(12, obj);

                var restored = storage.RestoreObject(12);

                Assert.Equal(obj.Id, restored.Id);
                Assert.Equal(obj.Created, restored.Created);
                Assert.Equal("Plan", restored.Attributes["name"].StrValue);
                Assert.Equal(3L, restored.Attributes["count"].IntValue);
                Assert.Equal(8, Assert.Single(restored.Children).TypeId);
                // Storing version 12 also records it in ImportedVersion.
                Assert.Contains(12, storage.ImportedVersion);
                Assert.Empty(listener.Errors);
            }
        }

        [Fact]
        public void AbsentVersionGivesNullWithoutError()
        {
            var listener = new RecordingListener();
            using (var storage = new ObjectsStorage(new HashSet<int>(), listener))
            {
                Assert.Null(storage.RestoreObject(5));
                Assert.Empty(listener.Errors);
            }
        }

        [Fact]
        public void TemporaryIdsGoDownFromMinusTwo()
        {
            using (var storage = new ObjectsStorage(new HashSet<int>(), new RecordingListener()))
            {
                // The overload without a version returns the id it assigns: -2 first, then -3.
                // Restore accepts such an id.
                Assert.Equal(-2, storage.StoreObject(new DObject { Id = Guid.NewGuid() }));
                Assert.Equal(-3, storage.StoreObject(new DObject { Id = Guid.NewGuid() }));
                Assert.NotNull(storage.RestoreObject(-3));
            }
        }
    }
}
