/*
 * The converter's IAppProvider over the provider the host hands to the plug-in.
 */
using Welletec.AppPlugin;

namespace Welletec.Pilot.Converter
{
    /// <summary>
    /// Each member passes straight through to the wrapped host provider when it is called, and
    /// nothing is kept here, so the converter always sees whatever the host returns at that moment.
    /// </summary>
    internal class AppProviderWrapper : IAppProvider
    {
        private readonly IPluginAppProvider _pluginAppProvider;

        public AppProviderWrapper(IPluginAppProvider pluginAppProvider)
        {
            _pluginAppProvider = pluginAppProvider;
        }

        public IAppMain AppMain => _pluginAppProvider.AppMain;

        public IAppWorkFlow AppWorkFlow => _pluginAppProvider.AppWorkFlow;

        public IAppCache AppCache => _pluginAppProvider.AppCache;

        public int GetAppHandle()
        {
            return _pluginAppProvider.GetAppHandle();
        }
    }
}
