using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Pelreria.VisualInstaller;
using RenneVik.Ui.Analytics;
using RenneVik.Ui.ViewModels;

namespace RenneVik.Ui.CustomPages
{
    /// <summary>
    /// Interaction logic for UpdateRequiredPage.xaml: shown when an old office suite must be
    /// updated first.
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class UpdateRequiredPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "UpdateRequired"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "UpdateRequiredPageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private UpdateRequiredPageViewModel model;

        public UpdateRequiredPage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new UpdateRequiredPageViewModel(mainViewModel);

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
        /// Shown only when the main window found an old office suite; showing it is tracked.
        /// </summary>
        public bool OnBeforeShowPage()
        {
            MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
            if (main == null || !main.IsOldOSInstalled) return false;

            main.GoToState("Common", false);
            TelreZoInstallerAnalytics.TrackUpdateRequiredPageView();
            return true;
        }
    }
}
