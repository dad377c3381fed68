using System.Linq;
using BurnStandIn;
using InstallerCommon.Ui.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using RenneVik.Ui.ViewModels;
using Xunit;

namespace RenneVik.Ui.Tests
{
    /// <summary>
    /// Detect, the page flows, apply, cancel and unattended runs, through MainWindowViewModel
    /// and the page view models.
    /// </summary>
    public class FlowTests
    {
        /// <summary>
        /// Three separate installers show three outcomes of detect. Nothing installed gives the
        /// install welcome page in Install mode. Engine.Installed gives the maintenance page in
        /// Repair mode. A related bundle marked Downgrade gives the newer-version page.
        /// </summary>
        [Fact]
        public void DetectPicksTheFlowAndMode()
        {
            Installer.OnOwnThread(() =>
            {
                // UpdateRequired declines as the product's page does without an old office suite.
                var updateRequired = new TestPage("UpdateRequired", vm => new UpdateRequiredPageViewModel(vm), page => false);
                // Create and Detect are called apart here, unlike Installer.Detect, so the
                // DetectComplete handler below is attached before detecting starts.
                var fresh = new Installer();
                fresh.Create(TestPage.All().Concat(new[] { updateRequired }).ToArray());
                // The window's checks, subscribed when Run sets the DataContext, come before any page.
                bool windowCheckedFirst = false;
                // The flag is taken from CurrentPage at the moment DetectComplete is raised; null
                // means no page had been chosen yet.
                fresh.Application.DetectComplete += (sender, e) => windowCheckedFirst = fresh.ViewModel.CurrentPage == null;
                fresh.ViewModel.Detect();
                Assert.True(windowCheckedFirst);
                // The page is initialized exactly once even though its before-show check declines,
                // so detect initializes pages it does not show.
                Assert.Equal(1, updateRequired.Initialized);
                Assert.Equal("InstallWelcome", fresh.ViewModel.CurrentPage.PageName);
                Assert.Equal(InstallationMode.Install, fresh.ViewModel.InstallationMode);

                var installed = new Installer();
                installed.Engine.Installed = true;
                installed.Detect();
                Assert.Equal("MaintenanceWelcome", installed.ViewModel.CurrentPage.PageName);
                Assert.Equal(InstallationMode.Repair, installed.ViewModel.InstallationMode);

                var older = new Installer();
                // A related bundle at version 9.0 marked Downgrade is enough to send detect to the
                // newer-version page.
                older.Engine.RelatedBundles.Add(new RelatedBundle { ProductCode = "{newer}", Version = new System.Version(9, 0), Operation = RelatedOperation.Downgrade });
                older.Detect();
                Assert.Equal("NewerVersionInstalled", older.ViewModel.CurrentPage.PageName);
            });
        }

        /// <summary>
        /// One command on the options page both records acceptance as EulaAccepted "1" and plans
        /// Install. Apply then runs to the end, leaving Finish current, the package Present and the
        /// exit code 0.
        /// </summary>
        [Fact]
        public void InstallFromOptionsAcceptsTheEulaPlansInstallAndFinishes()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer();
                installer.Detect();
                // NextPage moves from InstallWelcome to Options, which Page<T> below casts to; on
                // any other page that cast throws.
                installer.ViewModel.PageStateMachine.NextPage();
                var options = installer.Page<OptionsPageViewModel>();

                options.InstallCommand.Execute(null);

                Assert.Equal("1", installer.Engine.Variables["EulaAccepted"]);
                Assert.Equal(LaunchAction.Install, installer.Engine.PlannedAction);
                Assert.Equal("Finish", installer.ViewModel.CurrentPage.PageName);
                Assert.Equal(PackageState.Present, installer.Package.State);
                Assert.Equal(0, installer.ViewModel.ExitCode);
            });
        }

        [Fact]
        public void FailingPackageEndsOnTheErrorPage()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer(package: new StandInPackage("TelreZoPackage") { FailWith = 1603, ErrorMessage = "Disk full" });
                installer.Detect();

                installer.ViewModel.PlanAction(LaunchAction.Install);

                var error = installer.Page<FinishErrorPageCustomViewModel>();
                var result = installer.ViewModel.StatusInfo.FinalResult;
                Assert.Equal("TelreZoPackage", result.PackageId);
                Assert.Equal(1603, result.ErrorCode);
                // The failure message is kept on the package's install result in StatusInfo, while
                // the error page's own ErrorMessage stays null.
                Assert.Equal("Disk full", installer.ViewModel.StatusInfo.GetPackageById("TelreZoPackage").InstallResult.ErrorMessage);
                Assert.Null(error.ErrorMessage);
                // The title is built from the product name passed to
                // FinishErrorPageCustomViewModel in TestPage.All.
                Assert.Equal("TelreZo Setup failed", error.Title);
                Assert.True(installer.Engine.RolledBack);
                // 0x643 is 1603, so the exit code is the package's error code carried in a
                // 0x8007-prefixed HRESULT. The value is above int.MaxValue, so it needs an
                // unchecked cast.
                Assert.Equal(unchecked((int)0x80070643), installer.ViewModel.ExitCode);
            });
        }

        /// <summary>
        /// Both runs set Engine.Installed so that detect shows the maintenance page, then use its
        /// repair and uninstall commands.
        /// </summary>
        [Fact]
        public void MaintenanceRepairsAndUninstalls()
        {
            Installer.OnOwnThread(() =>
            {
                var repair = new Installer();
                repair.Engine.Installed = true;
                repair.Detect();
                repair.Page<MaintenancePageViewModel>().RepairCommand.Execute(null);
                Assert.Equal(LaunchAction.Repair, repair.Engine.PlannedAction);
                Assert.Equal(InstallationMode.Repair, repair.ViewModel.InstallationMode);

                // The package starts Present so that uninstall's effect shows as Absent
                // afterwards.
                var uninstall = new Installer(package: new StandInPackage("TelreZoPackage", PackageState.Present));
                uninstall.Engine.Installed = true;
                uninstall.Detect();
                uninstall.Page<MaintenancePageViewModel>().UninstallCommand.Execute(null);
                Assert.Equal(LaunchAction.Uninstall, uninstall.Engine.PlannedAction);
                Assert.Equal(PackageState.Absent, uninstall.Package.State);
            });
        }

        [Fact]
        public void BurnStartedToUninstallSkipsTheMaintenancePage()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer(LaunchAction.Uninstall);
                installer.Engine.Installed = true;
                var progress = new TestPage("Progress", vm => new ProgressPageCustomViewModel(vm));
                // Finish is left out of the pages, Progress is kept as its own instance, and the
                // run is expected to stop on Progress.
                var pages = TestPage.All().Where(p => p.PageName != "Progress" && p.PageName != "Finish").Concat(new[] { progress }).ToArray();

                // No command is run: MaintenanceWelcome's before-show check in TestPage.All plans
                // Uninstall itself when the page is hidden in Uninstall mode.
                installer.Detect(pages);

                Assert.Equal(LaunchAction.Uninstall, installer.Engine.PlannedAction);
                Assert.Equal("Progress", installer.ViewModel.CurrentPage.PageName);
                Assert.Equal(InstallationMode.Uninstall, installer.ViewModel.InstallationMode);
            });
        }

        [Fact]
        public void EmbeddedUninstallQuitsAfterApplyWithoutFinish()
        {
            Installer.OnOwnThread(() =>
            {
                // Embedded display with the Uninstall action. The package starts Present, and
                // detect alone carries the run through planning and apply.
                var installer = new Installer(LaunchAction.Uninstall, Display.Embedded, new StandInPackage("TelreZoPackage", PackageState.Present));
                installer.Engine.Installed = true;

                installer.Detect();

                Assert.Equal(PackageState.Absent, installer.Package.State);
                // Planning shows Progress on the hidden window; apply's end shows nothing more.
                Assert.Equal("Progress", installer.ViewModel.CurrentPage.PageName);
                // A started dispatcher shutdown shows the installer quit after apply, which is why
                // this runs on a thread of its own.
                Assert.True(installer.ViewModel.Dispatcher.HasShutdownStarted);
                Assert.Equal(0, installer.ViewModel.ExitCode);
            });
        }

        [Fact]
        public void CancelDuringApplyRollsBackAndFinishesCancelled()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer();
                var pages = TestPage.All();
                installer.Detect(pages);
                // Attached after detect, this handler asks to cancel once caching ends, so the
                // cancel arrives while apply is under way.
                installer.Application.CacheComplete += (sender, e) => installer.ViewModel.RequestCancel(false);

                installer.ViewModel.PlanAction(LaunchAction.Install);

                // Finish is current by now, so the Progress view model is taken from the page list
                // rather than from CurrentPage.
                var progress = (ProgressPageCustomViewModel)pages.Single(p => p.PageName == "Progress").DataContext;
                Assert.False(progress.IsInstallProgressTextVisible);
                // The cancel rolls the engine back and leaves the package Absent, yet the run
                // still ends on Finish, with Canceled set and exit code 1602.
                Assert.True(installer.Engine.RolledBack);
                Assert.Equal(PackageState.Absent, installer.Package.State);
                Assert.Equal("Finish", installer.ViewModel.CurrentPage.PageName);
                Assert.True(installer.ViewModel.Canceled);
                Assert.Equal(1602, installer.ViewModel.ExitCode);
            });
        }

        [Fact]
        public void CancelBeforeAnythingIsPlannedQuits()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer();
                installer.Detect();
                bool canceled = false;
                installer.ViewModel.InstallationCanceled += (sender, e) => canceled = true;

                // With nothing planned, cancelling returns true, raises InstallationCanceled,
                // plans nothing and shuts the dispatcher down with 1602.
                Assert.True(installer.ViewModel.RequestCancel(false));

                Assert.True(canceled);
                Assert.Null(installer.Engine.PlannedAction);
                Assert.True(installer.ViewModel.Dispatcher.HasShutdownStarted);
                Assert.Equal(1602, installer.ViewModel.ExitCode);
            });
        }

        [Fact]
        public void SilentInstallWalksThePagesPlansInstallAndQuits()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer(LaunchAction.Install, Display.None);
                var pages = TestPage.All();

                installer.Detect(pages);

                // With Display.None, the options page is reached and initialized exactly once on
                // the way to planning Install.
                Assert.Equal(1, pages.Single(p => p.PageName == "Options").Initialized);
                Assert.Equal(LaunchAction.Install, installer.Engine.PlannedAction);
                Assert.Equal(PackageState.Present, installer.Package.State);
                Assert.Equal(0, installer.ViewModel.ExitCode);
                Assert.True(installer.ViewModel.Dispatcher.HasShutdownStarted);
            });
        }

        [Fact]
        public void SilentRunStopsWhenAPageRefuses()
        {
            Installer.OnOwnThread(() =>
            {
                var installer = new Installer(LaunchAction.Install, Display.None);
                // This is the same newer bundle as in the detect test. In a silent run its page
                // declines, so nothing is planned and the run quits with 1602.
                installer.Engine.RelatedBundles.Add(new RelatedBundle { ProductCode = "{newer}", Version = new System.Version(9, 0), Operation = RelatedOperation.Downgrade });

                installer.Detect();

                Assert.Null(installer.Engine.PlannedAction);
                Assert.True(installer.ViewModel.Dispatcher.HasShutdownStarted);
                Assert.Equal(1602, installer.ViewModel.ExitCode);
            });
        }
    }
}
