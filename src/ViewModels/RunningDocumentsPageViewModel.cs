using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using Pelreria.VisualInstaller.Utilities;
using System.Collections.Specialized;
using InstallerCommon.Ui.ViewModels;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.IO.Pipes;
using System.IO;
using System.Diagnostics;
using InstallerCommon.Ui;
using System.Windows.Threading;
using RenneVik.Ui.Analytics;

namespace RenneVik.Ui.ViewModels
{
	/// <summary>
	/// Lists running TelreZo processes. When the list empties, it continues with the step held in
	/// NextStep.
	/// </summary>
	public class RunningDocumentsPageViewModel : PageViewModelBase
	{
		/// <summary>
		/// Static and filled only on the first GetRunningApps call. Processes started after that
		/// scan are never added.
		/// </summary>
		private static ObservableCollection<RunningAppInfoViewModel> _runningApps;
		private RelayCommand _closeCommand;

		/// <summary>
		/// Static; chooses whether an emptied list leads to continuing, repair or uninstall.
		/// </summary>
		public static NextStepType NextStep = NextStepType.Continue;

		public enum NextStepType
		{
			Continue,
			Repair,
			Uninstall
		}

		private const string PipeName = "D584AB23-AA96-4B89-B983-C8CB57803033";
		private const string QuitCommand = "Quit!";

		/// <summary>
		/// Gets the close command
		/// </summary>
		public ICommand CloseCommand
		{
			get { return _closeCommand; }
		}

		/// <summary>
		/// Default constructor for the class
		/// </summary>
		/// <param name="mainViewModel">the view model of the installer</param>
		public RunningDocumentsPageViewModel(MainWindowViewModel mainViewModel)
			: base(mainViewModel)
		{
			InitCommands();

			GetRunningApps(Model.Logger).CollectionChanged += RunningApps_CollectionChanged;
		}

		/// <summary>
		/// Consturctor used for the design.
		/// </summary>
		public RunningDocumentsPageViewModel()
			: this(null)
		{
			InitCommands();
		}

		/// <summary>
		/// This method is invoked when switching to a different mode.
		/// </summary>
		/// <returns>false, if the page should not support passive mode</returns>
		public override bool OnPassiveMode()
		{
			CloseAllAppsAndWait();
			return true;
		}

		/// <summary>
		/// This method is invoked when running in silent mode.
		/// </summary>
		/// <returns>false, if the page should not support silent mode</returns>
		public override bool OnSilentMode()
		{
			CloseAllAppsAndWait();
			return true;
		}

		/// <summary>
		/// Attempts to watch for closing a running application
		/// </summary>
		/// <param name="collection">running app collection</param>
		/// <param name="p">process to be watched</param>
		/// <param name="logger">the logger</param>
		/// <param name="installPath">the installation dir of TelreZo</param>
		static void TryAddProcess(ObservableCollection<RunningAppInfoViewModel> collection, Process p, Logger logger, string installPath)
		{
			// A process that cannot be wrapped is logged and left out, so it never holds up the
			// page.
			try
			{
				collection.Add(new RunningAppInfoViewModel(p, collection, logger, installPath));
			}
			catch (Exception e)
			{
				logger.Log("Ignore listen for process " + e.Message);
			}
		}

		/// <summary>
		/// Returns the list of running application
		/// </summary>
		/// <param name="logger"></param>
		/// <returns></returns>
		public static ObservableCollection<RunningAppInfoViewModel> GetRunningApps(Logger logger)
		{
			// Only the logger of the first call is used for the scan.
			if (_runningApps == null)
			{
				_runningApps = new ObservableCollection<RunningAppInfoViewModel>();
				logger.Log("Looking for running documents");

				string installPath = TelreZoInstallPath.Get(logger);
				var telreZoProcesses = Process.GetProcessesByName("TelreZo");

                foreach (var process in telreZoProcesses)
				{
					TryAddProcess(_runningApps, process, logger, installPath);
				}
			}

			return _runningApps;
		}

		public static void StopTelreZoService(Logger logger)
		{
			try
			{
				// The pipe is contacted only while the updater process runs. Connect waits up to
				// 5000 ms and throws if it times out. Every failure is caught and logged, so
				// callers always carry on.
				int processes = Process.GetProcessesByName(Constants.TelreZoUpdaterProcessName).Count();
				if (processes > 0)
				{
					logger.Log("Found TelreZoUpdater process.");
					using (var pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
					{
						pipe.Connect(5000);
						if (pipe.IsConnected)
						{
							logger.Log("Connected to TelreZo pipe");
							// Disposing the writer flushes the quit command and closes the pipe.
							using (var writer = new StreamWriter(pipe))
							{
								writer.Write(QuitCommand);
								logger.Log("Message sent");
							}
						}
						else
						{
							logger.Log("Failed to connect to TelreZo pipe");
						}
					}
				}
				else
				{
					logger.Log("TelreZoUpdater process is not running");
				}
			}
			catch (Exception ex)
			{
				logger.Log("Failed to stop TelreZoUpdater " + ex.ToString());
			}
		}

		/// <summary>
		/// Inits the commands
		/// </summary>
		private void InitCommands()
		{
			_closeCommand = new RelayCommand(param => CloseAllRunningApps());			
		}

		/// <summary>
		/// Closes all running applications synchronously.
		/// </summary>
		private void CloseAllAppsAndWait()
		{
			StopTelreZoService(Model.Logger); 
			CloseAllRunningApps();

			// Waits with no timeout, so passive and silent runs block until the updater and every
			// listed app have exited.
			foreach (var p in Process.GetProcessesByName(Constants.TelreZoUpdaterProcessName))
			{
				p.WaitForExit();
			}

			foreach (var runningViewModel in GetRunningApps(Model.Logger))
			{
				runningViewModel.WaitForExit();
			}
		}

		/// <summary>
		/// Closes all running applications
		/// </summary>
		private void CloseAllRunningApps()
		{
			StopTelreZoService(Model.Logger);
			Model.Logger.Log("Closing all running apps");

			foreach (var viewModel in GetRunningApps(Model.Logger))
			{
				viewModel.TryClose(Model.Logger);
			}
		}

		private void RunningApps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Acts only when the last entry is removed. The step runs on the UI dispatcher, so the
			// page changes happen on the UI thread.
			if (_runningApps.Count == 0)
			{
				Model.Logger.Log("All documents were closed.");

				System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
					{
						if (NextStep == NextStepType.Continue)
						{
							// Installer data is written into bundle variables and awaited before
							// moving to the next page.
							await new InstallerDataToBundle(Model.Logger, new TelreZoInstallerAnalytics(),
								"https://installer-data.example/api/installator-data?iid={0}",
								"https://installer-data-test.example/api/installator-data?iid={0}").Write(name => ReadVariableFromBundle(name),
								(name, value) => WriteVariableToBundle(name, value, false));

							NextCommand.Execute(null);
						}
						else if (NextStep == NextStepType.Repair)
						{
							MainWindowViewModel.PageStateMachine.SetPage("Progress", "Normal");
							MainWindowViewModel.InstallationMode = InstallationMode.Repair;
							MainWindowViewModel.PlanAction(LaunchAction.Repair);
						}
						else
						{
							MainWindowViewModel.InstallationMode = InstallationMode.Uninstall;
							MainWindowViewModel.PageStateMachine.SetPage("Progress", "Normal");
							MainWindowViewModel.PlanAction(LaunchAction.Uninstall);
						}
					}));
			}
		}
	}
}
