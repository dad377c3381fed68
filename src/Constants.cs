/*
 * Holds the fixed strings that the installer UI shares. These cover product and executable names,
 * bundle variable names for shortcut choices, and the web-data endpoints. They also include the
 * analytics account and app names that MainWindow chooses between by build type.
 */
using InstallerCommon.Ui;

namespace RenneVik.Ui
{
    internal static class Constants
    {
        #region Contents

        public const string TelreZoProductName = "TelreZo";
        public const string TelreZoExeName = "TelreZo.exe";
        /// <summary>
        /// These two are static fields rather than const.
        /// </summary>
        public static string TelreZoUpdaterExeName = "TelreZoUpdate.exe";
        public static string TelreZoUpdaterProcessName = "TelreZoUpdate";
        
        public const string TelreZo = "TelreZo";

        /// <summary>
        /// Bundle variables holding the shortcut choices: any non-empty value means create them.
        /// </summary>
        public const string InstallDesktopShortcutsVariableName = "INSTALLDESKTOPSHORTCUTS";
        public const string InstallStartMenuShortcutsVariableName = "INSTALLSTARTMENUSHORTCUTS";

        #endregion

        #region IPs

        /// <summary>
        /// Has a {0} placeholder in the iid query parameter. MainWindow chooses this URL or the
        /// test URL through BuildChecker.IsProduction.
        /// </summary>
        public const string TelreZoWebDataProductionUrl = "https://installer.example/api/installator-data?iid={0}";
        public const string TelreZoWebDataTestUrl = "https://installer-test.example/api/installator-data?iid={0}";

        #endregion

        #region Analytics

        /// <summary>
        /// For every build type, these two are passed as the last two arguments of
        /// MSAnalytics.Setup.
        /// </summary>
        public const string TelreZoWebAnalyticsAccountId = "";
        public const string TelreZoWebAnalyticsAppName = "";

        /// <summary>
        /// This pair is used when the BUILDTYPE bundle variable equals "Production" exactly; any
        /// other value selects the test pair.
        /// </summary>
        public const string TelreZoMsAnalyticsProductionAccountId = "YOUR_PRODUCTION_ANALYTICS_ACCOUNT_ID";
        public const string TelreZoMsAnalyticsProductionAppName = "TelreZo_WPF";

        public const string TelreZoMsAnalyticsTestAccountId = "YOUR_TEST_ANALYTICS_ACCOUNT_ID";
        public const string TelreZoMsAnalyticsTestAppName = "TelreZo_WPF_testProperty";

        #endregion
    }
}
