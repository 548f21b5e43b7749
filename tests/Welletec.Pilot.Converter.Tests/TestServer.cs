using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.Converter.Tests
{
    /// <summary>
    /// Starts a server stand-in of its own and connects to it as the root user.
    /// </summary>
    internal static class TestServer
    {
        public static IImportApi Connect(out string rootFolder)
        {
            var url = "http://localhost/" + Guid.NewGuid().ToString("N");
            rootFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            new ImportServer(url, rootFolder, "admin", "admin").Start();
            var client = new HttpPilotClient(url, null);
            client.Connect(true);
            var api = client.GetImportApi();
            api.RootAuthorize("admin", "admin".EncryptAes(), false);
            return api;
        }
    }
}
