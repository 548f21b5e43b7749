/*
 * Keeps the mapping between old database ids and new objects for people and units. People are held
 * as (old id, login as read, person) entries and are found by login, new id or object. Units are
 * kept in a dictionary keyed by old id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Converter.Cache
{
    internal class OrganozationUnitsCache
    {
        private readonly List<Tuple<int, string, DPerson>> _people = new List<Tuple<int, string, DPerson>>();
        private readonly Dictionary<int, DOrganisationUnit> _orgUnits = new Dictionary<int, DOrganisationUnit>();


        /// <summary>
        /// Rejects a second entry with the same old id and returns false. Logins are not checked
        /// here.
        /// </summary>
        public bool AddPerson(int oldId, string login, DPerson person)
        {
            if (_people.Exists(t => t.Item1 == oldId))
                return false;

            _people.Add(new Tuple<int, string, DPerson>(oldId, login, person));
            return true;
        }

        public DPerson GetPerson(string login)
        {
            // SingleOrDefault throws InvalidOperationException if two entries share a login. The
            // user pass avoids this by looking the login up before adding.
            var value = _people.SingleOrDefault(p => p.Item2 == login);
            if (value == null)
                return null;
            return value.Item3;
        }

        public DPerson GetPerson(int newId)
        {
            var value = _people.SingleOrDefault(p => p.Item3.Id == newId);
            if (value == null)
                return null;
            return value.Item3;
        }

        public IEnumerable<DPerson> GetPeople()
        {
            return _people.Select(t => t.Item3);
        }

        public int GetPersonNewId(string login)
        {
            var value = _people.SingleOrDefault(p => p.Item2 == login);
            if (value == null)
                return -1;
            return value.Item3.Id;
        }

        public int GetPersonOldId(DPerson person)
        {
            var value = _people.SingleOrDefault(p => p.Item3 == person);
            if (value == null)
                return -1;

            return value.Item1;
        }

        /// <summary>
        /// A repeated old id is ignored silently, keeping the first unit.
        /// </summary>
        public void AddOrganizationUnit(int oldId, DOrganisationUnit unit)
        {
            if (_orgUnits.ContainsKey(oldId))
                return;

            _orgUnits.Add(oldId, unit);
        }

        public DOrganisationUnit GetOrganizationUnit(int id)
        {
            // A missing id yields the default pair, so the result is null.
            return _orgUnits.SingleOrDefault(p => p.Key == id).Value;
        }

        public int GetOrganizationUnitOldId(DOrganisationUnit value)
        {
            // Compares by reference. An unknown unit gives old id 0.
            return _orgUnits.SingleOrDefault(p => p.Value == value).Key;
        }

        public IEnumerable<DOrganisationUnit> GetOrganizationUnits()
        {
            return _orgUnits.Values;
        }

        public int GetLastOrganizationUnitOldId()
        {
            // Max throws on an empty cache. Otherwise it is the base for inventing old ids for
            // split positions.
            return _orgUnits.Keys.Max();
        }

        public int GetFirstAdminId()
        {
            // The first admin in insertion order wins. Returns -1 when no person is an admin.
            var p = _people.FirstOrDefault(x => x.Item3.IsAdmin);
            if(p != null && p.Item3 != null)
                return p.Item3.Id;
            return -1;
        }

        public int GetFirstPersonId()
        {
            if (_people.Count > 0)
                return _people.First().Item3.Id;

            return -1;
        }
    }
}
