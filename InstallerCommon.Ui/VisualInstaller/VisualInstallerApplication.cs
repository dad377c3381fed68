using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.Base.UI;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The class Burn starts: BootstrapperCore.config names the assembly, whose
    /// BootstrapperApplication attribute names this class.
    /// </summary>
    public class VisualInstallerApplication : BootstrapperApplication
    {
        [ImportMany]
        public IEnumerable<IBootstrapperPage> Pages { get; set; }

        [Import]
        public IBootstrapperMainWindow MainWindow { get; set; }

        /// <summary>
        /// Builds the window and its pages, detects, shows the window unless Burn runs without
        /// UI, and runs the UI until the installer quits.
        /// </summary>
        protected override void Run()
        {
            var model = new Model(this);
            model.Logger.Log("Starting the installer UI.");

            // The window and pages need the WPF application before MEF creates them.
            new Application();
            using (var catalog = new DirectoryCatalog(Model.BootstrapperFolder))
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeParts(this);
            }

            var viewModel = new MainWindowViewModel(this, model, MainWindow, Pages);

            MainWindow.ThemeBase = ThemeBase.Light;
            MainWindow.AccentColor = null;
            MainWindow.AccentContrastColor = null;
            MainWindow.Theme = SystemParameters.HighContrast ? Theme.HighContrast : Theme.Default;

            Window window = MainWindow.Window;
            window.DataContext = viewModel;
            viewModel.WindowHandle = new WindowInteropHelper(window).EnsureHandle();
            window.Closed += (sender, e) => viewModel.Quit();

            viewModel.Detect();

            if (!viewModel.Silent)
            {
                window.Show();
            }

            Dispatcher.Run();
            Engine.Quit(viewModel.ExitCode);
        }
    }
}
