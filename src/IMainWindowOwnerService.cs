/*
 * Makes a window owned by the host application's main window.
 */
using System.Windows;

namespace Welletec.Pilot.Converter
{
    public interface IMainWindowOwnerService
    {
        void SetOwner(Window window);
    }
}
