/*
 * Checks page view models one by one rather than through a whole run. Each test makes an
 * Installer, creates the main view model and builds a page view model over it. It then sets
 * properties and reads what the page exposes. The two helpers at the end cover common setups:
 * Options detects first with the package in a chosen state, and Progress sets the mode before the
 * page is initialized. All tests but the language one run through Installer.OnOwnThread.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using Pelreria.VisualInstaller.Utilities.PathValidators;
using RenneVik.Ui.ViewModels;
using Xunit;

namespace RenneVik.Ui.Tests
{
    /// <summary>
    /// The rules of the welcome, options, progress and system check pages.
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Selecting the Japanese entry of Languages makes the reader raise PropertyChanged for
        /// "Item[]", the name WPF bindings use for an indexer. The reader then returns strings in
        /// the new language.
        /// </summary>
        [Fact]
        public void ChoosingJapaneseSwitchesTheShownStrings()
        {
            var welcome = new WelcomePageViewModel(new Installer().Create());
            string changed = null;
            ((INotifyPropertyChanged)welcome.LocalizationReader).PropertyChanged += (sender, e) => changed = e.PropertyName;

            welcome.SelectedLanguage = welcome.Languages.Single(language => language.TwoLetterISOLanguageName == "ja");

            Assert.Equal("Item[]", changed);
            Assert.Equal("次へ", welcome.LocalizationReader.GetString("Button_Next"));
        }

        [Fact]
        public void RequiredSizeCountsWhatIsNotYetThereInMbOrGb()
        {
            Installer.OnOwnThread(() =>
            {
                // 600 MB to download and 1 GB installed.
                Assert.Equal("Required disk space: 1.6 GB", Options(PackageState.Absent).RequiredSize);
                // Cached leaves only the 1024 MB to install, still shown in MB, so GB starts above
                // 1024 MB. Absent and Present both count 600 + 1024 = 1624 MB, shown as 1.6 GB.
                Assert.Equal("Required disk space: 1024 MB", Options(PackageState.Cached).RequiredSize);
                Assert.Equal("Required disk space: 1.6 GB", Options(PackageState.Present).RequiredSize);
            });
        }

        [Fact]
        public void ShortcutChoicesAreBundleVariables()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer();
                var options = new OptionsPageViewModel(installer.Create());
                // Building the options page already writes the desktop default "1" into the bundle
                // variable.
                Assert.Equal("1", installer.Engine.Variables["INSTALLDESKTOPSHORTCUTS"]);

                // Unchecking writes an empty string rather than "0", and leaves the start-menu
                // choice checked.
                options.OnDesktopChecked = false;

                Assert.Equal(string.Empty, installer.Engine.Variables["INSTALLDESKTOPSHORTCUTS"]);
                Assert.False(options.OnDesktopChecked);
                Assert.True(options.InStartMenuChecked);
            });
        }

        [Fact]
        public void InstallFolderIsValidatedAndWrittenToTheBundle()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer();
                var options = new OptionsPageViewModel(installer.Create());
                // The folder is InstallFolder with its [ProgramFiles64Folder] reference resolved
                // to the temp path the Installer constructor set.
                Assert.Equal(Path.Combine(Path.GetTempPath(), "TelreZo"), options.InstallDir);

                options.InstallDir = string.Empty;
                Assert.False(options.IsInstallPathValid);
                Assert.Equal("Choose a folder to install to.", options.InstallPathError);

                options.InstallDir = "relative/TelreZo";
                Assert.False(options.IsInstallPathValid);
                Assert.Equal("The folder is not a valid path.", options.InstallPathError);
                // An invalid path is still written to InstallFolder as typed; only the page's
                // validity and message change.
                Assert.Equal("relative/TelreZo", installer.Engine.Variables["InstallFolder"]);

                // The check takes a folder and a size in the same call; ulong.MaxValue cannot fit
                // on the temp drive, while 1 is expected to.
                Assert.True(InstallPathHelper.IsRequiredSizeOverflowed(Path.GetTempPath(), ulong.MaxValue));
                Assert.False(InstallPathHelper.IsRequiredSizeOverflowed(Path.GetTempPath(), 1));
            });
        }

        [Fact]
        public void ProgressTextsFollowTheMode()
        {
            Installer.OnOwnThread(() =>
            {
                var install = Progress(InstallationMode.Install);
                Assert.Equal("Installing TelreZo", install.Title);
                Assert.True(install.IsInstallProgressTextVisible);

                // Only Install shows the progress text; Uninstall hides it and has its own title
                // and progress title.
                var uninstall = Progress(InstallationMode.Uninstall);
                Assert.Equal("Removing TelreZo", uninstall.Title);
                Assert.Equal("Uninstalling TelreZo", uninstall.InstallProgressTitle);
                Assert.False(uninstall.IsInstallProgressTextVisible);

                // RequestCancel switches the page to a cancelling title and a mode-specific
                // message, as repair shows below.
                uninstall.MainWindowViewModel.RequestCancel(false);
                Assert.Equal("Uninstall is being cancelled.", uninstall.InstallProgressText);
                Assert.Equal("Cancelling", uninstall.InstallProgressTitle);

                var repair = Progress(InstallationMode.Repair);
                Assert.Equal("Repairing TelreZo", repair.InstallProgressTitle);
                repair.MainWindowViewModel.RequestCancel(false);
                Assert.Equal("Repair is being cancelled.", repair.InstallProgressText);
            });
        }

        [Fact]
        public void CancelIsAllowedOnceCachingIsDoneAndTheMessageHidesOnlyForTelreZo()
        {
            Installer.OnOwnThread(() =>
            {
                var progress = Progress(InstallationMode.Install);
                Assert.False(progress.IsCancellationAllowed);

                progress.PackageName = "Package: Runtime";
                Assert.True(progress.ShouldShowCustomPackageMessage);

                progress.Bootstrapper.Engine.Plan(LaunchAction.Install);

                Assert.True(progress.IsCancellationAllowed);
                Assert.Equal("Package: TelreZo", progress.PackageName);
                Assert.Equal(100, progress.Progress);
                Assert.False(progress.ShouldShowCustomPackageMessage);
            });
        }

        [Fact]
        public void SystemChecksEnableNextOrShowTheirMessages()
        {
            Installer.OnOwnThread(() =>
            {
                var passing = new Installer();
                // The Installer constructor sets VersionNT to 10.0, so the checks pass: silent
                // mode proceeds and refresh stays off.
                var passed = new SystemValidationPageViewModel(passing.Create());
                Assert.True(passed.OnSilentMode());
                Assert.False(passed.RefreshButtonEnabled);

                var failing = new Installer();
                // VersionNT 6.0 fails the version check, so silent mode refuses, refresh turns on
                // and FailedChecks holds the message.
                failing.Engine.Variables["VersionNT"] = new Version(6, 0);
                var failed = new SystemValidationPageViewModel(failing.Create());
                Assert.False(failed.OnSilentMode());
                Assert.True(failed.RefreshButtonEnabled);
                Assert.Equal("TelreZo needs Windows 7 or later.", failed.FailedChecks);
            });
        }

        /// <summary>
        /// Detects first with the package in the given state, so the options page's required size
        /// reflects that state.
        /// </summary>
        private static OptionsPageViewModel Options(PackageState state)
        {
            var installer = new Installer(package: new BurnStandIn.StandInPackage("TelreZoPackage", state));
            installer.Detect();
            return new OptionsPageViewModel(installer.ViewModel);
        }

        /// <summary>
        /// The main view model has only this page, and the mode is set before Initialize creates
        /// the view model.
        /// </summary>
        private static ProgressPageCustomViewModel Progress(InstallationMode mode)
        {
            var installer = new Installer();
            var progress = new TestPage("Progress", vm => new ProgressPageCustomViewModel(vm));
            installer.Create(progress);
            installer.ViewModel.InstallationMode = mode;
            progress.Initialize(installer.ViewModel);
            return (ProgressPageCustomViewModel)progress.DataContext;
        }
    }
}
