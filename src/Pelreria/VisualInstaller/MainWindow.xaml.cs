/*
 * Main window of the WiX Burn bootstrapper UI, exported through MEF as IBootstrapperMainWindow.
 * Assigning a MainWindowViewModel as DataContext drives setup: analytics, localization, language
 * and fonts, shared styles, bootstrapper detection handlers and an async web-data fetch. The
 * detection handlers set the installed-version and old-suite flags and may end the installer for
 * platform mismatches. Closing goes through the close button and OnClosing, which decide by
 * current page whether to show the survey, confirm a cancel, track analytics or hand off to the
 * page's own CloseCommand.
 */
using RenneVik.Ui;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using InstallerCommon.Ui;
using RenneVik.Ui.CustomPages;
using RenneVik.Ui.Analytics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using InstallerCommon.Ui.Localization;
using InstallerCommon.Ui.Analytics;
using Pelreria.Base.UI;
using System.Windows.Markup;
using Pelreria.Base.UI.Controls;
using InstallerCommon.Ui.Utils;
using InstallerCommon.Ui.Enums;
using Pelreria.Base.MVVM;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// This is the main application window.
    /// 
    /// Also, upon closing this window, it will ask the user whether to cancel and then close the window (app).
    /// </summary>
    /// 
    [Export(typeof(IBootstrapperMainWindow))]
    public partial class MainWindow : ThemedDialog, IBootstrapperMainWindow
    {
        public Window Window { get { return this; } }

        /// <summary>
        /// DetectOldOSInstalled reads this bundle variable.
        /// </summary>
        const string OldOfficeSuiteInstalledVarName = "OLDOFFICESUITEINSTALLEDVERSION";
        /// <summary>
        /// Write-only. Applying a theme uses the current ThemeBase and accent colors, so set those
        /// before assigning Theme.
        /// </summary>
        public Theme Theme
        {
            set { base.SetTheme(value, ThemeBase, AccentColor, AccentContrastColor); }
        }

        public ThemeBase ThemeBase { get; set; }
        public Color? AccentColor { get; set; }
        public Color? AccentContrastColor { get; set; }

        public bool IsDotNetVersionLessThan48 { get; private set; }

        /// <summary>
        /// BootstrapperDetectRelatedBundle sets IsAnyVersionInstalled for every related bundle, but
        /// IsOldVersionInstalled only for major-upgrade or minor-update operations.
        /// </summary>
        public bool IsOldVersionInstalled { get; private set; }
        public bool IsAnyVersionInstalled { get; private set; }

        /// <summary>
        /// Set only when detection completes with the Install action.
        /// </summary>
        public bool IsOldOSInstalled { get; private set; }

        public DateTime InstallDateTime { get; private set; }

        /// <summary>
        /// Static, so every instance shares one value.
        /// </summary>
        public static InstallatorPage NavigatedFrom { get; internal set; }

        public ILocalizationReader LocalizationReader { get; private set; }

        #region Constants
        const string MessageBoxStylePath = "pack://application:,,,/InstallerCommon.Ui;component/Themes/MessageBoxDialogStyle.xaml";
        #endregion

        /// <summary>
        /// Captured when detection completes; only Install triggers the platform and old-suite
        /// checks.
        /// </summary>
        private LaunchAction burnAction;

        /// <summary>
        /// Null when DataContext is not a MainWindowViewModel; the detection handlers dereference
        /// it without a check.
        /// </summary>
        public MainWindowViewModel MainViewModel => DataContext as MainWindowViewModel;

        /// <summary>
        /// These template parts stay null until OnApplyTemplate runs, or if the template lacks
        /// them, so each use checks for null.
        /// </summary>
        private ContentPresenter contentPresenter;
        private Button closeButton;

        private Grid rootGrid; 

        // Using a DependencyProperty as the backing store for CurrentVisualState.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CurrentVisualStateProperty =
            DependencyProperty.Register("CurrentVisualState", typeof(string), typeof(MainWindow), new PropertyMetadata("DefaultState"));

        /// <summary>
        /// Mirrors the name of the first visual state group's current state, falling back to
        /// "DefaultState".
        /// </summary>
        public string CurrentVisualState
        {
            get { return (string)GetValue(CurrentVisualStateProperty); }
            set { SetValue(CurrentVisualStateProperty, value); }
        }

        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(Theme theme) : base(theme)
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            contentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            closeButton = GetTemplateChild("PART_CloseButton") as Button;
            rootGrid = GetTemplateChild("PART_RootGrid") as Grid;

            if (contentPresenter != null)
            {
                // The presenter receives the window's Content explicitly here and in
                // OnContentChanged, so pages appear inside the themed template.
                contentPresenter.Content = Content;
            }

            if (closeButton != null)
            {
                closeButton.Click += CloseButton_Click;
            }
            AttachToVisualStateChanges();
        }

        /// <summary>
        /// Runs the finish-page actions, tracks analytics, then lets the page's CloseCommand take
        /// over. If DataContext is not a MainWindowViewModel, the dereference throws, the catch
        /// swallows it and the window just closes.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowSurveyIfFinishPage();
                StartTelreZoIfFinishPage();
                TrackCloseClickedIfUpdateRequiredPage();

                MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

                if (ShouldTrackInstallationCanceling(viewModel))
                {
                    TelreZoInstallerAnalytics.TrackInstallationCancel(viewModel.InstallationMode);
                }

                viewModel.Model.Logger.Log("Handle close button");
                
                object currPage = viewModel.CurrentPage.DataContext;
                // Looks up a property named CloseCommand by reflection, so any page view model can
                // take over closing without a shared interface.
                PropertyInfo closeCommandProp = currPage.GetType().GetProperty("CloseCommand");
                
                if (closeCommandProp != null)
                {
                    viewModel.Model.Logger.Log("Close Command property found");
                    var command = closeCommandProp.GetValue(currPage, null) as ICommand;
                    if (command != null)
                    {
                        viewModel.Model.Logger.Log("Executing close command");
                        command.Execute(null);
                        // Returning skips Close(), leaving the command to decide whether the
                        // window closes.
                        return;
                    }
                }
            }
            catch (Exception)
            {

            }

            // Reached when there is no CloseCommand, when its value is not an ICommand, or when
            // any step threw. Close() then runs OnClosing.
            Close();
        }

        private void TrackCloseClickedIfUpdateRequiredPage()
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

            if (viewModel != null && viewModel.CurrentPage is UpdateRequiredPage)
            {
                TelreZoInstallerAnalytics.TrackUpdateRequiredPageCloseClicked();
            }
        }

        private void StartTelreZoIfFinishPage()
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

            if (viewModel != null)
            {
                (viewModel.CurrentPage as FinishPage)?.ViewModel.LaunchTelreZoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Keeps the template presenter showing the new page whenever Content is replaced.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            if (contentPresenter != null)
            {
                contentPresenter.Content = newContent;
            }
        }

        internal void GoToState(string state, bool useTransitions = false)
        {
            // Does nothing without a root grid or with an empty state name; transitions are off by
            // default.
            if (rootGrid != null && !String.IsNullOrEmpty(state))
            {
                VisualStateManager.GoToElementState(rootGrid, state, useTransitions);
            }
        }

        void ShowSurveyIfFinishPage()
        {
            MainWindowViewModel viewModel = this.DataContext as MainWindowViewModel;

            if (viewModel != null)
            {
                (viewModel.CurrentPage as FinishPage)?.ViewModel.ShowSurvey();
            }
        }

        private bool ShouldTrackInstallationCanceling(MainWindowViewModel viewModel)
        {
            // Only these three pages count as an installation the user can still cancel. viewModel
            // must not be null.
            return viewModel.CurrentPage is InstallWelcomePage
                || viewModel.CurrentPage is OptionsPage
                || viewModel.CurrentPage is RunningDocumentsPage;
        }
        
        void AttachToVisualStateChanges()
        {
            if (rootGrid != null)
            {
                var groups = VisualStateManager.GetVisualStateGroups(rootGrid);
                if (groups != null && groups.Count > 0)
                {
                    // Only the first group is watched, so state changes in other groups never
                    // update CurrentVisualState.
                    VisualStateGroup group = groups[0] as VisualStateGroup;
                    if (group != null)
                    {
                        group.CurrentStateChanged += (se, ev) =>
                        {
                                CurrentVisualState = group?.CurrentState?.Name ?? "DefaultState";
                        };
                    }
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;

            if (viewModel != null)
            {
                // On the finish page the survey shows and the session is cancelled without
                // confirmation. The early return skips base.OnClosing and leaves e.Cancel false,
                // so the window closes.
                var finishPage = viewModel.CurrentPage as FinishPage;
                if (finishPage != null)
                {
                    finishPage.ViewModel.ShowSurvey();
                    viewModel.RequestCancel(showConfirmationMessage: false);
                    return;
                }

                if (ShouldTrackInstallationCanceling(viewModel))
                {
                    // If RequestCancel returns false, e.Cancel becomes true, the window stays open
                    // and the confirmation-dialog event is tracked.
                    e.Cancel = !viewModel.RequestCancel(showConfirmationMessage: true);

                    if (e.Cancel)
                    {
                        TelreZoInstallerAnalytics.TrackInstallationCancelInConfirmationDialog(viewModel.InstallationMode);
                    }

                    return;
                }
            }

            // The value is per session. If Close button was clicked and the user has cancel the installation process Canceled becomes true. 
            // If we update package we do not want this behavior. So we safe the value and persist the previous value.

            bool clicked = viewModel != null && viewModel.Canceled;
            base.OnClosing(e);
            if (viewModel != null)
            {
                viewModel.Canceled = clicked;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Each assignment of a MainWindowViewModel repeats this whole setup, including the
            // event subscriptions and the resource add.
            if (e.Property.Name == "DataContext")
            {             
                var mainVm = e.NewValue as MainWindowViewModel;
                if (mainVm != null)
                {
                    // Initialize Google Analytics
                    var buildType = mainVm.ReadVariableFromBundle("BUILDTYPE");
                    // For example, BUILDTYPE "Production" picks the production account;
                    // "production", any other value or null picks the test pair.
                    var accountsId = buildType == "Production" ? Constants.TelreZoMsAnalyticsProductionAccountId : Constants.TelreZoMsAnalyticsTestAccountId;
                    var appName = buildType == "Production" ? Constants.TelreZoMsAnalyticsProductionAppName : Constants.TelreZoMsAnalyticsTestAppName;
                    // Setup runs now, and MSAnalytics.Init runs later once the web data arrives.
                    MSAnalytics.Setup(mainVm.Model.Logger, accountsId, appName, Constants.TelreZoWebAnalyticsAccountId, Constants.TelreZoWebAnalyticsAppName);
                    
                    mainVm.Bootstrapper.DetectRelatedBundle += BootstrapperDetectRelatedBundle;
                    mainVm.Bootstrapper.DetectComplete += Bootstrapper_DetectComplete;

                    LocalizationReader = new LocalizationReader(mainVm);
                    // Registered application-wide under "LocalizationReader" for resource lookups.
                    Application.Current.Resources.Add("LocalizationReader", LocalizationReader);

                    var languageManager = new LanguageManager(mainVm.Model, mainVm, Constants.TelreZo);
                    // The language chosen here decides the font setup on the next line.
                    string language = languageManager.SetLanguage();

                    new JapaneseFontSelector().Initialize(language);
                    
                    // Initialize Shared Resources
                    new InstallerCommon.Ui.ResourceManager().Add(MainWindow.MessageBoxStylePath);

                    // BeginInvoke queues the web request on the dispatcher, so the rest of this
                    // method runs without waiting for it.
                    Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        string webDataUrl = BuildChecker.IsProduction(buildType)
                            ? Constants.TelreZoWebDataProductionUrl
                            : Constants.TelreZoWebDataTestUrl;

                        WebData webData = await InstallerWebDataProvider.Get(mainVm.Model.Logger, webDataUrl);
                        
                        // If Get returns null, Init receives null for both referrer and analytics
                        // id.
                        MSAnalytics.Init(webData?.Referrer, webData?.AnalyticsId, null);
                    }));
                    
                    IsDotNetVersionLessThan48 = new DotNetVersion48Detector().IsDotNetVersionLessThan48();

                    InstallDateTime = new InstallDateTimeReader().GetInstallDateTime();
                }
            }

            base.OnPropertyChanged(e);
        }

        private void Bootstrapper_DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // Invoke runs the body synchronously on the window's UI thread before the handler
            // returns.
            Dispatcher.Invoke(new Action(() =>
            {
                burnAction = MainViewModel.StatusInfo.BurnAction;
                if(burnAction == LaunchAction.Install)
                {
                    // The x64-on-x86 check runs before the old-suite version check.
                    this.DetectX64InstallerRunningOnX86OperatingSystem();

                    IsOldOSInstalled = this.DetectOldOSInstalled();
                }
            }));
        }

        /// <summary>
        /// Called for every other TelreZo version installed on the machine.
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="e"></param>
        private void BootstrapperDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            this.IsAnyVersionInstalled = true; // at least one TelreZo version is installed on the system

            // Detected other installed TelreZo version - x86 or/and x64
            if (e.Operation == RelatedOperation.MajorUpgrade ||
                e.Operation == RelatedOperation.MinorUpdate)
            {
                IsOldVersionInstalled = true;
                // BeginInvoke queues the mixed-platform check on the UI thread without blocking
                // the detection callback.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // PLATFORM is the bundle variable naming this package's platform.
                    var packagePlatform = MainViewModel.ReadVariableFromBundle("PLATFORM");

                    new InstallerMixedPlatforms().TerminateIfMixedPlatforms(
                        packagePlatform, 
                        Constants.TelreZo,
                        "TelreZoSetupMessage",
                        Constants.TelreZo,
                        MainViewModel);
                }));
            }
        }

        private void DetectX64InstallerRunningOnX86OperatingSystem()
        {
            var x64InstallerOnX86OSDetector = new X64InstallerOnX86OSDetector();

            // When Detect reports an x64 package on an x86 OS, the installer shows the
            // "X64InstallNotAllowedOnX86OS" message and terminates.
            if (x64InstallerOnX86OSDetector.Detect(MainViewModel.ReadVariableFromBundle("PLATFORM")))
            {
                InstallerTerminator.ShowMessageAndTerminate(
                    MainViewModel,
                    Constants.TelreZo,
                    "X64InstallNotAllowedOnX86OS",
                    "TelreZoSetupMessage");
            }
        }

        private bool DetectOldOSInstalled()
        {
            // A missing or unparsable value gives false.
            if(Version.TryParse(MainViewModel.ReadVariableFromBundle(OldOfficeSuiteInstalledVarName), out var response))
            {
                Version initialVersion = new Version(0, 0, 0, 0);
                return response > initialVersion;
            }

            return false;
        }
    }
}
