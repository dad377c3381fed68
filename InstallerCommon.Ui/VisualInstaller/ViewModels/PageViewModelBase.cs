using System.Windows.Input;
using InstallerCommon.Ui.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller.Status;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// Base of the page view models: what they share of the main view model, the page title and
    /// the command that moves to the next page.
    /// </summary>
    public class PageViewModelBase : ViewModelBase
    {
        public PageViewModelBase(MainWindowViewModel mainWindowViewModel)
        {
            MainWindowViewModel = mainWindowViewModel;
            NextCommand = new RelayCommand(param => NextPage());
        }

        public MainWindowViewModel MainWindowViewModel { get; private set; }

        public Model Model
        {
            get { return MainWindowViewModel.Model; }
        }

        public BootstrapperApplication Bootstrapper
        {
            get { return MainWindowViewModel.Bootstrapper; }
        }

        public ILocalizationReader LocalizationReader
        {
            get { return MainWindowViewModel.LocalizationReader; }
        }

        public InstallationMode InstallationMode
        {
            get { return MainWindowViewModel.InstallationMode; }
        }

        public string Title
        {
            get { return GetValue(() => Title); }
            set { SetValue(() => Title, value); }
        }

        public ICommand NextCommand { get; private set; }

        public string ReadVariableFromBundle(string name)
        {
            return MainWindowViewModel.ReadVariableFromBundle(name);
        }

        public void WriteVariableToBundle(string name, string value, bool logValue = true)
        {
            MainWindowViewModel.WriteVariableToBundle(name, value, logValue);
        }

        public void NextPage()
        {
            MainWindowViewModel.PageStateMachine.NextPage();
        }

        /// <summary>
        /// Called in a silent run; false stops it.
        /// </summary>
        public virtual bool OnSilentMode()
        {
            return true;
        }

        /// <summary>
        /// Called in a passive run; false stops it.
        /// </summary>
        public virtual bool OnPassiveMode()
        {
            return true;
        }
    }
}
