/*
 * The plug-in's entry class, which the host calls with its provider: it builds the container,
 * resolves the converter's window and shows it as a dialog.
 */
using Unity;
using Welletec.AppPlugin;

namespace Welletec.Pilot.Converter
{
    public class ConverterPlugin : IAppPlugin
    {
        public void Execute(IPluginAppProvider appProvider)
        {
            var container = ContainerBootstrapper.BuildContainer(appProvider);
            var window = container.Resolve<MainWindow>();
            window.ShowDialog();
        }
    }
}
