/*
 * Stand-in for the host application's plug-in API (Welletec.AppPlugin), which no registry serves:
 * the provider the host hands to a plug-in, its AppMain, AppWorkFlow and AppCache calls, the data
 * sets they return, and the plug-in contract. Calls take and give what the converter's callers
 * use; the in-memory vault in Vault.cs answers them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welletec.AppPlugin
{
    /// <summary>
    /// What the host calls on a plug-in it loads.
    /// </summary>
    public interface IAppPlugin
    {
        void Execute(IPluginAppProvider appProvider);
    }

    public interface IPluginAppProvider
    {
        IAppMain AppMain { get; }
        IAppWorkFlow AppWorkFlow { get; }
        IAppCache AppCache { get; }
        int GetAppHandle();
    }

    public interface IAppProvider
    {
        IAppMain AppMain { get; }
        IAppWorkFlow AppWorkFlow { get; }
        IAppCache AppCache { get; }
        int GetAppHandle();
    }

    public interface IAppMain
    {
        IPluginDataSet GetProjectList2(int mode, int parentId);
        IPluginDataSet GetInfoAboutVersion(int mode, string typeName, string attrName, string value, int versionId, int infoKind);
        IPluginDataSet GetInfoAboutCurrentBase(int infoKind);
        IPluginDataSet GetLObjs(int mode, int versionId, bool withParents);
        IPluginDataSet GetLinkedObjects2(int mode, int versionId, string linkName, bool withFiles, bool recursive, bool withParents);
        void ClearTempUserDir();
    }

    public interface IAppWorkFlow
    {
        IPluginDataSet GetRoleTree(int mode);
        IPluginDataSet GetUserList();
        IPluginDataSet GetTaskListForUser(int userId, int listKind, int stateMask, int mode);
        IPluginDataSet GetAttachDocumentListIntoProcess(int routeId);
        IPluginDataSet GetCorrespondenceList(int routeId);
    }

    public interface IAppCache
    {
        bool IsDocument(int typeId);
    }

    public interface IPluginDataSet
    {
        int RecordCount { get; }
        int FieldCount { get; }
        bool Eof { get; }
        string Filter { get; set; }
        bool Filtered { get; set; }
        bool First();
        bool Next();
        int AsInteger(string fieldName);
        string AsString(string fieldName);
        DateTime AsDateTime(string fieldName);
    }

    public enum TBProcessKindExp
    {
        bpkUnknown,
        bpkTask,
        bpkTaskAgree,
        bpkTaskFamiliarization
    }

    /// <summary>
    /// A data set over rows of named fields, positioned on its first record. Filter takes
    /// "FIELD=value" and, while Filtered is set, keeps only the rows whose field has that value;
    /// setting either moves back to the first record.
    /// </summary>
    public class PluginDataSet : IPluginDataSet
    {
        private readonly string[] _fields;
        private readonly List<IDictionary<string, object>> _rows;
        private List<IDictionary<string, object>> _view;
        private string _filter;
        private bool _filtered;
        private int _position;

        public PluginDataSet(string[] fields, IEnumerable<IDictionary<string, object>> rows)
        {
            _fields = fields;
            _rows = rows.ToList();
            _view = _rows;
        }

        public static PluginDataSet Of<T>(IEnumerable<T> items, params (string Field, Func<T, object> Value)[] fields)
        {
            return new PluginDataSet(fields.Select(f => f.Field).ToArray(),
                items.Select(i => (IDictionary<string, object>)fields.ToDictionary(f => f.Field, f => f.Value(i))));
        }

        public int RecordCount => _view.Count;

        public int FieldCount => _fields.Length;

        public bool Eof => _position >= _view.Count;

        public string Filter
        {
            get => _filter;
            set { _filter = value; ApplyFilter(); }
        }

        public bool Filtered
        {
            get => _filtered;
            set { _filtered = value; ApplyFilter(); }
        }

        public bool First()
        {
            _position = 0;
            return !Eof;
        }

        public bool Next()
        {
            _position++;
            return !Eof;
        }

        public int AsInteger(string fieldName)
        {
            var value = Field(fieldName);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public string AsString(string fieldName)
        {
            return Convert.ToString(Field(fieldName), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public DateTime AsDateTime(string fieldName)
        {
            var value = Field(fieldName);
            return value == null ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        private object Field(string fieldName)
        {
            if (!_fields.Contains(fieldName))
                throw new ArgumentException($"Field '{fieldName}' not found");
            return Eof ? null : _view[_position][fieldName];
        }

        private void ApplyFilter()
        {
            _view = _rows;
            if (_filtered && !string.IsNullOrEmpty(_filter))
            {
                var parts = _filter.Split('=');
                var field = parts[0].Trim();
                var value = parts[1].Trim().Trim('\'');
                if (!_fields.Contains(field))
                    throw new ArgumentException($"Field '{field}' not found");
                _view = _rows.Where(r => Convert.ToString(r[field], CultureInfo.InvariantCulture) == value).ToList();
            }
            _position = 0;
        }
    }
}
