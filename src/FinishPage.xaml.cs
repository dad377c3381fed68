/*
 * Shows the closing screen after an install, repair or uninstall finishes or is canceled, exported
 * through MEF as a bootstrapper page. Initialize creates the view model and binds it as the data
 * context, and the mode handlers, OnBeforeShowPage and ViewModel depend on it having run.
 * OnBeforeShowPage combines the static MainWindow.NavigatedFrom, set by the page shown before,
 * with the view model's installation mode to choose the follow-up. On a completed run it may start
 * the auto-updater and sends the matching completion event. After a cancel it switches to the
 * maintenance state and, for uninstall, saves the UI language. In every case it then marks Finish
 * as the last page.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows;
using Pelreria.VisualInstaller;
using System.Security.Cryptography;
using RenneVik.Ui.Analytics;
using RenneVik.Ui.ViewModels;
using Pelreria.VisualInstaller.Status;
using InstallerCommon.Ui.Localization;
using InstallerCommon.Ui.Enums;

namespace RenneVik.Ui
{
    [Export(typeof(IBootstrapperPage))]
    public partial class FinishPage : UserControl, IBootstrapperPage
    {
        private FinishPageCustomViewModel model;

        //---------------------------------------------------------------------------
        public FinishPage()
        {
            InitializeComponent();
        }

        //---------------------------------------------------------------------------
        public string PageName
        {
            get { return "Finish"; }
        }

        //---------------------------------------------------------------------------
        public string LocalizedPageNameId
        {
            get { return "FinishPageName"; }
        }

        //---------------------------------------------------------------------------
        public FinishPageCustomViewModel ViewModel
        {
            get
            {
                return model;
            }
        }

        //---------------------------------------------------------------------------
        public string LocalizedPageName { get; set; }

        //---------------------------------------------------------------------------
        public bool AddToProcessStepBar { get; set; }

        //---------------------------------------------------------------------------
        public FrameworkElement Page
        {
            get
            {
                return this;
            }
        }

        //---------------------------------------------------------------------------
        public void Initialize(MainWindowViewModel mainViewModel)
        {
            model = new FinishPageCustomViewModel(mainViewModel);

            DataContext = model;
        }

        //---------------------------------------------------------------------------
        public bool OnSilentInstall()
        {
            return model.OnSilentMode();
        }

        //---------------------------------------------------------------------------
        public bool OnPassiveInstall()
        {
            return model.OnPassiveMode();
        }

        //---------------------------------------------------------------------------
        public bool OnBeforeShowPage()
        {
            var mainWindow = model.MainWindowViewModel.MainWindow as MainWindow;
            // A canceled run sends no completion event; only the else branch below handles it.
            if (!model.MainWindowViewModel.Canceled)
            {
                if (mainWindow != null)
                {
                    // The previous page decides the event: only Install and Uninstall are handled,
                    // so arriving from any other page, FinishError included, tracks nothing.
                    switch (MainWindow.NavigatedFrom)
                    {
                        case InstallatorPage.Install:
                            // The install page serves both install and repair, so the mode
                            // separates the two events; any other mode sends nothing.
                            if (model.InstallationMode == InstallationMode.Install)
                            {
                                // The auto-updater starts only on a fresh install where the main
                                // window reports no older version, while the finish event is sent
                                // either way.
                                if (!mainWindow.IsOldVersionInstalled)
                                {
                                    model.StartAutoUpdater();
                                }

                                TelreZoInstallerAnalytics.TrackInstallationFinish();
                            }
                            else if (model.InstallationMode == InstallationMode.Repair)
                            {
                                TelreZoInstallerAnalytics.TrackRepairFinish();
                            }
                            break;
                        case InstallatorPage.Uninstall:
                            if (model.InstallationMode == InstallationMode.Uninstall)
                            {
                                // Days since the stored install time, measured against UTC now and
                                // truncated by the int cast, e.g. 10.9 elapsed days reports 10.
                                TelreZoInstallerAnalytics.TrackUninstallationFinish((int)(DateTime.UtcNow - mainWindow.InstallDateTime).TotalDays);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                // Written in one line, it does the same null-guarded state switch as
                // FinishErrorPage.
                if (mainWindow != null) mainWindow.GoToState("Maintenance", false);

                // Only a canceled uninstall writes the language; a canceled install or repair
                // leaves the registry alone.
                if (model.InstallationMode == InstallationMode.Uninstall)
                {
                    OverwriteLanguageInRegistry();
                }
            }

            // After this reset, a second call falls into the default case and sends no event
            // again.
            MainWindow.NavigatedFrom = InstallatorPage.Finish;
            
            return true;
        }

        //---------------------------------------------------------------------------
        private void OverwriteLanguageInRegistry()
        {
            // Takes the two-letter ISO code of the current UI culture, e.g. "de" for a German
            // culture, and stores it under the product name.
            string currentLanguage = model.MainWindowViewModel.LocalizationReader.Culture.TwoLetterISOLanguageName;
            LanguageRegistryStore registryLanguageStore = new
                LanguageRegistryStore(Constants.TelreZoProductName);
            registryLanguageStore.WriteLanguageToRegistry(currentLanguage);
        }
    }
}
