/*
 * Window code-behind. Unity injects the view model into DataContext, and the window acts as the
 * password holder by handing out the password box's SecureString, which the XAML never binds.
 */
using System;
using System.Windows.Controls;
using System.Security;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Theme.Controls;
using Unity;

namespace Welletec.Pilot.Converter
{
    public sealed partial class MainWindow : PureWindow, IPasswordHolder
	{
		[Dependency]
		public MainViewModel ViewModel { set => DataContext = value; }

        public MainWindow (IMainWindowOwnerService ownerService)
        {
            InitializeComponent();
            ownerService.SetOwner(this);
        }

        public SecureString Password
		{
			get => passwordBox.SecurePassword;
			set { passwordBox.Password = value.ConvertToUnsecureString(); }
		}
	}
}
