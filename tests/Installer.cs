using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using System.Threading;
using BurnStandIn;
using InstallerCommon.Ui.ViewModels;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller;
using RenneVik.Ui.ViewModels;
using Xunit;

// The tests share static state of the installer (running apps, analytics), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenneVik.Ui.Tests
{
    /// <summary>
    /// The real bootstrapper application, made by WiX's factory over the Burn stand-in, with
    /// test pages in place of the WPF pages, which Mono can't load.
    /// </summary>
    internal sealed class Installer
    {
        public Installer(LaunchAction action = LaunchAction.Install, Display display = Display.Full, StandInPackage package = null)
        {
            Package = package ?? new StandInPackage("TelreZoPackage");
            Engine = new BurnEngine(Package);
            Engine.Variables["ProgramFiles64Folder"] = Path.GetTempPath();
            Engine.Variables["InstallFolder"] = "[ProgramFiles64Folder]TelreZo";
            Engine.Variables["VersionNT"] = new Version(10, 0);
            Application = (BootstrapperApplication)Engine.CreateApplication(action, display);

            // The scan for running TelreZo windows is kept for the process; each test scans anew.
            typeof(RunningDocumentsPageViewModel).GetField("_runningApps", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Continue;
        }

        public StandInPackage Package { get; private set; }

        public BurnEngine Engine { get; private set; }

        public BootstrapperApplication Application { get; private set; }

        public MainWindowViewModel ViewModel { get; private set; }

        /// <summary>
        /// The main view model over the pages, without detecting.
        /// </summary>
        public MainWindowViewModel Create(params TestPage[] pages)
        {
            ViewModel = new MainWindowViewModel(Application, new Model(Application), null, pages.Length == 0 ? TestPage.All() : pages);
            return ViewModel;
        }

        /// <summary>
        /// Creates the main view model and detects, as Run does.
        /// </summary>
        public MainWindowViewModel Detect(params TestPage[] pages)
        {
            Create(pages);
            ViewModel.Detect();
            return ViewModel;
        }

        public T Page<T>()
        {
            return (T)ViewModel.CurrentPage.DataContext;
        }

        /// <summary>
        /// Runs a test on a thread of its own, whose dispatcher the installer may shut down.
        /// </summary>
        public static void OnOwnThread(Action test)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try { test(); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception("Test failed on its thread", failure);
            }
        }
    }

    /// <summary>
    /// A page like the product's: named as they are, with the real view model. Finish has the
    /// base view model: FinishPageCustomViewModel's constructor calls into WPF.
    /// </summary>
    internal sealed class TestPage : IBootstrapperPage
    {
        private readonly Func<MainWindowViewModel, object> createModel;
        private readonly Func<TestPage, bool> beforeShow;

        public TestPage(string pageName, Func<MainWindowViewModel, object> createModel, Func<TestPage, bool> beforeShow = null)
        {
            PageName = pageName;
            this.createModel = createModel;
            this.beforeShow = beforeShow;
        }

        public string PageName { get; private set; }

        public object DataContext { get; private set; }

        public MainWindowViewModel MainViewModel { get; private set; }

        public int Initialized { get; private set; }

        /// <summary>
        /// The install, maintenance and newer-version pages, as the product has them.
        /// MaintenanceWelcome does what MaintenanceWelcomePage does when hidden: plans uninstall.
        /// </summary>
        public static TestPage[] All()
        {
            return new[]
            {
                new TestPage("InstallWelcome", vm => new WelcomePageViewModel(vm)),
                new TestPage("Options", vm => new OptionsPageViewModel(vm)),
                new TestPage("Progress", vm => new ProgressPageCustomViewModel(vm)),
                new TestPage("Finish", vm => new FinishPageViewModel(vm)),
                new TestPage("FinishError", vm => new FinishErrorPageCustomViewModel(vm, "TelreZo")),
                new TestPage("MaintenanceWelcome", vm => new MaintenancePageViewModel(vm), page =>
                {
                    var model = (MaintenancePageViewModel)page.DataContext;
                    if (!model.IsPageVisible && model.InstallationMode == Pelreria.VisualInstaller.Status.InstallationMode.Uninstall)
                    {
                        page.MainViewModel.PlanAction(LaunchAction.Uninstall);
                    }

                    return model.IsPageVisible;
                }),
                new TestPage("NewerVersionInstalled", vm => new NewerVersionInstalledPageViewModel(vm)),
            };
        }

        public void Initialize(MainWindowViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            DataContext = createModel(mainViewModel);
            Initialized++;
        }

        public bool OnSilentInstall()
        {
            return ((PageViewModelBase)DataContext).OnSilentMode();
        }

        public bool OnPassiveInstall()
        {
            return ((PageViewModelBase)DataContext).OnPassiveMode();
        }

        public bool OnBeforeShowPage()
        {
            return beforeShow == null || beforeShow(this);
        }
    }
}
