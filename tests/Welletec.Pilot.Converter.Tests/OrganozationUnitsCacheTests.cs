/*
 * Covers how OrganozationUnitsCache looks up people and organisation units by old id and by login,
 * and which one it keeps when an old id repeats. It also checks the first-admin and first-person
 * fallbacks, and OrganizationUnitsExporter splitting a position held by two people.
 */
using System.Reflection;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter.Cache;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class OrganozationUnitsCacheTests
    {
        [Fact]
        public void PeopleAreFoundByTheLoginAsReadAndOnlyOncePerOldId()
        {
            var cache = new OrganozationUnitsCache();
            // The login passed to AddPerson is the one stored, not DPerson.Login, and the lookup
            // is case-sensitive, so the lower-case form gives -1.
            Assert.True(cache.AddPerson(11, "DOMAIN\\ivanov", new DPerson { Id = 1, Login = "DOMAIN_ivanov" }));
            // A second person with old id 11 is rejected and not stored, so petrov cannot be
            // found.
            Assert.False(cache.AddPerson(11, "petrov", new DPerson { Id = 2 }));

            Assert.Equal(1, cache.GetPersonNewId("DOMAIN\\ivanov"));
            Assert.Equal(-1, cache.GetPersonNewId("domain\\ivanov"));
            Assert.Null(cache.GetPerson("petrov"));
            Assert.Equal(11, cache.GetPersonOldId(cache.GetPerson(1)));
        }

        [Fact]
        public void CreatorFallsBackFromFirstAdminToFirstPerson()
        {
            var cache = new OrganozationUnitsCache();
            // Both lookups give -1 on an empty cache. The admin lookup stays -1 until a person
            // with IsAdmin is added, and with two admins the first one added wins.
            Assert.Equal(-1, cache.GetFirstAdminId());
            Assert.Equal(-1, cache.GetFirstPersonId());

            cache.AddPerson(1, "a", new DPerson { Id = 5 });
            Assert.Equal(-1, cache.GetFirstAdminId());
            Assert.Equal(5, cache.GetFirstPersonId());

            cache.AddPerson(2, "b", new DPerson { Id = 6, IsAdmin = true });
            cache.AddPerson(3, "c", new DPerson { Id = 7, IsAdmin = true });
            Assert.Equal(6, cache.GetFirstAdminId());
        }

        [Fact]
        public void UnitsKeepTheFirstOfAnOldIdAndGiveNullForAnUnknownOne()
        {
            var cache = new OrganozationUnitsCache();
            var position = new DOrganisationUnit { Id = 3, Kind = OrgUnitKind.Position };
            cache.AddOrganizationUnit(102, position);
            // The repeated old id 102 keeps the first unit, and an unknown id gives null.
            cache.AddOrganizationUnit(102, new DOrganisationUnit { Id = 4 });
            cache.AddOrganizationUnit(101, new DOrganisationUnit { Id = 2 });

            Assert.Same(position, cache.GetOrganizationUnit(102));
            Assert.Null(cache.GetOrganizationUnit(999));
            Assert.Equal(102, cache.GetOrganizationUnitOldId(position));
            // The answer is 102 although 101 was added after it.
            Assert.Equal(102, cache.GetLastOrganizationUnitOldId());
        }

        [Fact]
        public void APositionOfTwoPeopleIsSplitEvenWithoutACachedParent()
        {
            var cache = new OrganozationUnitsCache();
            var position = new DOrganisationUnit { Id = 5, Kind = OrgUnitKind.Position, Title = "Инженер" };
            cache.AddOrganizationUnit(102, position);
            cache.AddPerson(1, "ivanov", new DPerson { Id = 1, Positions = { 5 } });
            cache.AddPerson(2, "petrov", new DPerson { Id = 2, Positions = { 5 } });
            // The exporter gets its own import server and the cache under test; the arguments left
            // null are not used by CreateNewPositions.
            var exporter = new OrganizationUnitsExporter(new AppProviderWrapper(new VaultAppProvider(new Vault(), 0)), TestServer.Connect(out _),
                new PluginDataSetExporter(new RecordingListener()), cache, null, null);

            // The method is private, so it is called by reflection; no parent unit of the position
            // is in the cache.
            typeof(OrganizationUnitsExporter).GetMethod("CreateNewPositions", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(exporter, null);

            // The copy is found under old id 103, one above the largest old id 102. The first
            // person keeps the original position, while the copy takes petrov and the title, and
            // petrov's positions are replaced by the copy's id.
            var copy = cache.GetOrganizationUnit(103);
            Assert.Equal(new[] { 1, 2 }, new[] { position.Person, copy.Person });
            Assert.Equal("Инженер", copy.Title);
            Assert.Equal(new[] { copy.Id }, cache.GetPerson("petrov").Positions);
        }
    }
}
