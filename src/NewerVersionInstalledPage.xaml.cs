/*
 * Wraps a NewerVersionInstalledPageViewModel as an exported bootstrapper page. Initialize builds
 * and binds the view model, silent and passive modes are delegated to it, and before showing, the
 * main window is put in its "Maintenance" state and the page is recorded as the navigation origin.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon.Ui.Enums;
using Pelreria.VisualInstaller;

namespace RenneVik.Ui
{
    /// <summary>
    /// Interaction logic for NewerVersionInstalledPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class NewerVersionInstalledPage : UserControl, IBootstrapperPage
    {
        private NewerVersionInstalledPageViewModel _model;

        public NewerVersionInstalledPage()
        {
            InitializeComponent();
        }

        public string PageName
        {
            get { return "NewerVersionInstalled"; }
        }
        public string LocalizedPageNameId
        {
            get { return "NewerVersionInstalledPageName"; }
        }
        public string LocalizedPageName { get; set; }
        public bool AddToProcessStepBar { get; set; }
        public FrameworkElement Page
        {
            get { return this; }
        }

        /// <summary>
        /// Creates a fresh view model on every call. The On* methods dereference _model, so
        /// Initialize must come first.
        /// </summary>
        public void Initialize(MainWindowViewModel mainViewModel)
        {
            _model = new NewerVersionInstalledPageViewModel(mainViewModel);
            DataContext = _model;

        }
        public bool OnSilentInstall()
        {
            return _model.OnSilentMode();
        }
        public bool OnPassiveInstall()
        {
            return _model.OnPassiveMode();
        }
        /// <summary>
        /// Always returns true, so this page is never skipped.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            MainWindow main = _model.MainWindowViewModel.MainWindow as MainWindow;
            if (main != null) main.GoToState("Maintenance", false);
            MainWindow.NavigatedFrom = InstallatorPage.NewerVersionInstalled;
            
            return true;
        }
    }
}
