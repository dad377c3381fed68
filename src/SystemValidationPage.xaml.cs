/*
 * Runs the system validation step and moves past it automatically when validation succeeds.
 * Initialize binds a SystemValidationPageViewModel and listens for changes to its NextEnabled and
 * RefreshButtonEnabled flags. When next becomes enabled, NextCommand runs once on the UI
 * dispatcher. When only refresh becomes enabled, the window switches to an error state and the
 * hidden main panel is revealed. Silent and passive modes detach the listener before delegating to
 * the view model.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon.Ui;
using InstallerCommon.Ui.Enums;
using Pelreria.Base.UI;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;

namespace RenneVik.Ui
{
    /// <summary>
    /// Interaction logic for SystemValidationPage.xaml
    /// </summary>
    [Export(typeof(IBootstrapperPage))]
    public partial class SystemValidationPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Name that this page will be referenced by logic.
        /// </summary>
        public string PageName { get { return "SystemValidation"; } }

        /// <summary>
        /// Name used for localization in LocalizationStrings.xml file.
        /// </summary>
        public string LocalizedPageNameId { get { return "SystemValidationPageName"; } }

        /// <summary>
        /// Name that will be shown on the left hand bar.
        /// </summary>
        public string LocalizedPageName { get; set; }

        /// <summary>
        /// Set true to have this added to the left hand one stage at time progress bar
        /// </summary>
        public bool AddToProcessStepBar { get; set; }

        public FrameworkElement Page { get { return this; } }

        private SystemValidationPageViewModel model;

        private bool _nextExecuted;

        public SystemValidationPage()
        {
            InitializeComponent();
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new SystemValidationPageViewModel(mainViewModel);
            // Replaces the cancel button caption with the localized "Button_Close" string.
            model.ButtonCancelText = model.LocalizationReader.GetString("Button_Close");

            model.PropertyChanged += Model_PropertyChanged;
            
            DataContext = model;
        }

        
        void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NextEnabled" || e.PropertyName == "RefreshButtonEnabled")
            {
                // Unsubscribing as soon as NextEnabled is true makes later flag changes go
                // unheard, though callbacks already queued still run.
                if (model.NextEnabled) model.PropertyChanged -= Model_PropertyChanged;

                // Work is deferred to the UI dispatcher, so the values logged and tested are those
                // current when the callback runs, not when the event was raised.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    model.Model.Logger.Log("SystemValidationPage: NextEnabled changed to " + model.NextEnabled);
                    model.Model.Logger.Log("SystemValidationPage: RefreshButtonEnabled changed to " + model.RefreshButtonEnabled);
                    // _nextExecuted stops a second queued callback from running NextCommand again
                    // after the first one has already advanced.
                    if (!_nextExecuted)
                    {
                        if (model.NextEnabled)
                        {
                            _nextExecuted = true;
                            model.NextCommand.Execute(null);
                        }
                        else if (model.RefreshButtonEnabled)
                        {
                            // Failure path: at ApplicationIdle priority the window goes to its
                            // "Maintenance" state, SystemValidationError is recorded as the
                            // origin, and MainPanel is made visible.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new System.Action(() =>
                            {
                                MainWindow main = model.MainWindowViewModel.MainWindow as MainWindow;
                                if (main != null) main.GoToState("Maintenance", false);
                                MainWindow.NavigatedFrom = InstallatorPage.SystemValidationError;

                                MainPanel.Visibility = Visibility.Visible;
                            }));
                        }
                    }
                }));
            }
        }

        public bool OnSilentInstall()
        {
            // Detached so that later flag changes no longer trigger auto-advance or reveal the
            // panel.
            model.PropertyChanged -= Model_PropertyChanged;
            return model.OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            model.PropertyChanged -= Model_PropertyChanged;
            return model.OnPassiveMode();
        }

        public bool OnBeforeShowPage()
        {
            // Returns false when validation has already passed, so the page is skipped. With no
            // model yet, the page is shown.
            if (model != null && model.NextEnabled) return false;
            return true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The close button hands off to the main view model's cancel request.
            model.MainWindowViewModel.RequestCancel(false);
        }
    }
}
