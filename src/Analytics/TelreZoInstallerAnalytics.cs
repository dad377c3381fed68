/*
 * Reports installer user actions and outcomes as analytics events. Each method makes one call to
 * MSAnalytics.TrackEvent with a fixed event name and the category "Installer". Most methods are
 * static and send only a name, while a few attach one Dimension value in a dictionary. The
 * update-required page methods share one event name and pass a distinct fourth string argument.
 * Cancellation events get their name from GetEventName, which maps the InstallationMode to a
 * mode-specific label.
 */
using System.Collections.Generic;
using InstallerCommon.Ui.Analytics;
using Pelreria.VisualInstaller.Status;

namespace RenneVik.Ui.Analytics
{
    public class TelreZoInstallerAnalytics : CommonInstallerAnalytics
    {
        /// <summary>
        /// Sends the language string as given in the Language dimension, with no check for null or
        /// empty values.
        /// </summary>
        public static void TrackInstallerLanguageChange(string language)
        {
            MSAnalytics.TrackEvent("ChangeLanguage", "Installer", new Dictionary<Dimension, string> { { Dimension.Language, language } }, null, null, false);
        }

        public static void TrackClickOnSettingsIcon()
        {
            MSAnalytics.TrackEvent("ClickOnSettings", "Installer", null, null, null, false);
        }

        public static void TrackInstallationFinish()
        {
            MSAnalytics.TrackEvent("InstallationFinishedSuccessfully", "Installer", null, null, null, false);
        }
        public static void TrackInstallationStart()
        {
            MSAnalytics.TrackEvent("StartInstallation", "Installer", null, null, null, false);
        }

        /// <summary>
        /// The event name depends on the mode, so Repair gives "RepairCanceled".
        /// </summary>
        public static void TrackInstallationCancel(InstallationMode installationMode)
        {
            MSAnalytics.TrackEvent(GetEventName(installationMode), "Installer", null, null, null, false);
        }
        public static void TrackInstallationFailed(string errorCode)
        {
            MSAnalytics.TrackEvent("InstallationFailed", "Installer", new Dictionary<Dimension, string> { { Dimension.ErrorCode, errorCode } }, null, null, false);
        }
        /// <summary>
        /// Overrides the base class member, so unlike the static trackers here it must be called on
        /// an instance.
        /// </summary>
        public override void TrackPermileReceivedFromWeb()
        {
            MSAnalytics.TrackEvent("PermileReceivedFromWeb", "Installer", null, null, null, false);
        }

        public override void TrackPermileGenerated()
        {
            MSAnalytics.TrackEvent("PermileGenerated", "Installer", null, null, null, false);
        }

        public static void TrackRepairFinish()
        {
            MSAnalytics.TrackEvent("RepairFinished", "Installer", null, null, null, false);
        }

        /// <summary>
        /// The day count is sent as text in the LifeTime dimension, so 30 becomes "30".
        /// </summary>
        public static void TrackUninstallationFinish(int lifetimeInDays)
        {
            MSAnalytics.TrackEvent("UninstallFinished", "Installer", new Dictionary<Dimension, string> { { Dimension.LifeTime, lifetimeInDays.ToString() } }, null, null, false);
        }

        public static void TrackDesktopShortcutsUnchecked()
        {
            MSAnalytics.TrackEvent("CreateDesktopShortcutsUnchecked ", "Installer", null, null, null, false);
        }

        /// <summary>
        /// Appends " - No" to the mode name, so Uninstallation gives "UninstallCanceled - No",
        /// which keeps a refusal in the dialog apart from a plain cancel.
        /// </summary>
        public static void TrackInstallationCancelInConfirmationDialog(InstallationMode installationMode)
        {
            MSAnalytics.TrackEvent(GetEventName(installationMode) + " - No", "Installer", null, null, null, false);
        }
        /// <summary>
        /// All three update-required methods send the same event name and differ only in the fourth
        /// argument string.
        /// </summary>
        public static void TrackUpdateRequiredPageView()
        {
            MSAnalytics.TrackEvent("InstallMDOverOldOfficeSuite", "Installer", null, "InstallMDOverOldOfficeSuite.view", null, false);
        }
        public static void TrackUpdateRequiredPageUpdateClicked()
        {
            MSAnalytics.TrackEvent("InstallMDOverOldOfficeSuite", "Installer", null, "InstallMDOverOldOfficeSuite.UpdateOSButtonClicked", null, false);
        }
        public static void TrackUpdateRequiredPageCloseClicked()
        {
            MSAnalytics.TrackEvent("InstallMDOverOldOfficeSuite", "Installer", null, "InstallMDOverOldOfficeSuite.CloseButtonClicked", null, false);
        }

        /// <summary>
        /// Any mode other than Uninstallation or Repair, including values not listed here, falls
        /// back to "InstallationCanceled".
        /// </summary>
        private static string GetEventName(InstallationMode installationMode)
        {
            switch (installationMode)
            {
                case InstallationMode.Installation:
                    return "InstallationCanceled";
                case InstallationMode.Uninstallation:
                    return "UninstallCanceled";
                case InstallationMode.Repair:
                    return "RepairCanceled";
                default:
                    return "InstallationCanceled";
            }
        }
    }
}
