using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Pelreria.Base.MVVM;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// Runs the system checks of InstallerConfiguration.xml, each a Burn condition, away from
    /// the UI thread. Next is enabled when all pass; otherwise their messages are shown with
    /// Refresh.
    /// </summary>
    public class SystemValidationPageViewModel : PageViewModelBase
    {
        private Task validation;

        public SystemValidationPageViewModel(MainWindowViewModel mainWindowViewModel) : base(mainWindowViewModel)
        {
            RefreshCommand = new RelayCommand(param => Validate());
            Validate();
        }

        public bool NextEnabled
        {
            get { return GetValue(() => NextEnabled); }
            private set { SetValue(() => NextEnabled, value); }
        }

        public bool RefreshButtonEnabled
        {
            get { return GetValue(() => RefreshButtonEnabled); }
            private set { SetValue(() => RefreshButtonEnabled, value); }
        }

        /// <summary>
        /// The messages of the failed checks, one a line.
        /// </summary>
        public string FailedChecks
        {
            get { return GetValue(() => FailedChecks); }
            private set { SetValue(() => FailedChecks, value); }
        }

        public string ButtonCancelText
        {
            get { return GetValue(() => ButtonCancelText); }
            set { SetValue(() => ButtonCancelText, value); }
        }

        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Waits for the checks; the run goes on only when all passed.
        /// </summary>
        public override bool OnSilentMode()
        {
            validation.Wait();
            return NextEnabled;
        }

        public override bool OnPassiveMode()
        {
            return OnSilentMode();
        }

        private void Validate()
        {
            RefreshButtonEnabled = false;
            validation = Task.Run(() =>
            {
                var failed = Model.Configuration.SystemChecks
                    .Where(check => !Bootstrapper.Engine.EvaluateCondition(check.Condition))
                    .Select(check => LocalizationReader.GetString(check.MessageId))
                    .ToList();

                Model.Logger.Log("System checks: " + failed.Count + " failed.");
                FailedChecks = string.Join("\n", failed);
                NextEnabled = failed.Count == 0;
                RefreshButtonEnabled = failed.Count > 0;
            });
        }
    }
}
