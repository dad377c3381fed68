using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon.Ui.Enums;
using RenneVik.Ui.ViewModels;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace RenneVik.Ui
{
    /// <summary>
    /// Interaction logic for MaintenanceWelcomePage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class MaintenanceWelcomePage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "MaintenanceWelcome"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "WelcomePageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private MaintenanceWelcomePageViewModel model;

        public MaintenanceWelcomePage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            // A new view model is made on every call, replacing any earlier one.
            model = new MaintenancePageViewModel(mainViewModel);
            
            DataContext = model;

        }
        public bool OnSilentInstall()
        {
            return model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return model.OnPassiveMode();
        }

        /// <summary>
        /// The return value is the view model's visibility flag, so this page can be skipped.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
            if (main != null) main.GoToState("Maintenance", false);
            MainWindow.NavigatedFrom = InstallatorPage.MaintenanceWelcome;

            // When the page is hidden during uninstall, no one can press a button here. The
            // product's service is stopped first, and only then is the uninstall planned, so the
            // service is no longer running once removal starts.
            if (!model.IsPageVisible && model.MainWindowViewModel.InstallationMode == InstallationMode.Uninstall)
            {
                model.Model.Logger.Log("MaintenanceWelcomePage: Trying to stop office suite service.");
                RunningDocumentsPageViewModel.StopTelreZoService(model.Model.Logger);

                model.MainWindowViewModel.PlanAction(LaunchAction.Uninstall);
            }
            // This is still false after the uninstall has been planned, so the hidden page stays
            // skipped.
            return model.IsPageVisible;
        }
    }
}
