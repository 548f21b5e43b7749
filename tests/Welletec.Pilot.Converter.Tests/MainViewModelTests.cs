/*
 * Exercises MainViewModel over an empty vault, with a password holder that gives an empty
 * SecureString and a dialog service that records every exception it is asked to show. The tests
 * cover when Connect may run, when the password is hidden, the status after a failed connection,
 * how errors are split between those that are listed and those that cancel the export, and the
 * progress percentage. The private connection handler and the private _exporter field are reached
 * by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using Welletec.AppPlugin;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Controls;
using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class MainViewModelTests
    {
        private class PasswordHolder : IPasswordHolder
        {
            public SecureString Password { get; set; } = new SecureString();
        }

        /// <summary>
        /// The folder picker always answers false; the tests look only at ShowException calls.
        /// </summary>
        private class Dialogs : IDialogService
        {
            public List<Exception> Shown { get; } = new List<Exception>();

            public bool? ShowServerFolderPickerDialog(IRemoteFileSystem fileSystem, string rootLabel, string title, bool showNetworkFolders, ref string path) => false;

            public void ShowException(Exception exception) => Shown.Add(exception);
        }

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so Shown starts empty every
        /// time.
        /// </summary>
        private readonly Dialogs _dialogs = new Dialogs();

        private MainViewModel NewViewModel()
        {
            return new MainViewModel(new AppProviderWrapper(new VaultAppProvider(new Vault(), 0)), new PasswordHolder(), _dialogs);
        }

        /// <summary>
        /// The command needs both a non-empty user and a URL the validator accepts; a URL with a
        /// path fails just as an empty one does.
        /// </summary>
        [Theory]
        [InlineData("http://server:5545", "admin", true)]
        [InlineData("http://server:5545", "", false)]
        [InlineData("", "admin", false)]
        [InlineData("http://server:5545/path", "admin", false)]
        public void ConnectCommandNeedsUserAndValidUrl(string url, string user, bool canExecute)
        {
            var viewModel = NewViewModel();
            viewModel.ServerUrl = url;
            viewModel.AdminUserName = user;

            Assert.Equal(canExecute, viewModel.ConnectCommand.CanExecute(null));
        }

        [Fact]
        public void PasswordIsHiddenOnlyForTheCurrentWindowsAccount()
        {
            var viewModel = NewViewModel();
            // The account name is upper-cased to show that the match with the current Windows
            // account ignores case.
            viewModel.AdminUserName = WindowsIdentity.GetCurrent().Name.ToUpperInvariant();
            Assert.False(viewModel.IsPasswordVisible);

            viewModel.AdminUserName = "admin-of-another-name";
            Assert.True(viewModel.IsPasswordVisible);
        }

        [Fact]
        public void FailedConnectShowsWhy()
        {
            var viewModel = NewViewModel();
            var handler = typeof(MainViewModel).GetMethod("OnConnectionStateChange", BindingFlags.NonPublic | BindingFlags.Instance);

            // A Disconnected state that carries an exception puts that exception's message into
            // the status and leaves the settings disabled.
            handler.Invoke(viewModel, new object[] { null, new ConnectionStateEventArgs(ConnectionState.Disconnected, new UnauthorizedAccessException("Неверный пароль")) });

            Assert.Equal("Неверный пароль", viewModel.ConnectionStatus);
            Assert.False(viewModel.IsSettingsEnabled);
        }

        [Fact]
        public void ConverterExceptionIsListedAndTheExportGoesOn()
        {
            var viewModel = NewViewModel();
            var exporter = SetExporter(viewModel);

            // For a ConverterException that has an inner exception, the inner message is listed;
            // without one, the exception's own message is listed.
            viewModel.HandleError(new ConverterException("Не найдено вложение", new InvalidOperationException("Вложение 7 удалено")));
            viewModel.HandleError(new ConverterException("Нет SID"));

            Assert.False(exporter.Cancelled);
            Assert.Empty(_dialogs.Shown);
            // Every listed message ends with a new line, so splitting the text leaves an empty
            // last part.
            Assert.Equal(new[] { "Вложение 7 удалено", "Нет SID", "" }, viewModel.ConvertationErrors.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        [Fact]
        public void OtherExceptionCancelsTheExportBeforeItsFilesExist()
        {
            var viewModel = NewViewModel();
            var exporter = SetExporter(viewModel);
            // The flag is set first so the test can see HandleError clear it.
            viewModel.InConvertProcess = true;

            var error = new InvalidOperationException("Импорт не начат");
            viewModel.HandleError(error);

            Assert.True(exporter.Cancelled);
            Assert.False(viewModel.InConvertProcess);
            Assert.Same(error, Assert.Single(_dialogs.Shown));
            // Other exceptions are listed too, then the export is cancelled and the same exception
            // object is shown in a dialog.
            Assert.StartsWith("Импорт не начат" + Environment.NewLine, viewModel.ConvertationErrors);
        }

        /// <summary>
        /// The percent is done against all: 250 of 1000 gives 25, and 1 of 3 gives 33. Zero of zero
        /// gives 100 rather than dividing by zero.
        /// </summary>
        [Theory]
        [InlineData(1000, 250, 25)]
        [InlineData(3, 1, 33)]
        [InlineData(0, 0, 100)]
        public void ProgressIsAPercentage(int all, int done, int percent)
        {
            var viewModel = NewViewModel();
            viewModel.ProgressUpdated(all, done, "Экспорт объектов");

            Assert.Equal(percent, viewModel.ProgressValue);
            Assert.Equal("Экспорт объектов", viewModel.ImportInfo);
        }

        /// <summary>
        /// The Exporter gets the view model for its two listener arguments and is then put into
        /// _exporter, so HandleError has an export it can cancel.
        /// </summary>
        private Exporter SetExporter(MainViewModel viewModel)
        {
            var exporter = new Exporter(new AppProviderWrapper(new VaultAppProvider(new Vault(), 0)), TestServer.Connect(out _), new ExportSettings(),
                viewModel, log4net.LogManager.GetLogger("InfoLogger"), viewModel);
            typeof(MainViewModel).GetField("_exporter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, exporter);
            return exporter;
        }
    }
}
