using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using InstallerCommon.Ui.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller.Status;

namespace Pelreria.VisualInstaller
{
    /// <summary>
    /// The window's view model: it follows Burn through detect, plan and apply, holds the
    /// current page and answers cancel. Burn's callbacks come on Burn's thread and are handed
    /// to the UI dispatcher.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// ERROR_INSTALL_USEREXIT: the exit code of a cancelled run.
        /// </summary>
        private const int ErrorInstallUserExit = 1602;

        private bool installed;
        private bool newerVersionInstalled;
        private bool applyCompleted;

        public MainWindowViewModel(BootstrapperApplication bootstrapper, Model model, IBootstrapperMainWindow mainWindow, IEnumerable<IBootstrapperPage> pages)
        {
            Bootstrapper = bootstrapper;
            Model = model;
            MainWindow = mainWindow;
            Dispatcher = Dispatcher.CurrentDispatcher;
            ExitCode = ErrorInstallUserExit;
            StatusInfo = new StatusInfo(bootstrapper.Command.Action, Path.Combine(Model.BootstrapperFolder, "BootstrapperApplicationData.xml"));
            LocalizationReader = new LocalizationReader(this);
            PageStateMachine = new PageStateMachine(this, pages);

            bootstrapper.DetectBegin += (sender, e) => installed = e.Installed;
            bootstrapper.DetectRelatedBundle += (sender, e) => newerVersionInstalled |= e.Operation == RelatedOperation.Downgrade;
            bootstrapper.DetectPackageComplete += Bootstrapper_DetectPackageComplete;
            bootstrapper.PlanComplete += Bootstrapper_PlanComplete;
            bootstrapper.Error += Bootstrapper_Error;
            bootstrapper.ApplyComplete += (sender, e) => OnUiThread(() => ApplyComplete(e.Status));

            bootstrapper.CachePackageBegin += AnswerCancel;
            bootstrapper.CacheAcquireProgress += AnswerCancel;
            bootstrapper.ExecutePackageBegin += AnswerCancel;
            bootstrapper.ExecuteProgress += AnswerCancel;
            bootstrapper.Progress += AnswerCancel;
        }

        public BootstrapperApplication Bootstrapper { get; private set; }

        public Model Model { get; private set; }

        public IBootstrapperMainWindow MainWindow { get; private set; }

        /// <summary>
        /// The UI thread's dispatcher.
        /// </summary>
        public Dispatcher Dispatcher { get; private set; }

        /// <summary>
        /// The window Burn parents its prompts to.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        public StatusInfo StatusInfo { get; private set; }

        public ILocalizationReader LocalizationReader { get; private set; }

        public PageStateMachine PageStateMachine { get; private set; }

        public InstallationMode InstallationMode { get; set; }

        public bool Canceled { get; set; }

        /// <summary>
        /// 0 when apply succeeded, 1602 when the run was cancelled, else the failing HRESULT.
        /// </summary>
        public int ExitCode { get; set; }

        public IBootstrapperPage CurrentPage
        {
            get { return GetValue(() => CurrentPage); }
            set { SetValue(() => CurrentPage, value); }
        }

        /// <summary>
        /// How the page host brings in the next page: "Normal" animates it.
        /// </summary>
        public string Transition
        {
            get { return GetValue(() => Transition); }
            set { SetValue(() => Transition, value); }
        }

        /// <summary>
        /// True when Burn runs without UI: silent, or embedded in another bundle's run.
        /// </summary>
        internal bool Silent
        {
            get { return Bootstrapper.Command.Display == Display.None || Bootstrapper.Command.Display == Display.Embedded; }
        }

        /// <summary>
        /// True once an action was planned in this run.
        /// </summary>
        internal bool Planned { get; private set; }

        public event EventHandler<InstallationCanceledEventArgs> InstallationCanceled;

        /// <summary>
        /// The bundle variable's value, or an empty string when the bundle has none.
        /// </summary>
        public string ReadVariableFromBundle(string name)
        {
            return Bootstrapper.Engine.StringVariables.Contains(name) ? Bootstrapper.Engine.StringVariables[name] : string.Empty;
        }

        /// <summary>
        /// Sets the bundle variable and logs it; the value itself only when logValue is true.
        /// </summary>
        public void WriteVariableToBundle(string name, string value, bool logValue = true)
        {
            Bootstrapper.Engine.StringVariables[name] = value;
            Model.Logger.Log("Bundle variable " + name + " set" + (logValue ? " to '" + value + "'" : string.Empty));
        }

        /// <summary>
        /// Has Burn detect. Its DetectComplete handler is added here, after the window's own, so
        /// the window's checks run before the first page is chosen.
        /// </summary>
        public void Detect()
        {
            Bootstrapper.DetectComplete += (sender, e) => OnUiThread(DetectComplete);
            Bootstrapper.Engine.Detect(WindowHandle);
        }

        /// <summary>
        /// Shows the progress page and has Burn plan the action; apply follows when planning
        /// succeeds. A run plans once, so a second request is only logged.
        /// </summary>
        public void PlanAction(LaunchAction action)
        {
            if (Planned)
            {
                Model.Logger.Log("Already planned; " + action + " is not planned again.");
                return;
            }

            Planned = true;
            Model.Logger.Log("Planning " + action);
            PageStateMachine.SetPage("Progress", "Normal");
            Bootstrapper.Engine.Plan(action);
        }

        /// <summary>
        /// Cancels the run, after asking when showConfirmationMessage is true (No returns false).
        /// A planned action is cancelled through Burn's callbacks and rolled back; with nothing
        /// planned, or once apply has ended, the installer quits.
        /// </summary>
        public bool RequestCancel(bool showConfirmationMessage)
        {
            if (applyCompleted)
            {
                Quit();
                return true;
            }

            if (showConfirmationMessage && !ConfirmCancel())
            {
                return false;
            }

            Model.Logger.Log("Installation canceled by the user.");
            Canceled = true;
            InstallationCanceled?.Invoke(this, new InstallationCanceledEventArgs());

            if (!Planned)
            {
                Quit();
            }

            return true;
        }

        /// <summary>
        /// Stops the UI dispatcher, which ends Run; Run then gives Burn the exit code.
        /// </summary>
        public void Quit()
        {
            Model.Logger.Log("Quitting with exit code " + ExitCode);
            Dispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        private void OnUiThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(DispatcherPriority.Send, action);
            }
        }

        private bool ConfirmCancel()
        {
            return MessageBox.Show(LocalizationReader.GetString("CancelConfirmationMessage"),
                                   LocalizationReader.GetString("TelreZoSetupMessage"),
                                   MessageBoxButton.YesNo) == MessageBoxResult.Yes;
        }

        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            var package = StatusInfo.GetPackageById(e.PackageId);
            if (package != null)
            {
                package.InitialState = e.State;
            }
        }

        /// <summary>
        /// A newer installed version gets its own page; an installed bundle, or Burn started to
        /// uninstall or repair, gets maintenance; otherwise the install pages. Nothing starts
        /// when a check of the window has already stopped the installer.
        /// </summary>
        private void DetectComplete()
        {
            if (Dispatcher.HasShutdownStarted)
            {
                return;
            }

            LaunchAction action = Bootstrapper.Command.Action;
            string sequence = "Install";
            InstallationMode = InstallationMode.Install;

            if (newerVersionInstalled)
            {
                sequence = "NewerVersion";
            }
            else if (installed || action == LaunchAction.Uninstall || action == LaunchAction.Repair)
            {
                sequence = "Maintenance";
                InstallationMode = action == LaunchAction.Uninstall ? InstallationMode.Uninstall : InstallationMode.Repair;
            }

            Model.Logger.Log("Detect complete: " + sequence + " pages, mode " + InstallationMode);
            PageStateMachine.Start(sequence);
        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status < 0)
            {
                OnUiThread(() => ApplyComplete(e.Status));
                return;
            }

            Bootstrapper.Engine.Apply(WindowHandle);
        }

        /// <summary>
        /// Keeps the failing package and Burn's message for the error page.
        /// </summary>
        private void Bootstrapper_Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            Model.Logger.Log("Error " + e.ErrorCode + " in package '" + e.PackageId + "': " + e.ErrorMessage);
            StatusInfo.FinalResult.PackageId = e.PackageId;
            StatusInfo.FinalResult.ErrorCode = e.ErrorCode;

            var package = StatusInfo.GetPackageById(e.PackageId);
            if (package != null)
            {
                package.InstallResult = new InstallResult { ErrorMessage = e.ErrorMessage };
            }
            else
            {
                StatusInfo.FinalResult.ErrorMessage = e.ErrorMessage;
            }

            AnswerCancel(sender, e);
        }

        private void AnswerCancel(object sender, ResultEventArgs e)
        {
            if (Canceled)
            {
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Shows Finish (done or cancelled) or FinishError; silent, embedded and passive runs quit.
        /// </summary>
        private void ApplyComplete(int status)
        {
            applyCompleted = true;
            if (status < 0 && StatusInfo.FinalResult.ErrorCode == 0)
            {
                StatusInfo.FinalResult.ErrorCode = status;
            }

            ExitCode = Canceled ? ErrorInstallUserExit : status;
            Model.Logger.Log("Apply complete with status " + status);

            if (Silent || Bootstrapper.Command.Display == Display.Passive)
            {
                Quit();
            }
            else
            {
                PageStateMachine.SetPage(status < 0 && !Canceled ? "FinishError" : "Finish", "Normal");
            }
        }
    }
}
