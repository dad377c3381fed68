using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using RenneVik.Ui.ViewModels;

namespace RenneVik.Ui.CustomPages
{
    /// <summary>
    /// Interaction logic for RunningDocumentsPage.xaml: the TelreZo windows that must close
    /// before setup goes on.
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class RunningDocumentsPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "RunningDocuments"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "RunningDocumentsPageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private RunningDocumentsPageViewModel model;

        public RunningDocumentsPage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new RunningDocumentsPageViewModel(mainViewModel);
            RunningApps.ItemsSource = RunningDocumentsPageViewModel.GetRunningApps(mainViewModel.Model.Logger);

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
        /// Shown only while TelreZo windows are open.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
            if (main != null) main.GoToState(model.MainWindowViewModel.InstallationMode == InstallationMode.Install ? "Common" : "Maintenance", false);

            return RunningDocumentsPageViewModel.GetRunningApps(model.Model.Logger).Count > 0;
        }
    }
}
