/*
 * Looks up a bundle's upgrade code in the machine-wide Uninstall registry entries.
 * FindBundleUpgradeCode searches the 32-bit registry view first and the 64-bit view only if that
 * fails. FindUpgradeCode accepts an entry only when its DisplayName matches the product name.
 */
using Microsoft.Win32;
using System;
using System.Linq;

namespace RenneVik.Ui
{
    public class BundleHelper
    {
        const string UninstallSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        const string BundleUpgradeCodeValueName = @"BundleUpgradeCode";
        const string DisplayNameRegValueName = "DisplayName";

        public bool FindBundleUpgradeCode(string bundleId, string productName, out string upgradeCode)
        {
            // The short-circuiting || means the 64-bit call runs only when the 32-bit search
            // returns false, and that call resets upgradeCode to empty before it searches.
            return this.FindUpgradeCode(
                RegistryView.Registry32,
                bundleId,
                productName,
                out upgradeCode)

                || this.FindUpgradeCode(
                RegistryView.Registry64,
                bundleId,
                productName,
                out upgradeCode);
        }

        private bool FindUpgradeCode(RegistryView registryView, string bundleId, string productName, out string upgradeCode)
        {
            // Any exception ends in false, so callers never see registry errors. A missing key
            // makes OpenSubKey return null, and a non-array value fails the cast.
            bool found = false;
            upgradeCode = string.Empty;
            try
            {
                using (RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    // For example, bundleId "{A}" gives
                    // SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{A} under HKLM in the
                    // chosen view.
                    string uninstallKeyPath = UninstallSubKey + "\\" + bundleId;

                    using (RegistryKey uninstallKey = localMachine.OpenSubKey(uninstallKeyPath))
                    {  
                        // String == is an exact, case-sensitive comparison.
                        if((string)uninstallKey.GetValue(DisplayNameRegValueName) == productName)
                        {
                            // The value is read as a multi-string array and only its first element
                            // is used.
                            upgradeCode = ((string[])uninstallKey.GetValue(BundleUpgradeCodeValueName)).FirstOrDefault();
                            // An empty or whitespace first element leaves found false, even though
                            // upgradeCode holds that text.
                            found = !string.IsNullOrWhiteSpace(upgradeCode);
                        }
                    }
                } 
            }
            catch (Exception)
            {
            }
            
            return found;
        }
    }
}
