/*
 * Shows the failure screen at the end of an installer run, as a page found through the MEF export
 * of the bootstrapper page interface. Initialize must run first: it builds the view model, fills
 * in an error message from the failing package when the view model has none, and binds the view
 * model as the data context. The other members that use the view model would throw on the null
 * field if called earlier. Before the page is shown, it switches the main window to its
 * maintenance state, records itself in the shared static NavigatedFrom value and reports the
 * failure code to analytics.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows;
using InstallerCommon.Ui.ViewModels;
using Pelreria.VisualInstaller;
using RenneVik.Ui.Analytics;
using System.Security.Cryptography;
using RenneVik.Ui.ViewModels;
using Pelreria.VisualInstaller.Status;
using InstallerCommon.Ui.Localization;
using InstallerCommon.Ui.Enums;

namespace RenneVik.Ui
{
    [Export(typeof(IBootstrapperPage))]
    public partial class FinishErrorPage : UserControl, IBootstrapperPage
    {
        /// <summary>
        /// Set only by Initialize and null until then.
        /// </summary>
        private FinishErrorPageCustomViewModel model;

        //---------------------------------------------------------------------------
        public FinishErrorPage()
        {
            InitializeComponent();
        }

        //---------------------------------------------------------------------------
        public string PageName
        {
            get { return "FinishError"; }
        }

        //---------------------------------------------------------------------------
        public string LocalizedPageNameId
        {
            get { return "FinishPageName"; }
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
            model = new FinishErrorPageCustomViewModel(mainViewModel,
                                                       Constants.TelreZoProductName);

            // The fallback is used only when the view model gave no message and the final result
            // names a package; an empty package id skips the lookup entirely.
            if (string.IsNullOrEmpty(model.ErrorMessage) &&
                !string.IsNullOrEmpty(mainViewModel.StatusInfo.FinalResult.PackageId))
            {
                var package = mainViewModel.StatusInfo.GetPackageById(mainViewModel.StatusInfo.FinalResult.PackageId);

                // A missing package, a missing install result or an empty package message all
                // leave the view model's message as it was.
                if ((package != null) &&
                    (package.InstallResult != null) &&
                    !string.IsNullOrEmpty(package.InstallResult.ErrorMessage))
                {
                    // Display name and package message go on separate lines, e.g. name "Runtime"
                    // and message "Access denied" show as "Runtime", a line break, then "Access
                    // denied".
                    model.ErrorMessage = package.DisplayName + Environment.NewLine +
                                         package.InstallResult.ErrorMessage;
                }
            }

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
            // The cast gives null for any other window type, and the state change is then skipped.
            var mainWindow = model.MainWindowViewModel.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.GoToState("Maintenance", false);
            }

            // FinishPage reads this shared static value to choose its analytics event, and no case
            // there matches FinishError.
            MainWindow.NavigatedFrom = InstallatorPage.FinishError;

            // The numeric error code of the final result is sent as its string form.
            TelreZoInstallerAnalytics.TrackInstallationFailed(model.MainWindowViewModel.StatusInfo.FinalResult.ErrorCode.ToString());
            
            return true;
        }
    }
}
