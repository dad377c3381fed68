using System.Windows.Input;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.Base.MVVM;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The progress page: the phase, the package being worked on and the overall progress,
    /// from Burn's cache and execute callbacks.
    /// </summary>
    public class ProgressPageViewModel : PageViewModelBase
    {
        private int cacheProgress;
        private int executeProgress;

        public ProgressPageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            CloseCommand = new RelayCommand(param => MainWindowViewModel.RequestCancel(true));

            Bootstrapper.CachePackageBegin += (sender, e) => SetPhase("ProgressPage_PhaseCaching", e.PackageId);
            Bootstrapper.ExecutePackageBegin += (sender, e) => SetPhase("ProgressPage_PhaseExecuting", e.PackageId);
            Bootstrapper.CacheAcquireProgress += (sender, e) => SetProgress(e.OverallPercentage, executeProgress);
            Bootstrapper.ExecuteProgress += (sender, e) => SetProgress(cacheProgress, e.OverallPercentage);
        }

        public string PhaseName
        {
            get { return GetValue(() => PhaseName); }
            set { SetValue(() => PhaseName, value); }
        }

        /// <summary>
        /// "Package: " and the package's display name.
        /// </summary>
        public string PackageName
        {
            get { return GetValue(() => PackageName); }
            set { SetValue(() => PackageName, value); }
        }

        /// <summary>
        /// 0 to 100: caching and executing count half each.
        /// </summary>
        public int Progress
        {
            get { return GetValue(() => Progress); }
            set { SetValue(() => Progress, value); }
        }

        /// <summary>
        /// Asks whether to cancel the running action.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        private void SetPhase(string phaseId, string packageId)
        {
            var package = MainWindowViewModel.StatusInfo.GetPackageById(packageId);
            PhaseName = LocalizationReader.GetString(phaseId);
            PackageName = "Package: " + (package != null ? package.DisplayName : packageId);
        }

        private void SetProgress(int cache, int execute)
        {
            cacheProgress = cache;
            executeProgress = execute;
            Progress = (cache + execute) / 2;
        }
    }
}
