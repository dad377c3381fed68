using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.VisualInstaller.Status;
using Pelreria.VisualInstaller.Utilities.PathValidators;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The install folder and the start of installation.
    /// </summary>
    public class InstallWelcomePageViewModel : PageViewModelBase
    {
        private const string InstallFolderVariableName = "InstallFolder";

        /// <summary>
        /// InstallDir starts as the bundle's InstallFolder, the product's folder under Program
        /// Files.
        /// </summary>
        public InstallWelcomePageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            InstallDir = Bootstrapper.Engine.FormatString(ReadVariableFromBundle(InstallFolderVariableName));
        }

        /// <summary>
        /// Setting the folder writes it to the bundle's InstallFolder and validates it.
        /// </summary>
        public string InstallDir
        {
            get { return GetValue(() => InstallDir); }
            set
            {
                WriteVariableToBundle(InstallFolderVariableName, value);
                var validator = new DiskSpaceCalculator(MainWindowViewModel);
                PathValidationError = validator.Validate(value) ? string.Empty : validator.ErrorMessage;
                SetValue(() => InstallDir, value);
            }
        }

        /// <summary>
        /// Why InstallDir is not a usable folder; empty when it is.
        /// </summary>
        public string PathValidationError
        {
            get { return GetValue(() => PathValidationError); }
            private set { SetValue(() => PathValidationError, value); }
        }

        public string ButtonPreviousText
        {
            get { return GetValue(() => ButtonPreviousText); }
            set { SetValue(() => ButtonPreviousText, value); }
        }

        public void LaunchInstallation()
        {
            MainWindowViewModel.InstallationMode = InstallationMode.Install;
            MainWindowViewModel.PlanAction(LaunchAction.Install);
        }
    }
}
