/*
 * Connects to the server on a background thread and reports progress through
 * ConnectionStateChange. Construction prepares the credentials and the HTTP client.
 * StartConnectingAsync then runs Connect, which connects, obtains the import API and authorizes as
 * root before publishing ServerApi and RemoteFileSystem. Every state change is raised on the
 * dispatcher of the thread that created the object, so it should be built on the UI thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Controls;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Converter
{
    public class ConnectionManager
    {
        private const string VERSION_ERROR_STRING = "Для конвертирования базы данных из ЛОЦМАН:ПГС в Pilot, используйте Pilot-Server версии 19.21.0.28918. " +
                                                    "Скачать дистрибутив можно по ссылке: https://downloads.example/release/Pilot-Server-setup_19.21.0.28918.zip.";
        private HttpPilotClient _serviceFactory;
        private readonly ConnectionCredentials _credentials;
        /// <summary>
        /// Captured at construction. Invoke below is synchronous, so the worker thread waits until
        /// the UI handlers have finished.
        /// </summary>
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private IImportApi _serverApi;
        private IRemoteFileSystem _remoteFileSystem;

        public ConnectionManager(string serverUrl, string userName, string password)
        {
            // The server address is lower-cased, and the password is kept as a secure string until
            // authorization.
            _credentials = ConnectionCredentials.GetConnectionCredentials(serverUrl.ToLower(), userName, password.ConvertToSecureString());
            _serviceFactory = new HttpPilotClient(_credentials.GetConnectionString(), _credentials.GetConnectionProxy());
        }

        public bool IsConnected { get; private set; }

        public IImportApi ServerApi => _serverApi;

        public IRemoteFileSystem RemoteFileSystem => _remoteFileSystem;

        public event EventHandler<ConnectionStateEventArgs> ConnectionStateChange;

        /// <summary>
        /// Returns at once; the result arrives only through ConnectionStateChange, first
        /// Connecting, then Connected or Disconnected.
        /// </summary>
        public void StartConnectingAsync()
        {
            var thread = new Thread(Connect) { Name = GetType().Name };
            thread.Start();
        }

        private void Connect()
        {
            OnConnecting();
            IImportApi serverProxy = null;
            try
            {
                _serviceFactory.Connect(true);
                serverProxy = _serviceFactory.GetImportApi();
                serverProxy.RootAuthorize(_credentials.Username, _credentials.Password.ConvertToUnsecureString().EncryptAes(), _credentials.UseWindowsAuth);
                // Assigned only after authorization succeeds, so a failed attempt doesn't replace
                // these with an unauthorized proxy.
                _serverApi = serverProxy;
                _remoteFileSystem = new RemoteFileSystem(_serverApi);
            }
            catch (TransportException ex)
            {
                // Disconnects only if a proxy was obtained; when Connect itself throws,
                // serverProxy is still null and the disconnect is skipped.
                if (serverProxy != null)
                    _serviceFactory.Disconnect();
                OnDisconnected(ex);
                return;
            }
            catch (ArgumentNullException ex)
            {
                if (serverProxy != null)
                    _serviceFactory.Disconnect();
                OnDisconnected(ex);
                return;
            }
            catch (VersionMatchException ex)
            {
                if (serverProxy != null)
                    _serviceFactory.Disconnect();
                // A version mismatch is reported as a TransportException that carries the
                // required-version message, with the original as its inner exception.
                var transportException = new TransportException(VERSION_ERROR_STRING, ex);
                OnDisconnected(transportException);
                return;
            }
            catch (Exception ex)
            {
                if (serverProxy != null)
                    _serviceFactory.Disconnect();
                OnDisconnected(ex);
                return;
            }
            OnConnected();
        }

        private void OnConnected()
        {
            // Set before the event is raised so that handlers already see the new state.
            IsConnected = true;
            var ev = new ConnectionStateEventArgs(ConnectionState.Connected, null);
            var handler = ConnectionStateChange;
            if (handler != null)
            {
                _dispatcher.Invoke((Action) (() => handler(this, ev)));
            }
        }

        /// <summary>
        /// Leaves IsConnected unchanged.
        /// </summary>
        private void OnConnecting()
        {
            var ev = new ConnectionStateEventArgs(ConnectionState.Connecting, null);
            var handler = ConnectionStateChange;
            if (handler != null)
            {
                _dispatcher.Invoke((Action)(() => handler(this, ev)));
            }
        }

        private void OnDisconnected(Exception ex)
        {
            IsConnected = false;
            var ev = new ConnectionStateEventArgs(ConnectionState.Disconnected, ex);
            var handler = ConnectionStateChange;
            if (handler != null)
            {
                _dispatcher.Invoke((Action)(() => handler(this, ev)));
            }
        }
    }
}
