/*
 * Stand-in for the maker's Welletec.Pilot.Theme assembly, which no registry serves: PureWindow is
 * the themed window that MainWindow.xaml derives from, here a plain WPF Window.
 */
using System.Windows;

namespace Welletec.Pilot.Theme.Controls
{
    public class PureWindow : Window
    {
    }
}
