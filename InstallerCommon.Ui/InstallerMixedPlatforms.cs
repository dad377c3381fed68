using Microsoft.Win32;
using Pelreria.VisualInstaller;

namespace InstallerCommon.Ui
{
    public class InstallerMixedPlatforms
    {
        /// <summary>
        /// Stops the installer when the product is installed for the other platform only: its key
        /// Software\Quarefen\&lt;product&gt; is in the other registry view and not in this
        /// package's.
        /// </summary>
        public void TerminateIfMixedPlatforms(string platform, string productRegistryName, string captionId, string productName, MainWindowViewModel mainViewModel)
        {
            bool x64 = platform == "x64";
            string keyPath = @"Software\Quarefen\" + productRegistryName;

            if (HasKey(keyPath, x64 ? RegistryView.Registry32 : RegistryView.Registry64) &&
                !HasKey(keyPath, x64 ? RegistryView.Registry64 : RegistryView.Registry32))
            {
                InstallerTerminator.ShowMessageAndTerminate(mainViewModel, productName, "MixedPlatformsNotAllowed", captionId);
            }
        }

        private static bool HasKey(string keyPath, RegistryView view)
        {
            using (RegistryKey localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (RegistryKey key = localMachine.OpenSubKey(keyPath))
            {
                return key != null;
            }
        }
    }
}
