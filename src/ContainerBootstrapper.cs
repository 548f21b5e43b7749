/*
 * Builds the plugin's Unity container. It registers the wrapped host provider as an instance and
 * the main-window owner service and the dialog service as one per container, while the main view
 * model and window are created anew on each resolve; within one resolve the window is also the
 * view model's password holder.
 */
using Welletec.AppPlugin;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Controls;
using Unity;
using Unity.Lifetime;

namespace Welletec.Pilot.Converter
{
    internal static class ContainerBootstrapper
    {
        public static IUnityContainer BuildContainer(IPluginAppProvider pluginAppProvider)
        {
            var container = new UnityContainer();
            var appProvider = new AppProviderWrapper(pluginAppProvider);
            container.RegisterInstance<IAppProvider>(appProvider);

            container.RegisterType<IMainWindowOwnerService, MainWindowOwnerService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IDialogService, DialogService>(new ContainerControlledLifetimeManager());
            container.RegisterType<MainViewModel>(new TransientLifetimeManager());
            container.RegisterType<MainWindow>(new PerResolveLifetimeManager());
            container.RegisterType<IPasswordHolder, MainWindow>();

            return container;
        }
    }
}
