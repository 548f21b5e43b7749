/*
 * Backs the converter window. It holds the connection inputs, export flags and target folders, and
 * exposes them as bindable properties and commands. Connecting builds a ConnectionManager from the
 * normalized URL, the user name and the holder's password, then reacts to its state events. On
 * success it keeps the server API and remote file system, lists the existing database names and
 * clears the target settings. Converting checks the new name against that list, packs the flags
 * into ExportSettings and runs an Exporter that reports back through ProgressUpdated and
 * HandleError on this same object. Because the connected flag and InConvertProcess decide what is
 * enabled, each change to them is followed by CanExecute and property notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security; 
using System.Security.Principal;
using System.Text;
using System.Windows.Input;
using Welletec.AppPlugin;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Converter.Files;
using Welletec.Pilot.Converter.Tools;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System.Windows.Threading;

namespace Welletec.Pilot.Converter
{
	/// <summary>
	/// Implements the progress and exception listener interfaces so the Exporter it creates can
	/// call back into it; the constructor call passes this object for both roles.
	/// </summary>
	public class MainViewModel : INotifyPropertyChanged, IProgressUpdateListener, IExceptionListener
	{
		/// <summary>
		/// Assigned only when the connection manager reports Connected; it supplies database names
		/// and is the export source.
		/// </summary>
		private IImportApi _pilotServerApi;
		/// <summary>
		/// Taken from the same connected manager; the server folder picker browses it.
		/// </summary>
		private IRemoteFileSystem _remoteFileSystem;
        /// <summary>
        /// Rebuilt on every connect command from the URL, user name and password current at that
        /// moment.
        /// </summary>
        private ConnectionManager _connectionManager;
		private readonly IAppProvider _appProvider;
		private readonly IPasswordHolder _passwordHolder;
		private readonly IDialogService _dialogService;
		/// <summary>
		/// Errors recorded by HandleError go to this named logger, while the info logger is handed
		/// to the Exporter.
		/// </summary>
		private readonly ILog _errorLogger = LogManager.GetLogger("ErrorLogger");
        private readonly ILog _logger = LogManager.GetLogger("InfoLogger");
        /// <summary>
        /// Accumulates error text across HandleError calls and is cleared only when a new
        /// connection starts.
        /// </summary>
        private readonly StringBuilder _errorsStringBuilder = new StringBuilder();
		/// <summary>
		/// Names of databases on the server, used for the comma-joined Bases text and for the
		/// duplicate-name check before export; a newly exported name is inserted at the front.
		/// </summary>
		private readonly IList<string> _bases = new List<string>();
		/// <summary>
		/// Kept after StartExport so the cancel command and fatal errors can set its Cancelled
		/// flag.
		/// </summary>
		private Exporter _exporter;

		private string _serverUrl;
		private string _adminUserName;
		private string _connectionStatus = "Нет соединения";
		private string _newDatabaseName = string.Empty;
		private string _dbCreateError = string.Empty;
		private string _basesStr = string.Empty;
		private string _convertationErrors = string.Empty;

		/// <summary>
		/// Percentage from 0 to 100 computed in ProgressUpdated, while _allOperations and _progress
		/// keep the raw counts.
		/// </summary>
		private int _progressValue;
		private bool _inConvertProcess;

		private int _allOperations;
		private bool _isConnected;
		private int _progress;
        private string _fileArchiveLocation;
        private string _databaseLocation;
        private readonly DelegateCommand _connectCommand;
		private readonly DelegateCommand _convertCommand;
		private readonly DelegateCommand _cancelCommand;
		private readonly DelegateCommand _browseDatabaseLocationCommand;
        private readonly DelegateCommand _browseFileArchiveLocationCommand;
        private readonly DelegateCommand _showLogCommand;
		private string _importInfo = string.Empty;
		private bool _convertFiles = true;
		private bool _reportExists;
		private bool _convertTasks = true;
		private bool _convertFileVersions = true;
		private bool _convertObjects = true;
		private bool _convertObjectsVersions = true;
		/// <summary>
		/// Read together with IsSettingsEnabled in its getter, so the files and annotations boxes
		/// are enabled only while both hold.
		/// </summary>
		private bool _isConvertFilesEnabled = true;
		private bool _isConvertAnnotations = true;
		private bool _convertAccessLevels = true;
		private bool _convertStates = true;

		public MainViewModel(IAppProvider appProvider, IPasswordHolder passwordHolder, IDialogService dialogService)
		{
			// Subscribes on the dispatcher of the constructing thread, so exceptions escaping that
			// thread's UI loop reach HandleError.
			System.Windows.Threading.Dispatcher.CurrentDispatcher.UnhandledException += OnUnhandledException;

			_appProvider = appProvider;
			_passwordHolder = passwordHolder;
			_dialogService = dialogService;
			// Connect and convert get CanExecute predicates; every setter that changes one of
			// their inputs calls RaiseCanExecuteChanged so the buttons re-evaluate.
			_connectCommand = new DelegateCommand(OnConnectCommand, CanConnectExecute);
			_convertCommand = new DelegateCommand(OnConvertCommand, CanConvertExecute);
			_cancelCommand = new DelegateCommand(OnCancelCommand);
			_browseDatabaseLocationCommand = new DelegateCommand(BrowseDatabaseLocation);
            _browseFileArchiveLocationCommand = new DelegateCommand(BrowseFileArchiveLocation);
			_showLogCommand = new DelegateCommand(ShowLogFolder);
		}

		public string ServerUrl
		{
			get => _serverUrl;
			set
			{
				_serverUrl = value;
				// The connect button's enabled state depends on the URL, so it is re-queried on
				// each keystroke.
				_connectCommand.RaiseCanExecuteChanged();
				NotifyOfPropertyChanged(() => ServerUrl);
			}
		}
		
		public string AdminUserName
		{
			get => _adminUserName;
			set
			{
				_adminUserName = value;
				_connectCommand.RaiseCanExecuteChanged();
				NotifyOfPropertyChanged(() => AdminUserName);
				// Password visibility depends on whether this name matches the current Windows
				// account, so it is re-announced with every change.
				NotifyOfPropertyChanged(() => IsPasswordVisible);
			}
		}

		public string ConnectionStatus
		{
			get => _connectionStatus;
			set
			{
				_connectionStatus = value;
				NotifyOfPropertyChanged(() => ConnectionStatus);
			}
		}

		public string NewDatabaseName
		{
			get => _newDatabaseName;
			set
			{
				_newDatabaseName = value;
				NotifyOfPropertyChanged(() => NewDatabaseName);
				_convertCommand.RaiseCanExecuteChanged();
			}
		}

		public string DbCreateError
		{
			get => _dbCreateError;
			set
			{
				_dbCreateError = value;
				NotifyOfPropertyChanged(() => DbCreateError);
			}
		}

		public string Bases
		{
			get => _basesStr;
			set
			{
				_basesStr = value;
				NotifyOfPropertyChanged(() => Bases);
			}
		}

		public string ConvertationErrors
		{
			get => _convertationErrors;
			set
			{
				_convertationErrors = value;
				NotifyOfPropertyChanged(() => ConvertationErrors);
			}
		}

		public int ProgressValue
		{
			get => _progressValue;
			set
			{
				_progressValue = value;
				NotifyOfPropertyChanged(() => ProgressValue);
			}
		}

		public int AllOperations
		{
			get => _allOperations;
			set
			{
				_allOperations = value;
				NotifyOfPropertyChanged(() => AllOperations);
			}
		}

		public int Progress
		{
			get => _progress;
			set
			{
				_progress = value;
				NotifyOfPropertyChanged(() => Progress);
			}
		}

		public bool InConvertProcess
		{
			get => _inConvertProcess;
			set
			{
				_inConvertProcess = value;
				NotifyOfPropertyChanged(() => InConvertProcess);
			}
		}

		public string ImportInfo
		{
			get => _importInfo;
			set
			{
				_importInfo = value;
				NotifyOfPropertyChanged(() => ImportInfo);
			}
		}

		public bool ConvertObjects
		{
			get => _convertObjects;
			set
			{
				_convertObjects = value;
				NotifyOfPropertyChanged(() => ConvertObjects);
			}
		}

		public bool IsConvertStates
		{
			get => _convertStates;
			set
			{
				_convertStates = value;
				NotifyOfPropertyChanged(() => IsConvertStates);
			}
		}

		public bool ConvertObjectVersions
		{
			get => _convertObjectsVersions;
			set
			{
				_convertObjectsVersions = value;
				NotifyOfPropertyChanged(() => ConvertObjectVersions);
			}
		}

		public bool ConvertAccessLevels
		{
			get => _convertAccessLevels;
			set
			{
				_convertAccessLevels = value;
				NotifyOfPropertyChanged(() => ConvertAccessLevels);
			}
		}

		public bool ConvertFiles
		{
			get => _convertFiles;
			set
			{
				_convertFiles = value;
				// Turning files off also turns annotations off, while turning files on leaves
				// annotations alone; IsConvertAnnotations(false) does not call back here, so the
				// setters never loop.
				if (!_convertFiles)
				{
					IsConvertAnnotations = value;
				}
				NotifyOfPropertyChanged(() => ConvertFiles);
			}
		}
		
		public bool ReportExists
		{
			get => _reportExists;
			set
			{
				_reportExists = value;
				NotifyOfPropertyChanged(() => ReportExists);
			}
		}

		public bool IsConvertFilesEnabled
		{
			// Only _isConvertFilesEnabled has its own field; the other half comes from
			// IsSettingsEnabled, which callers re-announce together with this property.
			get => _isConvertFilesEnabled && IsSettingsEnabled;
			set
			{
				_isConvertFilesEnabled = value;
				NotifyOfPropertyChanged(() => IsConvertFilesEnabled);
			}
		}

		public bool IsConvertAnnotations
		{
			get => _isConvertAnnotations;
			set
			{
				_isConvertAnnotations = value;
				// Turning annotations on forces files on; ConvertFiles(true) does not touch
				// annotations, so this cannot recurse.
				if (value)
				{
					ConvertFiles = true;
				}
				NotifyOfPropertyChanged(() => IsConvertAnnotations);
			}
		}

		public bool ConvertFileVersions
		{
			get => _convertFileVersions;
			set
			{
				_convertFileVersions = value;
				NotifyOfPropertyChanged(() => ConvertFileVersions);
			}
		}

		public bool ConvertTasks
		{
			get => _convertTasks;
			set
			{
				_convertTasks = value;
				NotifyOfPropertyChanged(() => ConvertTasks);
			}
		}

		public string DatabaseLocation
		{
			get => _databaseLocation;
			set
			{
				_databaseLocation = value;
				NotifyOfPropertyChanged(() => DatabaseLocation);
				_convertCommand.RaiseCanExecuteChanged();
			}
		}

		public string FileArchiveLocation
		{
			get => _fileArchiveLocation;
			set
			{
				_fileArchiveLocation = value;
				NotifyOfPropertyChanged(() => FileArchiveLocation);
				_convertCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// Computed from two fields, so it raises no event of its own; code that changes
		/// _isConnected or InConvertProcess notifies it explicitly.
		/// </summary>
		public bool IsSettingsEnabled => _isConnected && !_inConvertProcess;

        /// <summary>
        /// Compares the typed administrator name with the current Windows identity name, ignoring
        /// case; a match hides the password row.
        /// </summary>
        private bool IsDomainUser()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
			return windowsIdentity != null && AdminUserName != null &&
                   string.Equals(AdminUserName, windowsIdentity.Name, StringComparison.InvariantCultureIgnoreCase);
		}

		public bool IsPasswordVisible => !IsDomainUser();

		public ICommand ConnectCommand => _connectCommand;

		public ICommand CancelCommand => _cancelCommand;

		public ICommand ConvertCommand => _convertCommand;

		public ICommand BrowseDatabaseLocationCommand => _browseDatabaseLocationCommand;

        public ICommand BrowseFileArchiveLocationCommand => _browseFileArchiveLocationCommand;

        public ICommand ShowLogCommand => _showLogCommand;

		private void OnConnectCommand()
		{
			// Each attempt starts from an empty database list and error text, so names from a
			// previous server do not remain.
			_bases.Clear();
			_errorsStringBuilder.Clear();
			ConvertationErrors = string.Empty;
			Bases = string.Empty;

            
			// The typed address is normalized before use, and the secure password is turned into
			// plain text for the manager.
			var url = ConnectionStringValidator.NormalizeUri(_serverUrl);
			_connectionManager = new ConnectionManager(url, AdminUserName, _passwordHolder.Password.ConvertToUnsecureString());
			_connectionManager.ConnectionStateChange += OnConnectionStateChange;
			// Returns before connecting finishes; the outcome arrives through
			// OnConnectionStateChange.
			_connectionManager.StartConnectingAsync();
            // Turns the file and annotation options back on for the new session; setting
            // annotations true also sets ConvertFiles true.
            IsConvertFilesEnabled = true;
            IsConvertAnnotations = true;
        }

		private void OnConnectionStateChange(object sender, ConnectionStateEventArgs e)
		{
			switch (e.State)
			{
				case ConnectionState.Connecting:
					ConnectionStatus = "Подключение...";
					_isConnected = false;
					break;
				case ConnectionState.Disconnected:
				case ConnectionState.Error:
                    ConnectionStatus = e.Error.Message;
					_isConnected = false;
					break;
				case ConnectionState.Connected:
					ConnectionStatus = "Подключено";
					// The API and file system are captured before FillDatabasesList, which calls
					// the API, and _isConnected is set only after the list is filled.
					_pilotServerApi = _connectionManager.ServerApi;
                    _remoteFileSystem = _connectionManager.RemoteFileSystem;
					FillDatabasesList();
					_isConnected = true;
					break;
			}

			// Runs for every state because _isConnected may have changed either way, which flips
			// the settings groups and the convert command.
			NotifyOfPropertyChanged(() => IsSettingsEnabled);
			NotifyOfPropertyChanged(() => IsConvertFilesEnabled);
			_convertCommand.RaiseCanExecuteChanged();
		}

		private void FillDatabasesList()
		{
			foreach (var baseName in _pilotServerApi.GetDatabasesNames())
			{
				// Appends to the list cleared by OnConnectCommand; for example, names A and B give
				// Bases "A, B".
				_bases.Add(baseName);
			}

			Bases = string.Join(", ", _bases.ToArray());

			// Drops any name or folders chosen earlier, so each new connection starts with empty
			// target settings.
			ClearDatabaseSettings();
		}

		private bool CanConnectExecute()
		{
			// Needs a non-empty URL and user name and a URL accepted by the validator, and stays
			// off while an export runs.
			return !string.IsNullOrEmpty(ServerUrl) && !string.IsNullOrEmpty(AdminUserName) &&
				ConnectionStringValidator.IsValidUrl(ServerUrl) &&
                   !_inConvertProcess;
		}

		private void OnConvertCommand()
		{
			try
			{
				DbCreateError = string.Empty;
				// List.Contains uses ordinal, case-sensitive equality, so a name differing only in
				// case passes. On a duplicate it returns early, and the finally block still
				// restores the enabled state.
				if (_bases.Contains(_newDatabaseName))
				{
					DbCreateError = "База данных с таким именем уже существует. Введите другое имя базы данных.";
					return;
				}

				// Locks the settings and commands before the exporter starts, so they cannot
				// change mid-export.
				InConvertProcess = true;
				RaiseCanExecuteChanged();
				NotifyOfPropertyChanged(() => IsSettingsEnabled);
				NotifyOfPropertyChanged(() => IsConvertFilesEnabled);

				var exportSettings = new ExportSettings
				{
					IsExportObjects = _convertObjects,
					IsExportObjectVersions = _convertObjectsVersions,
					IsExportAccessLevels = _convertAccessLevels,
					IsExportTasks = _convertTasks,
					IsExportFiles = _convertFiles,
					IsExportFileVersions = _convertFileVersions,
					IsExportAnnotations = _isConvertAnnotations,
					IsConvertStates = IsConvertStates
				};

                // Passes this view model as both the progress listener and the exception listener.
                _exporter = new Exporter(_appProvider, _pilotServerApi, exportSettings, this, _logger, this);
                _exporter.StartExport(_newDatabaseName, _databaseLocation, _fileArchiveLocation);
                ReportExists = File.Exists(FileReportLogger.ReportPath);
				// Adds the exported name at the front once StartExport returns, so a repeat with
				// the same name is rejected by the check above.
				_bases.Insert(0, _newDatabaseName);

				Bases = string.Join(", ", _bases.ToArray());

				// Clearing the name leaves CanConvertExecute false until the user enters new
				// target settings.
				ClearDatabaseSettings();
			}
			finally
			{
				// Runs on the early return and on exceptions too, re-enabling the controls in
				// every case.
				InConvertProcess = false;
				RaiseCanExecuteChanged();
				NotifyOfPropertyChanged(() => IsSettingsEnabled);
				NotifyOfPropertyChanged(() => IsConvertFilesEnabled);
			}
		}

		private bool CanConvertExecute()
		{
			// All three target fields must be non-empty, the connection up and no export running.
			return _isConnected &&
				   !string.IsNullOrEmpty(NewDatabaseName) &&
                   !string.IsNullOrEmpty(DatabaseLocation) &&
                    !string.IsNullOrEmpty(FileArchiveLocation) &&
                   !_inConvertProcess;
		}

		private void RaiseCanExecuteChanged()
		{
			_convertCommand.RaiseCanExecuteChanged();
			_connectCommand.RaiseCanExecuteChanged();
		}


        private void BrowseDatabaseLocation()
        {
            // The database folder picker hides network locations, and the file archive picker
            // shows them.
            var path = GetRemoteFolderPath(false, DatabaseLocation);
            if (path != null)
            {
                DatabaseLocation = path;
            }
        }

        private void BrowseFileArchiveLocation()
        {
            var path = GetRemoteFolderPath(true, FileArchiveLocation);
            if (path != null)
            {
                FileArchiveLocation = path;
            }
		}

        private string GetRemoteFolderPath(bool showNetwork, string path)
        {
            var rootLabel = $"Обзор папок на {ServerUrl}";

            // Path goes in by ref as the starting folder and comes back as the selection; any
            // result other than true returns null, so callers keep their old value.
            if (_dialogService.ShowServerFolderPickerDialog(_remoteFileSystem, rootLabel, "Обзор папок", showNetwork, ref path) != true)
            {
                return null;
            }

            return path;
        }

		private void ClearDatabaseSettings()
        {
            // Each setter re-queries the convert command, so it ends disabled.
            NewDatabaseName = string.Empty;
            FileArchiveLocation = string.Empty;
            DatabaseLocation = string.Empty;
		}

		private void OnCancelCommand()
		{
			// Before any export has started there is nothing to cancel.
			if (_exporter == null)
			{
				return;
			}

            // Only raises a flag on the exporter.
            _exporter.Cancelled = true;
		}

		private void ShowLogFolder()
		{
			// Opens the folder through the shell, and only when the logging setup set a path that
			// exists.
			if (!string.IsNullOrEmpty(LoggerSetup.LogFolder) && Directory.Exists(LoggerSetup.LogFolder))
				System.Diagnostics.Process.Start(LoggerSetup.LogFolder);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Takes a lambda such as () =&gt; ServerUrl so the property name is checked at compile
		/// time.
		/// </summary>
		protected void NotifyOfPropertyChanged<T>(System.Linq.Expressions.Expression<Func<T>> propertyExpression)
		{
			PropertyExtensions.NotifyOfPropertyChanged(this, propertyExpression, PropertyChanged);
		}

		public bool HandleError(Exception ex)
		{
            // A ConverterException is recorded and logged without cancelling the exporter. The
            // inner exception's message is used when there is one, otherwise its own.
            if (ex is ConverterException)
            {
				if (ex.InnerException != null)
				{
					_errorsStringBuilder.AppendLine(ex.InnerException.Message);
                    _errorLogger.Error(ex);
                    _errorLogger.Debug(ex.Message + " InnerException:");
					_errorLogger.Error(ex.InnerException);
					ConvertationErrors = _errorsStringBuilder.ToString();
					return true;
				}
				_errorsStringBuilder.AppendLine(ex.Message);
                _errorLogger.Error(ex);
                ConvertationErrors = _errorsStringBuilder.ToString();
                return true;	
            }
            // Any other exception records its message and stack trace, cancels the exporter,
            // leaves convert mode and shows a dialog; every path returns true.
            _errorsStringBuilder.AppendLine(ex.Message);
			_errorsStringBuilder.AppendLine(ex.StackTrace);
			ConvertationErrors = _errorsStringBuilder.ToString();
			_errorLogger.Error(ex);
            if (_exporter != null)
            {
                _exporter.Cancelled = true;
            }
			InConvertProcess = false;
			RaiseCanExecuteChanged();
			NotifyOfPropertyChanged(() => IsSettingsEnabled);

            _dialogService.ShowException(ex);
            return true;
        }

		public void ProgressUpdated(int allOperations, int progress, string info)
		{
			// A zero total counts as complete, which also avoids dividing by zero.
			if (allOperations == 0)
			{
				ProgressValue = 100;
			}
			else
			{
				// Integer division truncates; for example, 250 of 1000 gives 25 and 1 of 3 gives
				// 33.
				ProgressValue = progress * 100 / allOperations;
			}

			ImportInfo = info;
			AllOperations = allOperations;
			Progress = progress;
		}

		private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// The return value is ignored because HandleError returns true on every path.
			HandleError(e.Exception);

			// отключение падения приложения для отловленных ошибок через логгер
			e.Handled = true;
		}
	}

	public static class PropertyExtensions
	{
		/// <summary>
		/// Notifies subscribers of a property change. if no event is set, nothing will happen
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="sender">The sender.</param>
		/// <param name="propertyExpression">The property expression.</param>
		/// <param name="eventHandler"></param>
		public static void NotifyOfPropertyChanged<T>(this INotifyPropertyChanged sender,
			System.Linq.Expressions.Expression<Func<T>> propertyExpression, PropertyChangedEventHandler eventHandler)
		{
			if (eventHandler == null) return;
			// The cast requires the lambda body to be a plain member access such as () => Name;
			// any other body throws InvalidCastException.
			var memberExpression = (System.Linq.Expressions.MemberExpression)propertyExpression.Body;
			eventHandler(sender, new PropertyChangedEventArgs(memberExpression.Member.Name));
		}
	}
}
