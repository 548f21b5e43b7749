using Welletec.Pilot.Converter.Cache;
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
            Assert.True(cache.AddPerson(11, "DOMAIN\\ivanov", new DPerson { Id = 1, Login = "DOMAIN_ivanov" }));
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
            cache.AddOrganizationUnit(102, new DOrganisationUnit { Id = 4 });
            cache.AddOrganizationUnit(101, new DOrganisationUnit { Id = 2 });

            Assert.Same(position, cache.GetOrganizationUnit(102));
            Assert.Null(cache.GetOrganizationUnit(999));
            Assert.Equal(102, cache.GetOrganizationUnitOldId(position));
            Assert.Equal(102, cache.GetLastOrganizationUnitOldId());
        }
    }
}
