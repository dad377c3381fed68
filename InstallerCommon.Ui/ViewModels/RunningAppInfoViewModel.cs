using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller.Utilities;

namespace InstallerCommon.Ui.ViewModels
{
    /// <summary>
    /// A running TelreZo process that must close before setup goes on. It removes itself from
    /// its collection, on the dispatcher that made it, when the process exits.
    /// </summary>
    public class RunningAppInfoViewModel : ViewModelBase
    {
        private readonly Process process;

        /// <summary>
        /// Throws when the process does not run from under installPath: it is not this TelreZo.
        /// </summary>
        public RunningAppInfoViewModel(Process process, ObservableCollection<RunningAppInfoViewModel> collection, Logger logger, string installPath)
        {
            string fileName = process.MainModule.FileName;
            string folder = Path.GetFullPath(installPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(fileName).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(fileName + " is not under " + installPath);
            }

            this.process = process;
            Title = process.MainWindowTitle;

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            process.EnableRaisingEvents = true;
            process.Exited += (sender, e) => dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                logger.Log("Closed: " + fileName);
                collection.Remove(this);
            }));
        }

        /// <summary>
        /// The title of the process's main window.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Asks the process to close its main window.
        /// </summary>
        public void TryClose(Logger logger)
        {
            logger.Log("Closing " + Title + ": " + process.CloseMainWindow());
        }

        public void WaitForExit()
        {
            process.WaitForExit();
        }
    }
}
