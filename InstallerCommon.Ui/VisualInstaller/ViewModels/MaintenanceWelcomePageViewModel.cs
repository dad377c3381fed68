using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The maintenance page: repair, uninstall or launch.
    /// </summary>
    public class MaintenanceWelcomePageViewModel : PageViewModelBase
    {
        public MaintenanceWelcomePageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
        }

        /// <summary>
        /// False when Burn was started to uninstall: there is nothing to choose.
        /// </summary>
        public bool IsPageVisible
        {
            get { return MainWindowViewModel.StatusInfo.BurnAction != LaunchAction.Uninstall; }
        }
    }
}
