/*
 * The short example: it does the host's part and no more. It fills a small vault, starts the
 * server stand-in and calls the plug-in's entry class, which opens the converter's window.
 * Usage: Example.exe [url] [server root folder] [root login] [root password]
 * (defaults: http://localhost:5545, a folder under the temp folder, admin, admin).
 */
using System;
using System.IO;
using Welletec.AppPlugin;
using Welletec.Pilot.Converter;
using Welletec.Pilot.Server.Api;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string Arg(int index, string fallback) => args.Length > index ? args[index] : fallback;
            var work = Path.Combine(Path.GetTempPath(), "ConverterExample");

            var vault = SampleVault.Create(Path.Combine(work, "Vault"));
            using (var server = new ImportServer(Arg(0, "http://localhost:5545"), Arg(1, Path.Combine(work, "Server")), Arg(2, "admin"), Arg(3, "admin")))
            {
                server.Start();
                Console.WriteLine($"Server at {server.Url}, databases in {server.RootFolder}");
                new ConverterPlugin().Execute(new VaultAppProvider(vault, 0));
            }
        }
    }
}
