using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Pelreria.VisualInstaller;
using RenneVik.Ui.ViewModels;

namespace RenneVik.Ui.CustomPages
{
    /// <summary>
    /// Interaction logic for OptionsPage.xaml: the install folder, the shortcuts and Install.
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class OptionsPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "Options"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "OptionsPageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private OptionsPageViewModel model;

        public OptionsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is the one InstallWelcomePage made, so the licence box reaches it.
        /// </summary>
        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = InstallWelcomePage.OptionsPageInit;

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
            if (main != null) main.GoToState("Common", false);

            return true;
        }
    }
}
