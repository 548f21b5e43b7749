/*
 * Makes a WPF window owned by the host application's main window by assigning the host's window
 * handle through WindowInteropHelper.
 */
using System;
using Welletec.AppPlugin;
using System.Windows;
using System.Windows.Interop;

namespace Welletec.Pilot.Converter
{
    class MainWindowOwnerService : IMainWindowOwnerService
    {
        private readonly IAppProvider _appProvider;

        public MainWindowOwnerService(IAppProvider appProvider)
        {
            _appProvider = appProvider;
        }

        public void SetOwner(Window window)
        {
            var hwnd = _appProvider.GetAppHandle();
            var helper = new WindowInteropHelper(window);
            helper.Owner = new IntPtr(hwnd);
        }
    }
}
