/*
 * Builds the new server's organisation structure from the old database in fixed passes. Users are
 * read first, then role-tree rows filtered by _TYPE become organizations (3), departments (2) and
 * positions (1), and an unfiltered pass links children to parents and people to positions. All
 * passes share the OrganozationUnitsCache, which maps old ids to new objects, and the running
 * counters that hand out new ids. Positions held by several people are then split so each holds
 * one person. Finally the root, every cached unit and every person are uploaded, and old and new
 * ids are logged.
 */
namespace Welletec.Pilot.Converter.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.DirectoryServices.AccountManagement;
    using System.Linq;
    using System.Security.Principal;
    using log4net;
    using AppPlugin;
    using Cache;
    using Core;
    using DataClasses;
    using Server.Api.Contracts;
    using Common;

    internal class OrganizationUnitsExporter
    {
        private readonly IAppProvider _appProvider;
        private readonly IImportApi _pilotApi;
        private readonly PluginDataSetExporter _dataSetExporter;
        private readonly OrganozationUnitsCache _cache;
        private readonly IExceptionListener _exceptionListener;
		private readonly ILog _logger;
        /// <summary>
        /// Synthetic top node with id 0. Only units from the organizations pass become its direct
        /// children, and it is uploaded before every other unit.
        /// </summary>
        private readonly DOrganisationUnit _root;

        /// <summary>
        /// Old id of the organization row named EveryOne. Person rows whose parent has this id get
        /// no position.
        /// </summary>
        private int _everyOneId;
        /// <summary>
        /// Next new person id. It advances only when the cache accepts a person, so accepted people
        /// get 1, 2, 3 without gaps.
        /// </summary>
        private int _personCount = 1;
        /// <summary>
        /// Next new unit id, starting at 1 because 0 is the root's. It runs across all passes in
        /// order, so three organizations get 1–3 and the first department gets 4.
        /// </summary>
        private int _orgUnitsCount = 1;

        private const string EVERY_ONE = "EveryOne";

        public OrganizationUnitsExporter(IAppProvider appProvider, IImportApi pilotApi, PluginDataSetExporter dataSetExporter, OrganozationUnitsCache cache, IExceptionListener exceptionListener, ILog logger)
        {
            // The first four dependencies are required, and a null one fails construction.
            if (appProvider == null)
                throw new ArgumentNullException(nameof(appProvider));
            if (pilotApi == null)
                throw new ArgumentNullException(nameof(pilotApi));
            if (dataSetExporter == null)
                throw new ArgumentNullException(nameof(dataSetExporter));
            if (cache == null)
                throw new ArgumentNullException(nameof(cache));

            _appProvider = appProvider;
            _pilotApi = pilotApi;
            _dataSetExporter = dataSetExporter;
            _cache = cache;
            _exceptionListener = exceptionListener;
			_logger = logger;
            _root = new DOrganisationUnit { Id = 0, Title = "root" };
        }

        public void ExportOrganizationUnits()
        {
            // Users go into the cache first because the later unfiltered link pass looks people up
            // by the login stored there.
            var ds = _appProvider.AppMain.GetInfoAboutCurrentBase(51);
            _dataSetExporter.ExportDs(ds, ExportUsers, "Экспорт пользователей");
            
            ds = _appProvider.AppWorkFlow.GetRoleTree(1);
            ds.Filter = "_TYPE=3";
            ds.Filtered = true;

            // Stays 0 if no organization is named EveryOne.
            _everyOneId= 0;
            _dataSetExporter.ExportDs(ds, GetOrganizations, "Экспорт организационной структуры");
            ds.Filter = "_TYPE=2";
            ds.Filtered = true;
            _dataSetExporter.ExportDs(ds, GetDepartments, "Экспорт организационной структуры");
            
            ds.Filter = "_TYPE=1";
            ds.Filtered = true;
            _dataSetExporter.ExportDs(ds, GetPositions, "Экспорт организационной структуры");
            // The unfiltered pass sees every row type again and relies on all units from the three
            // filtered passes already being cached.
            ds.Filtered = false;
            _dataSetExporter.ExportDs(ds, AddDepartmentsLinks, "Экспорт организационной структуры");

            // Must follow the link pass, since it reads the positions given to people and the
            // parent links set there.
            CreateNewPositions();

            Export();
        }

        private void GetPositions(IPluginDataSet ds, params object[] param)
        {
            if (ds.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
                return;

            var position = new DOrganisationUnit
            {
                Id = _orgUnitsCount,
                Title = ds.AsString("_NAME"),
                Kind = OrgUnitKind.Position
            };
            // If the cache already holds this old id it keeps the earlier unit, but the counter
            // still advances, leaving a gap in new ids.
            _cache.AddOrganizationUnit(ds.AsInteger("_ID"), position);
            _orgUnitsCount++;
            
        }

        private void GetDepartments(IPluginDataSet ds, params object[] param)
        {
            if (ds.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
                return;

            var department = new DOrganisationUnit
            {
                Id = _orgUnitsCount,
                Title = ds.AsString("_NAME"),
                Kind = OrgUnitKind.Department
            };
            _orgUnitsCount++;
            _cache.AddOrganizationUnit(ds.AsInteger("_ID"), department);
        }

        private void ExportUsers(IPluginDataSet src, params object[] param)
        {
            var displayName = src.AsString("_FULLUSERNAME");
            var login = src.AsString("_USERNAME");
	        var userName = login;
            string sid = string.Empty;
			var isAdmin = src.AsInteger("_IS_ADMIN") == 1;
            // A login already cached is skipped before any directory lookup.
            if (_cache.GetPerson(login) != null)
                return;
            if (login.Contains("\\"))
            {
                sid = GetSid(login);
                if (string.IsNullOrEmpty(sid))
                    login = login.Replace("\\", "_");
            }
           
            var person = new DPerson
            {
                DisplayName = displayName,
                Login = login,
                Id = _personCount,
                Sid = sid,
                IsAdmin = isAdmin
            };
            // The cache refuses a second person with the same old user id. The counter then does
            // not advance, so the next accepted person takes this number.
            if (!_cache.AddPerson(src.AsInteger("_ID_USER"), userName, person))
                return;

            _personCount++;

        }

        private string GetSidByNtAccount(string domain, string name)
        {
            try
            {
                return new NTAccount(domain, name).Translate(typeof(SecurityIdentifier)).ToString();
            }
            catch (Exception)
            {
                string error = string.Format("Неудалось получить SID для пользователя {0}", domain + "\\" + name);
                _exceptionListener.HandleError(new ConverterException(error));
               
                return string.Empty;
            }
           
        }

        /// <summary>
        /// Looks the account up in the current machine's domain. A missing account or any exception
        /// is reported to the listener and yields an empty string, which the caller treats as
        /// failure.
        /// </summary>
        private string GetSid(string username)
        {
            try
            {
                using (var context = new PrincipalContext(ContextType.Domain))
                using (var principal = UserPrincipal.FindByIdentity(context, username))
                    if (principal != null)
                        return principal.Sid.Value;

                string error = string.Format("Неудалось получить SID для пользователя {0}", username);
                _exceptionListener.HandleError(new ConverterException(error));

                return string.Empty;
            }
            catch (Exception e)
            {
               _exceptionListener.HandleError(new ConverterException(e));
               return string.Empty;
            }
           
        }

		/// <summary>
		/// Unlike the other passes, this one keeps the EveryOne row: it becomes a unit under the
		/// root, and its old id is also remembered for the link pass.
		/// </summary>
		void GetOrganizations(IPluginDataSet src, params object[] param)
        {
            if (src.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
            {
                _everyOneId = src.AsInteger("_ID");
            }
            
            var organization = new DOrganisationUnit
            {
                Id = _orgUnitsCount,
                Title = src.AsString("_NAME"),
                Kind = OrgUnitKind.Department
            };
            _root.Children.Add(organization.Id);
            _cache.AddOrganizationUnit(src.AsInteger("_ID"), organization);
            _orgUnitsCount++;
        }
        
        /// <summary>
        /// Organization rows are skipped because they already hang from the root. For department
        /// and position rows, the new id is added to the parent unit's Children when both units are
        /// cached. A row with either side missing is dropped.
        /// </summary>
        void AddDepartmentsLinks(IPluginDataSet src, params object[] param)
        {
            if (src.AsInteger("_TYPE") == 3)
                return;

            if (src.AsString("_NAME").Equals(EVERY_ONE, StringComparison.OrdinalIgnoreCase))
                return;
            
            if (src.AsInteger("_TYPE") == 1)
            {
                var parent = _cache.GetOrganizationUnit(src.AsInteger("_PARENT"));
                var position = _cache.GetOrganizationUnit(src.AsInteger("_ID"));
                if (parent != null && position != null)
                    parent.Children.Add(position.Id);
            }
            if (src.AsInteger("_TYPE") == 2)
            {
                var parent = _cache.GetOrganizationUnit(src.AsInteger("_PARENT"));
                var department = _cache.GetOrganizationUnit(src.AsInteger("_ID"));
                if (parent != null && department != null)
                    parent.Children.Add(department.Id);
            }
            // Rows with _TYPE 0 are treated as people whose _PARENT is a position. The person is
            // found by _NAME against the login key from the user pass. Only the first matching row
            // gives a position, so each person ends with at most one.
            if (src.AsInteger("_TYPE") == 0)
            {
                var position = src.AsInteger("_PARENT");

                if(position == _everyOneId)
                    return;

                var parent = _cache.GetOrganizationUnit(position);
                var person = _cache.GetPerson(src.AsString("_NAME"));
                if (parent != null && person != null && !person.Positions.Any())
                    person.Positions.Add(parent.Id);
            }
        }

        /// <summary>
        /// Splits positions held by several people. The first person keeps the original unit, and
        /// each further one gets a copy with the same title under the same parent. If position 7 is
        /// held by A, B and C and the counter is at 40, A stays on 7, B moves to new unit 40 and C
        /// to 41.
        /// </summary>
        void CreateNewPositions()
        {
            var people = _cache.GetPeople().ToList();
            var positions = _cache.GetOrganizationUnits().Where(p => p.Kind == OrgUnitKind.Position).ToList();
            var newPositions = new List<DOrganisationUnit>();
            foreach (var position in positions)
            {
                var persons = people.Where(x => x.Positions.Contains(position.Id)).ToList();
                if (persons.Count > 0)
                {
                    position.Person = persons[0].Id;
                    for (int i = 1; i < persons.Count; ++i)
                    {
                        var person = persons[i];
                        var newUnit = new DOrganisationUnit
                        {
                            Id = _orgUnitsCount,
                            Kind = OrgUnitKind.Position,
                            Title = position.Title,
                            Person = person.Id
                        };
                        person.Positions.RemoveAll(m => m == position.Id);
                        person.Positions.Add(newUnit.Id);
                        FindParent(position)?.Children.Add(newUnit.Id);
                        newPositions.Add(newUnit);
                        _orgUnitsCount++;
                    }
                }
            }

            // Each new unit gets an invented old id one above the current maximum. Because each
            // added key raises the maximum, a largest id of 120 gives 121, then 122.
            foreach (var newPosition in newPositions)
            {
                _cache.AddOrganizationUnit(_cache.GetLastOrganizationUnitOldId() + 1, newPosition);
            }
        }

        /// <summary>
        /// Returns the first cached unit whose Children contain the given id, or null. The root is
        /// not in the cache, so organizations find no parent here.
        /// </summary>
        DOrganisationUnit FindParent(DOrganisationUnit organisationUnit)
        {
            foreach (var unit in _cache.GetOrganizationUnits())
            {
                if (unit.Children.Contains(organisationUnit.Id))
                    return unit;
            } 
            return null;
        }

        /// <summary>
        /// Units are uploaded before people, and the root before its children. The lookup handed to
        /// OrgUnitProvider is keyed by new id and includes the root. Every id in a person's
        /// Positions must be in it, or the indexer throws KeyNotFoundException.
        /// </summary>
        void Export()
        {
            _logger.AddHeader("Departments");
            _pilotApi.CreateOrganisationUnit(_root);
            foreach (var unit in _cache.GetOrganizationUnits())
            {
                _pilotApi.CreateOrganisationUnit(unit);
                _logger.InfoFormat("[{0}]-[{1}]", _cache.GetOrganizationUnitOldId(unit), unit.Id);
            }

            var people = new ReadOnlyDictionary<int, INPerson>(_cache.GetPeople().ToDictionary(x => x.Id, x => (INPerson) x));
            Dictionary<int, INOrganisationUnit> orgUnits = new Dictionary<int, INOrganisationUnit>();
            orgUnits[_root.Id] = _root;
            foreach (var unit in _cache.GetOrganizationUnits())
            {
                orgUnits[unit.Id] = unit;
            }
            var service = new OrgUnitProvider(() => people, () => orgUnits);
            _logger.AddHeader("People");
			foreach (var person in _cache.GetPeople())
            {
                foreach (var position in person.Positions)
                {
                    service.OnPositionAdded(person, orgUnits[position]);
                }
				_pilotApi.UpsertPerson(person);
				_logger.InfoFormat("[{0}]-[{1}]", _cache.GetPersonOldId(person), person.Id);
			}
        }
    }
}
