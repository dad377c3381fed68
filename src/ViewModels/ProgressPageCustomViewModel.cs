using System.ComponentModel;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RenneVik.Ui.Analytics;

namespace RenneVik.Ui.ViewModels
{
	/// <summary>
	/// Progress page for install, repair and uninstall. Titles and texts are picked from
	/// InstallationMode once, at construction.
	/// </summary>
	public class ProgressPageCustomViewModel : ProgressPageViewModel
	{
		private const string TelreZoPackageName = "Package: TelreZo";

		public ProgressPageCustomViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
		{
			mainViewModel.InstallationCanceled += InstallationCanceled;
			// Cancel becomes available only after caching completes. The handler unsubscribes
			// itself, so it runs once.
			Bootstrapper.CacheComplete += Bootstrapper_CacheComplete;
			PropertyChanged += ProgressPageCustomViewModel_PropertyChanged;

			Title = InstallationMode == InstallationMode.Uninstall ? LocalizationReader.GetString("ProgressPage_UninstallTitle") : 
																	LocalizationReader.GetString("TelreZoInstallPageTitle");
			InstallProgressText = LocalizationReader.GetString("TelreZoInstallProgressText");
			
			if (InstallationMode == InstallationMode.Repair)
			{
				InstallProgressTitle = LocalizationReader.GetString("TelreZoRepairing");
			}
			else if (InstallationMode == InstallationMode.Uninstall)
			{
				InstallProgressTitle = LocalizationReader.GetString("TelreZoUninstalling");
			}

			// The static progress text appears only for installs. Repair and uninstall show their
			// own title instead.
			IsInstallProgressTextVisible = InstallationMode == InstallationMode.Install;
		}

		private void Bootstrapper_CacheComplete(object sender, CacheCompleteEventArgs e)
		{
			Bootstrapper.CacheComplete -= Bootstrapper_CacheComplete;

			IsCancellationAllowed = true;
		}
		
		private void ProgressPageCustomViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A change to either phase or package alters CustomPackageMessage, so it is
			// re-announced. The message is hidden only while the main TelreZo package is in
			// progress; any other name, including null, shows it.
			if (e.PropertyName == "PhaseName" || e.PropertyName == "PackageName")
			{
				OnPropertyChanged("CustomPackageMessage");
				if (PackageName != ProgressPageCustomViewModel.TelreZoPackageName)
				{
					ShouldShowCustomPackageMessage = true;
				}
				else
				{
					ShouldShowCustomPackageMessage = false;
				}
			}
		}

		/// <summary>
		/// Gets the custom package message.
		/// </summary>
		public string CustomPackageMessage
		{
			get
			{
				return PhaseName + " " + PackageName;
			}
		}

		/// <summary>
		/// Gets the install progress text for install.
		/// </summary>
		public string InstallProgressText
		{
			get
			{
				return GetValue(() => InstallProgressText);
			}
			set
			{
				SetValue(() => InstallProgressText, value);
			}
		}

		/// <summary>
		/// Gets the install progress title for uninstall
		/// </summary>
		public string InstallProgressTitle
		{
			get
			{
				return GetValue(() => InstallProgressTitle);
			}
			set
			{
				SetValue(() => InstallProgressTitle, value);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the static install progress text is visible.
		/// </summary>
		public bool IsInstallProgressTextVisible
		{
			get
			{
				return GetValue(() => IsInstallProgressTextVisible);

			}
			set
			{
				SetValue(() => IsInstallProgressTextVisible, value);
			}
		}

		/// <summary>
		/// If cancelling operations are allowed
		/// </summary>
		public bool IsCancellationAllowed
		{
			get
			{
				return GetValue(() => IsCancellationAllowed);

			}
			set
			{
				SetValue(() => IsCancellationAllowed, value);
			}
		}

		/// <summary>
		/// Indicates whether the custom package message should be shown
		/// </summary>
		public bool ShouldShowCustomPackageMessage
		{
			get
			{
				return GetValue(() => ShouldShowCustomPackageMessage);
			}
			set
			{
				SetValue(() => ShouldShowCustomPackageMessage, value);
			}
		}

		/// <summary>
		/// Every mode logs the cancel. Install hides the static text, while repair and uninstall
		/// switch the text and title to cancelling strings. Any other mode does nothing.
		/// </summary>
		void InstallationCanceled(object sender, InstallationCanceledEventArgs e)
		{
			if (InstallationMode == InstallationMode.Install)
			{
				IsInstallProgressTextVisible = false;
				TelreZoInstallerAnalytics.TrackInstallationCancel(MainWindowViewModel.InstallationMode);
			}
			else if (InstallationMode == InstallationMode.Uninstall)
			{
				InstallProgressText = LocalizationReader.GetString("UninstallCanceledText");
				InstallProgressTitle = LocalizationReader.GetString("ProgressPage_TitleCancelling");
				TelreZoInstallerAnalytics.TrackInstallationCancel(MainWindowViewModel.InstallationMode);
			}
			else if (InstallationMode == InstallationMode.Repair)
			{
				InstallProgressText = LocalizationReader.GetString("RepairCanceledText");
				InstallProgressTitle = LocalizationReader.GetString("ProgressPage_TitleCancelling");
				TelreZoInstallerAnalytics.TrackInstallationCancel(MainWindowViewModel.InstallationMode);
			}
		}
	}
}
