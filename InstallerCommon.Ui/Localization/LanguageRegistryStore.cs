using Microsoft.Win32;

namespace InstallerCommon.Ui.Localization
{
    /// <summary>
    /// The language the user chose, kept in HKCU\Software\Quarefen\&lt;product&gt;, value Language.
    /// </summary>
    public class LanguageRegistryStore
    {
        private const string ValueName = "Language";
        private readonly string keyPath;

        public LanguageRegistryStore(string productName)
        {
            keyPath = @"Software\Quarefen\" + productName;
        }

        /// <summary>
        /// The stored language, or null.
        /// </summary>
        public string ReadLanguageFromRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                return key?.GetValue(ValueName) as string;
            }
        }

        public void WriteLanguageToRegistry(string language)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue(ValueName, language);
            }
        }
    }
}
