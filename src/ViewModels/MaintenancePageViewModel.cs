/*
 * Backs the maintenance page, where the user chooses repair, uninstall or launching the program.
 * Repair and uninstall follow one sequence. They stop the service and set the installation mode.
 * Then they either plan the bundle action at once when no running apps are reported, or record the
 * pending step on RunningDocumentsPageViewModel and move to the next page.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;

namespace RenneVik.Ui.ViewModels
{
	public class MaintenancePageViewModel : MaintenanceWelcomePageViewModel
	{
		public MaintenancePageViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
		{
		}

		public MaintenancePageViewModel() : this(null)
		{

		}

		/// <summary>
		/// Each get builds a new RelayCommand, so every read of these properties returns a fresh
		/// instance.
		/// </summary>
		public ICommand RepairCommand
		{
			get
			{
				return new RelayCommand(param => { Repair(); });
			}
		}

		public ICommand UninstallCommand
		{
			get
			{
				return new RelayCommand(param => { this.Uninstall(); });
			}
		}

		public ICommand LaunchTelreZoCommand
		{
			get
			{
				return new RelayCommand(param => { this.LaunchTelreZo(); });
			}
		}

		private void Uninstall()
		{
			Model.Logger.Log("MaintenancePage: Trying to stop TelreZo service.");
			RunningDocumentsPageViewModel.StopTelreZoService(Model.Logger);

			this.MainWindowViewModel.InstallationMode = InstallationMode.Uninstall;
			if (RunningDocumentsPageViewModel.GetRunningApps(Model.Logger).Count == 0)
			{
				MainWindowViewModel.PlanAction(LaunchAction.Uninstall);
			}
			else
			{
				// The pending step is recorded before NextPage is called, so it is already set
				// when navigation happens.
				RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Uninstall;
				MainWindowViewModel.Transition = "Normal";
				NextPage();
			}
		}

		private void Repair()
		{
			Model.Logger.Log("MaintenancePage: Trying to stop TelreZo service.");
			RunningDocumentsPageViewModel.StopTelreZoService(Model.Logger);

			this.MainWindowViewModel.InstallationMode = InstallationMode.Maintenance;
			if (RunningDocumentsPageViewModel.GetRunningApps(Model.Logger).Count == 0)
			{
				MainWindowViewModel.PlanAction(LaunchAction.Repair);
			}
			else
			{
				RunningDocumentsPageViewModel.NextStep = RunningDocumentsPageViewModel.NextStepType.Repair;
				MainWindowViewModel.Transition = "Normal";
				NextPage();
			}
		}

		private void LaunchTelreZo()
		{
			try
			{
				// Unlike the finish page, this launch does not shut the installer down afterwards.
				Process.Start(Path.Combine(TelreZoInstallPath.Get(Model.Logger), Constants.TelreZoExeName));
			}
			catch (Exception)
			{
				Model.Logger.Log("Failed to start TelreZo.");
			}
		}
	}


}
