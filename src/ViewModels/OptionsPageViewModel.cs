using System;
using System.IO;
using System.Windows.Input;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller;
using Pelreria.VisualInstaller.Status;
using Pelreria.VisualInstaller.Utilities;
using Pelreria.VisualInstaller.Utilities.PathValidators;
using InstallerCommon.Ui;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Environment = System.Environment;
using InstallerCommon.Ui.Utils;
using RenneVik.Ui.Analytics;
using System.ComponentModel;

namespace RenneVik.Ui.ViewModels
{
	/// <summary>
	/// Settings page shown after the welcome page. It holds the shortcut choices, the install
	/// folder check and the required-size text. Install either starts installation directly or
	/// moves on to the running-apps page.
	/// </summary>
	public class OptionsPageViewModel : InstallWelcomePageViewModel
	{
		internal const string TelreZoPackageId = "TelreZoPackage"; 

		private RelayCommand _installCommand;
		private RelayCommand _backCommand;
		
		public bool isAbleToInstall = false;
		private bool isDriveSpaceOverflow;

		/// <summary>
		/// Constructor used for design
		/// </summary>
		public OptionsPageViewModel() : this(null)
		{
			InitCommands();
		}

		/// <summary>
		/// Default constructor for the class
		/// </summary>
		/// <param name="mainViewModel">the view model of the installer</param>
		public OptionsPageViewModel(MainWindowViewModel mainViewModel)
			: base(mainViewModel)
		{
			InitCommands();
			InitStrings();

			// Both shortcuts default to on. The values are written straight into bundle variables,
			// so these defaults reach the bundle even if the page is never changed.
			NextButtonEnabled = true;
			OnDesktopChecked = true;
			InStartMenuChecked = true;

			// InstallPath and PackageSize are static, so every reader sees the values from the
			// most recently built page. PackageSize must be set before ValidatePathsInternal,
			// because the free-space check compares against it.
			InstallPath = InstallDir;
			PackageSize = CalculatePackageSizes();
			IsInstallPathValid = ValidatePathsInternal();

			// Subscribed after the first validation, so only later InstallDir changes trigger
			// revalidation.
			PropertyChanged += OptionsPageViewModel_PropertyChanged;
		}

		#region UI Properties

		/// <summary>
		/// Gets or sets the next button text
		/// </summary>
		public string NextButtonText
		{
			get { return GetValue(() => NextButtonText); }
			set { SetValue(() => NextButtonText, value); }
		}

		/// <summary>
		/// Gets or sets the text for the checkbox for creating the desktop and start menu shortcuts
		/// </summary>
		public string CreateShortcutsText
		{
			get { return GetValue(() => CreateShortcutsText); }
			set { SetValue(() => CreateShortcutsText, value); }
		}

		/// <summary>
		/// Checks whether the application can be installed.
		/// </summary>
		public static bool IsInstallEnabled { get; set; }

		/// <summary>
		/// Checks whether the application can be installed.
		/// </summary>
		public bool IsAbleToInstall
		{
			get
			{
				return isAbleToInstall;
			}
			set
			{
				if (isAbleToInstall != value)
				{
					isAbleToInstall = value;
					OnPropertyChanged("IsAbleToInstall");
				}
			}
		}

		/// <summary>
		/// Gets the installation path.
		/// </summary>
		public static String InstallPath
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the size of the package.
		/// </summary>
		public static ulong PackageSize
		{
			get;
			private set;
		}

		/// <summary>
		/// Checks whether the installation path is valid
		/// </summary>
		public bool IsInstallPathValid
		{
			get
			{
				return GetValue(() => IsInstallPathValid);
			}
			private set
			{
				SetValue(() => IsInstallPathValid, value);
				OnPropertyChanged("InstallPathError");
			}
		}

		/// <summary>
		/// Gets the install path error message shown in the UI
		/// </summary>
		public string InstallPathError
		{
			get
			{
				string error = String.Empty;

				// Error order: an empty path wins, then lack of disk space, then the base
				// validator's own message.
				if (!IsInstallPathValid)
				{
					if (string.IsNullOrWhiteSpace(InstallDir))
					{
						error = LocalizationReader.GetString("ErrorMessage_InvalidPath_EmptyPath");
					}
					else if (isDriveSpaceOverflow)
					{
						error = LocalizationReader.GetString("ErrorMessage_NotEnoughSpace");
					}
					else
					{
						error = PathValidationError;
					}
				}

				return error;
			}
		}

		/// <summary>
		/// Gets the packages required size string
		/// </summary>
		public string RequiredSize
		{
			get
			{
				return GetValue(() => RequiredSize);
			}
			set
			{
				SetValue(() => RequiredSize, value);
			}
		}

		public bool NextButtonEnabled
		{
			get
			{
				return GetValue(() => NextButtonEnabled);
			}
			set
			{
				SetValue(() => NextButtonEnabled, value);
			}
		}

		/// <summary>
		/// Gets or sets whether to create desktop shortcuts.
		/// </summary>
		public bool OnDesktopChecked
		{
			get
			{
				// The bundle variable is the only store for this option. Any non-empty value means
				// checked, and unchecking writes an empty string.
				return !String.IsNullOrEmpty(ReadVariableFromBundle(Constants.InstallDesktopShortcutsVariableName));
			}
			set
			{
				WriteVariableToBundle(Constants.InstallDesktopShortcutsVariableName, value ? "1" : "");
				OnPropertyChanged("OnDesktopChecked");
			}
		}

		/// <summary>
		/// Gets or sets whether to create a start menu shortcuts.
		/// </summary>
		public bool InStartMenuChecked
		{
			get
			{
				return !String.IsNullOrEmpty(ReadVariableFromBundle(Constants.InstallStartMenuShortcutsVariableName));
			}
			set
			{
				WriteVariableToBundle(Constants.InstallStartMenuShortcutsVariableName, value ? "1" : "");
				OnPropertyChanged("InStartMenuChecked");
			}
		}

		/// <summary>
		/// Gets the command to go back
		/// </summary>
		public ICommand BackCommand
		{
			get { return _backCommand; }
		}

		/// <summary>
		/// Gets the command to Install
		/// </summary>
		public ICommand InstallCommand
		{
			get { return _installCommand; }
		}

		#endregion

		/// <summary>
		/// Gets the required size of the installation according to the package to be installed
		/// </summary>
		/// <returns></returns>
		private string GetRequiredSize()
		{
			var packageSize = CalculatePackageSizes();
			// When every package is already Present, the sum is 0. The main package's size is used
			// instead, so the page still shows a size and not empty text.
			if (packageSize == 0)
			{
				packageSize = CalculateOfficeSuitePackageSize();
			}

			return GetTotalRequiredSizeString(packageSize);
		}

		/// <summary>
		/// Initializes localizable strings and images
		/// </summary>
		internal void InitStrings()
		{
			Title = LocalizationReader.GetString("TelreZoSettingsPageTitle");
			ButtonPreviousText = LocalizationReader.GetString("Button_Previous");
			NextButtonText = LocalizationReader.GetString("InstallOptionsPage_InstallButtonText");
			CreateShortcutsText = LocalizationReader.GetString("TelreZoCreateShortcut");
			RequiredSize = GetRequiredSize();
		}

		/// <summary>
		/// Inits commands
		/// </summary>
		private void InitCommands()
		{
			_installCommand = new RelayCommand(param => Install());
			_backCommand = new RelayCommand(param => GoBack());
		}

		/// <summary>
		/// Goes back in the wizard
		/// </summary>
		private void GoBack()
		{
			Model.Logger.Log("OptionsPage: Returning to welcome page");
			MainWindowViewModel.PageStateMachine.SetPage("InstallWelcome", "Normal");
		}

		/// <summary>
		/// Installs the application
		/// </summary>
		private void Install()
		{
            // send insights event if desktop shortcuts is not checked
            if (!OnDesktopChecked)
            {
                TelreZoInstallerAnalytics.TrackDesktopShortcutsUnchecked();
            }

            // The EULA is accepted and the mode is set before anything is stopped. Running apps
            // are counted only after the updater has been asked to quit. If none run, installation
            // launches here; otherwise the next page closes them.
            EulaAccepter.AcceptEula(this);

            MainWindowViewModel.InstallationMode = InstallationMode.Install;

            Model.Logger.Log("WelcomePage: Trying to stop office suite service.");
            RunningDocumentsPageViewModel.StopTelreZoService(Model.Logger);

            if (RunningDocumentsPageViewModel.GetRunningApps(Model.Logger).Count == 0)
            {
                LaunchInstallation();
            }
            else
            {
                MainWindowViewModel.Transition = "Normal";
                NextPage();
            }
        }

		#region Path Validation

		/// <summary>
		/// Handles the PropertyChanged event for the current window view model
		/// </summary>
		/// <param name="sender">the instance of the object that raised the event</param>
		/// <param name="e">contains event data for the event</param>
		private void OptionsPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "InstallDir")
			{
				InstallPath = InstallDir;
				// An empty path is marked invalid without running the validators. The overflow
				// flag is cleared so it cannot carry over from an earlier path.
				if (string.IsNullOrWhiteSpace(InstallDir))
				{
					isDriveSpaceOverflow = false;
					IsInstallPathValid = false;
				}
				else
				{
					IsInstallPathValid = ValidatePathsInternal();
				}
			}

			// The base validator can change its message after InstallDir has changed. Revalidating
			// here keeps IsInstallPathValid and InstallPathError in step.
			if (e.PropertyName == "PathValidationError" && !string.IsNullOrWhiteSpace(InstallDir))
			{
				IsInstallPathValid = ValidatePathsInternal();
			}
		}

		/// <summary>
		/// Checks whether the current selection is valid
		/// </summary>
		/// <returns>true, if valid; false otherwise</returns>
		private bool ValidatePathsInternal()
		{
			var diskSpaceChecker = new DiskSpaceCalculator(MainWindowViewModel);
			string systemDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
			// The directory validator runs only when folder selection is shown, and the system
			// folder fills the other path arguments. A failure here is a path error, not a space
			// error, so the overflow flag is cleared.
			if (Model.Configuration.UI.Pages.InstallWelcome.ShowInstallDirSelection &&
				!diskSpaceChecker.Validate(InstallDir, systemDir, systemDir, systemDir, systemDir))
			{
				isDriveSpaceOverflow = false;
				return false;
			}

			try
			{
				// If the space check throws, the message is logged and the path counts as valid,
				// so installation is not blocked. The flag then keeps its earlier value.
				isDriveSpaceOverflow = InstallPathHelper.IsRequiredSizeOverflowed(InstallDir, PackageSize);
				return !isDriveSpaceOverflow;
			}
			catch (Exception iex)
			{
				Model.Logger.Log(iex.Message);
			}

			return true;
		}

		#endregion

		#region RequiredSize caluclation

		/// <summary>
		/// Gets the combined size of all packages to be installed.
		/// </summary>
		/// <returns></returns>
		ulong CalculatePackageSizes()
		{
			// Adds up every package that is not Present: its maximum install size, plus its
			// download size unless it is already Cached. For example, 200 MB install plus 50 MB
			// download gives 250 MB, or 200 MB if cached. Returns 0 when all packages are Present.
			ulong totalSize = 0;

			foreach (Package package in MainWindowViewModel.StatusInfo.Packages)
			{
				if (package.InitialState != PackageState.Present)
				{
					totalSize += package.RequiredInstallSize.TotalMaxSize;

					if (package.InitialState != PackageState.Cached)
					{
						totalSize += package.PackageSize;
					}
				}
			}

			return totalSize;
		}

		/// <summary>
		/// Gets the size of the main package when it is already present.
		/// </summary>
		/// <returns></returns>
		ulong CalculateOfficeSuitePackageSize()
		{
			ulong totalSize = 0;

			foreach (Package package in MainWindowViewModel.StatusInfo.Packages)
			{
				// Only the TelreZo package counts, and only when it is Present. Its state is
				// then never Cached, so its package size is always added.
				if (package.InitialState == PackageState.Present &&
					package.PackageId == TelreZoPackageId)
				{
					totalSize += package.RequiredInstallSize.TotalMaxSize;

					if (package.InitialState != PackageState.Cached)
					{
						totalSize += package.PackageSize;
					}
				}
			}

			return totalSize;
		}

		/// <summary>
		/// Builds a string representation of MB and GB size
		/// </summary>
		/// <param name="size">The size in bytes</param>
		/// <returns>The total required size as a string</returns>
		string GetTotalRequiredSizeString(UInt64 size)
		{
			// The size is unsigned, so this matches only 0, which yields empty text.
			if (size <= UInt64.MinValue)
			{
				return String.Empty;
			}

			double megaBytes = size / (1024.0 * 1024.0);

			// Rounding should be done when displaying on screen
			string requiredSize = String.Format(MainWindowViewModel.LocalizationReader.GetString("General_MB"), megaBytes);

			// Above 1024 MB the GB format is used. For example, 1,610,612,736 bytes is 1536 MB,
			// shown as 1.5 GB.
			if (megaBytes > 1024)
			{
				double gigaBytes = megaBytes / 1024;
				requiredSize = String.Format(MainWindowViewModel.LocalizationReader.GetString("General_GB"), gigaBytes);
			}

			return String.Format(MainWindowViewModel.LocalizationReader.GetString("General_InstallSizeInformation"), requiredSize);

		}
		# endregion

		/// <summary>
		/// Returning true lets passive and silent runs pass this page with no extra work.
		/// </summary>
		public override bool OnPassiveMode()
		{
			return true;
		}

		public override bool OnSilentMode()
		{
			return true;
		}
	}
}
