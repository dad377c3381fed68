/*
 * Gives the page a command that records an analytics event and then opens a download link filled
 * with a fixed app value, this assembly's version and the UI culture name; any failure is only
 * logged.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Input;
using Pelreria.Base.MVVM;
using Pelreria.VisualInstaller;
using RenneVik.Ui.Analytics;

namespace RenneVik.Ui.ViewModels
{
	public class UpdateRequiredPageViewModel : PageViewModelBase
	{
        /// <summary>
        /// Placeholders are filled in order: {0} app, {1} version, {2} language.
        /// </summary>
        private const string DownloadUrl = "https://app-links.example/api/app-links/navigate?id=officesuite_download&app={0}&version={1}&lang={2}";

		private RelayCommand updateOfficeSuiteCommand;

		public UpdateRequiredPageViewModel(MainWindowViewModel mainViewModel) : base(mainViewModel)
		{
			updateOfficeSuiteCommand = new RelayCommand(param => UpdateOfficeSuite());
		}

		public ICommand UpdateOfficeSuiteCommand
		{
			get { return updateOfficeSuiteCommand; }
		}

		public override bool OnPassiveMode()
		{
			return true;
		}

		public override bool OnSilentMode()
		{
			return true;
		}

		void UpdateOfficeSuite()
		{
			// The analytics call sits inside the try, so an exception from it is also only logged,
			// and the link is then not opened.
			try
			{
				TelreZoInstallerAnalytics.TrackUpdateRequiredPageUpdateClicked();

				var app = "YOUR_APP_ID";
				var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				var language = GetCurrentLanguage();

				Process.Start(String.Format(DownloadUrl, app, version, language));
			}
			catch
			{
				Model.Logger.Log("Failed to open OfficeSuite Download page.");
			}
		}

		string GetCurrentLanguage()
		{
			return MainWindowViewModel.LocalizationReader.Culture.Name;
		}
	}
}
