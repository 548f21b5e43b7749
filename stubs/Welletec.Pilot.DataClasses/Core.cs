/*
 * Stand-in for the maker's Welletec.Pilot.Core, which no registry serves: the person and unit
 * views the organisation-structure service works on, and OrgUnitProvider, which keeps a person's
 * positions and a position's holder in step when a position is given to a person.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Core
{
    public interface INPerson
    {
        int Id { get; }
        List<int> Positions { get; }
    }

    public interface INOrganisationUnit
    {
        int Id { get; }
        int Person { get; set; }
        List<int> Children { get; }
    }

    public class OrgUnitProvider
    {
        private readonly Func<IReadOnlyDictionary<int, INPerson>> _people;
        private readonly Func<IReadOnlyDictionary<int, INOrganisationUnit>> _units;

        public OrgUnitProvider(Func<IReadOnlyDictionary<int, INPerson>> people, Func<IReadOnlyDictionary<int, INOrganisationUnit>> units)
        {
            _people = people;
            _units = units;
        }

        /// <summary>
        /// Makes the person the holder of the position; both must be known to the provider.
        /// </summary>
        public void OnPositionAdded(INPerson person, INOrganisationUnit position)
        {
            if (!_people().ContainsKey(person.Id))
                throw new ArgumentException($"Unknown person {person.Id}");
            if (!_units().ContainsKey(position.Id))
                throw new ArgumentException($"Unknown organisation unit {position.Id}");

            position.Person = person.Id;
            if (!person.Positions.Contains(position.Id))
                person.Positions.Add(position.Id);
        }
    }
}
