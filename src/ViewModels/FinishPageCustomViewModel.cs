/*
 * Backs the final installer page. The constructor picks the title and subtitle from whether the
 * run was canceled, the installation mode and, after a run that was not canceled, the main
 * window's .NET check, and then builds the two commands exposed to the view. Both launch paths
 * find the program folder through TelreZoInstallPath and log, rather than throw, when a process
 * cannot be started. Finishing an uninstall may open the survey before the close command runs.
 */
using System;
using Pelreria.VisualInstaller;
using Pelreria.Base.MVVM;
using System.Diagnostics;
using System.Windows.Input;
using System.IO;
using System.Windows;
using Pelreria.VisualInstaller.Status;

namespace RenneVik.Ui.ViewModels
{
	public class FinishPageCustomViewModel : FinishPageViewModel
	{
		private RelayCommand launchTelreZoCommand;
		private RelayCommand finalizeUninstallationCommand;

		private const string SurveyAddress = "https://feedback.example/survey";

		public FinishPageCustomViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
		{
			// On cancel, Install mode sets both title and subtitle, while Uninstall and
			// Maintenance change only the subtitle and keep the base title.
			if (mainViewModel.Canceled)
			{
				if (this.InstallationMode == InstallationMode.Install)
				{
					Title = LocalizationReader.GetString("FinishPage_CancelledText");
					Subtitle = LocalizationReader.GetString("InstallationCanceledText");
				}
				else if (this.InstallationMode == InstallationMode.Uninstall)
				{
					Subtitle = LocalizationReader.GetString("UninstallationCanceledText");
				}
				else if (this.InstallationMode == InstallationMode.Maintenance)
				{
					Subtitle = LocalizationReader.GetString("RepairCanceledFinishText");
				}
			}
			else
			{
				// Any main window other than a MainWindow is not activated and leaves
				// WasDotNetVersionLessThan48 false.
				var mainWindow = mainViewModel.MainWindow as MainWindow;
				if (mainWindow != null)
				{
					mainWindow.Activate();
					WasDotNetVersionLessThan48 = mainWindow.IsDotNetVersionLessThan48;
				}
				// The window lookup above has to run first, because it is the only place that sets
				// this flag.
				if (WasDotNetVersionLessThan48)
				{
					Title = LocalizationReader.GetString("AlmostThereMessage");
				}
				else
				{
					Title = LocalizationReader.GetString("TelreZoFinishPageTitle");
				}

				Subtitle = LocalizationReader.GetString("PdfExtraFinishPage_SubtitleInstallComplete");
			}

			// Commands are built last, so the two command properties return null until the
			// constructor reaches this call.
			InitCommands();
		}

		public ICommand LaunchTelreZoCommand
		{
			get
			{
				return launchTelreZoCommand;
			}
		}

		public ICommand FinalizeUninstallationCommand
		{
			get
			{
				return finalizeUninstallationCommand;
			}
		}

		public bool WasDotNetVersionLessThan48 { get; private set; }

		internal void StartAutoUpdater()
		{
			string autoUpdateLocation = null;
			try
			{
				// autoUpdateLocation is declared outside the try so the log can show the path when
				// Process.Start fails. It stays null if the path lookup or Path.Combine throws.
				autoUpdateLocation = Path.Combine(TelreZoInstallPath.Get(Model.Logger), Constants.TelreZoUpdaterExeName);
				Process.Start(autoUpdateLocation);
			}
			catch (Exception ex)
			{
				Model.Logger.Log($"Failed to start AutoUpdater with exception {ex}. Path: {autoUpdateLocation}");
			}
		}

		internal void ShowSurvey()
		{
			if (InstallationMode == InstallationMode.Uninstall && !MainWindowViewModel.Canceled)
			{
				try
				{
					Process.Start(SurveyAddress);
				}
				catch
				{
					Model.Logger.Log("Failed to open TelreZo survey.");
				}
			}
		}

		private void InitCommands()
		{
			launchTelreZoCommand = new RelayCommand(param => { this.LaunchTelreZo(); });
			finalizeUninstallationCommand = new RelayCommand(param => { this.FinalizeUninstallation(); });
		}

		private void FinalizeUninstallation()
		{
			ShowSurvey();
			CloseCommand.Execute(null);
		}

		private void LaunchTelreZo()
		{
			try
			{
				Process.Start(Path.Combine(TelreZoInstallPath.Get(Model.Logger), Constants.TelreZoExeName));
				// Shutdown is reached only when Process.Start returned without throwing, so a
				// failed launch leaves the installer open.
				Application.Current.Shutdown();
			}
			catch (Exception)
			{
				Model.Logger.Log("Failed to start TelreZo.");
			}
		}
	}
}
