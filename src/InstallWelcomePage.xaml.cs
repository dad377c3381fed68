/*
 * Acts as the installer's welcome page, binding a WelcomePageViewModel and keeping a shared
 * OptionsPageViewModel in step with it. Initialize must run first. On its first call it builds
 * both view models and subscribes to the welcome model's events. After that, license acceptance is
 * copied into the options model's IsAbleToInstall, and a language change refreshes the options
 * strings and reports the new language. Silent and passive modes are handed to the view model.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon.Ui;
using InstallerCommon.Ui.Enums;
using RenneVik.Ui.ViewModels;
using Pelreria.VisualInstaller;
using RenneVik.Ui.Analytics;

namespace RenneVik.Ui
{
    /// <summary>
    /// Interaction logic for InstallWelcomePage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class InstallWelcomePage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "InstallWelcome"; } }
        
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

        private WelcomePageViewModel model;

        /// <summary>
        /// Every instance shares this through the static property. It is only set in Initialize, so
        /// the handlers below rely on Initialize having run before any event fires.
        /// </summary>
        private static OptionsPageViewModel optionsPageInit = null;
        public static OptionsPageViewModel OptionsPageInit
        {
            get { return optionsPageInit; }
            set { optionsPageInit = value; }
        }

        public InstallWelcomePage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            // The guard makes repeated calls reuse the same view models and subscribe the handlers
            // once only, while each call still re-binds DataContext.
            if (model == null)
            {
                model = new WelcomePageViewModel(mainViewModel);
                model.PropertyChanged += _model_PropertyChanged;
                model.LanguageChanged += _model_LanguageChanged;
                OptionsPageInit = new OptionsPageViewModel(mainViewModel);
            }
            
            DataContext = model;

        }

        void _model_LanguageChanged(object sender, EventArgs e)
        {
            OptionsPageInit.InitStrings();
            // Reports the two-letter ISO code of the newly selected language, for example "de" for
            // German.
            TelreZoInstallerAnalytics.TrackInstallerLanguageChange(model.SelectedLanguage.TwoLetterISOLanguageName);
        }

        void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the license checkbox is relayed; any other property change is ignored.
            if (e.PropertyName == "AcceptLicenseChecked")
            {
                OptionsPageInit.IsAbleToInstall = model.AcceptLicenseChecked;
            }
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
            // The state change is skipped when the main window is not a MainWindow. The navigation
            // origin is recorded either way, and the page is always shown.
            MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
            if (main != null) main.GoToState("Common", false);
            MainWindow.NavigatedFrom = InstallatorPage.Welcome;

            return true;
        }
    }
}
