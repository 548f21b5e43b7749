/*
 * Stand-in for the maker's Welletec.Pilot.Transport, which no registry serves: HttpPilotClient
 * reaches the server stand-in (ImportServer) started at its URL in the same process; with none
 * there, Connect throws TransportException.
 */
using System;
using System.Net;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Transport
{
    public class TransportException : Exception
    {
        public TransportException(string message) : base(message)
        {
        }

        public TransportException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class VersionMatchException : Exception
    {
        public VersionMatchException(string message) : base(message)
        {
        }
    }

    public class HttpPilotClient
    {
        private readonly string _connectionString;
        private ImportServer _server;

        public HttpPilotClient(string connectionString, IWebProxy proxy)
        {
            _connectionString = connectionString;
        }

        public void Connect(bool reconnect)
        {
            _server = ImportServer.Find(_connectionString);
            if (_server == null)
                throw new TransportException($"Не удалось подключиться к серверу {_connectionString}: сервер не отвечает");
        }

        public IImportApi GetImportApi()
        {
            if (_server == null)
                throw new TransportException("Нет соединения с сервером");
            return new ImportApi(_server);
        }

        public void Disconnect()
        {
            _server = null;
        }
    }
}
