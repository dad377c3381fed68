using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon.Ui.Enums;
using RenneVik.Ui.ViewModels;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;

namespace RenneVik.Ui
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class ProgressPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "Progress"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "ProgressPageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private ProgressPageCustomViewModel model;

        public ProgressPage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new ProgressPageCustomViewModel(mainViewModel);
            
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

        public bool OnBeforeShowPage()
        {
            MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
            if (main != null)
            {
                // Only Install uses "Common". Every other mode, uninstall included, gets
                // "Maintenance".
                if (model.InstallationMode == InstallationMode.Install)
                    main.GoToState("Common", false);
                else
                    main.GoToState("Maintenance", false);
            }
            // Only Uninstall is recorded as ProgressRemoving. Any other non-install mode is
            // recorded as Progress even though its visual state is "Maintenance".
            MainWindow.NavigatedFrom = model.InstallationMode == InstallationMode.Uninstall ? InstallatorPage.ProgressRemoving : InstallatorPage.Progress;
            return true;
        }
    }
}
